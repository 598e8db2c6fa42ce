/*
 * Data carriers for material library work: libraries and their categories, materials with optional
 * sections, requests to create, update, delete or assign materials, and the results of those
 * requests. The mutation, deletion and assignment results share one pattern: private setters
 * filled only by a Success or Failure factory, strings that default to "", and null string inputs
 * turned into "". Warning on both library results, and BackupPath and RestartRequired on the
 * mutation result, stay publicly settable so they can be filled after the factory call.
 * MaterialSearchItem puts a library material and a web catalogue material into one row type, and
 * IsWeb tells the two apart.
 */
using System.Collections.Generic;

namespace ralroto.Models.Materials
{
    /// <summary>
    /// One material library file (*.sldmat). A custom library is one the user can write to.
    /// </summary>
    internal sealed class MaterialLibraryInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public bool IsCustom { get; set; }
        public bool IsWritable { get; set; }
        /// <summary>
        /// A stored count, not summed from Categories; nothing in this class keeps the two in
        /// agreement.
        /// </summary>
        public int MaterialCount { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new library can be enumerated before any category is
        /// added.
        /// </summary>
        public List<MaterialCategoryInfo> Categories { get; set; } = new List<MaterialCategoryInfo>();
    }

    internal sealed class MaterialCategoryInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public int MaterialCount { get; set; }
    }

    /// <summary>
    /// A material as stored in a library. For a mutation, a null section means "not sent".
    /// </summary>
    internal sealed class MaterialInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CategoryPath { get; set; }
        public string MaterialId { get; set; }
        /// <summary>
        /// Unlike Categories above, these sections have no initializer, so a new MaterialInfo has
        /// none of them until they are assigned.
        /// </summary>
        public List<MaterialPhysicalProperty> PhysicalProperties { get; set; }
        public MaterialAppearance Appearance { get; set; }
        public MaterialHatch Hatch { get; set; }
        public List<MaterialSource> Sources { get; set; }
    }

    internal sealed class MaterialPhysicalProperty
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Kept as text; nothing here parses it or attaches a unit.
        /// </summary>
        public string Value { get; set; }
    }

    internal sealed class MaterialAppearance
    {
        /// <summary>
        /// Plain integers and doubles; this class checks no range.
        /// </summary>
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public double Ambient { get; set; }
        public double Transparency { get; set; }
        public double Diffuse { get; set; }
        public double Specularity { get; set; }
        public double Shininess { get; set; }
        public double Emission { get; set; }

        /// <summary>
        /// Returns a new instance on each call, so a caller can change it without affecting other
        /// defaults. Red, green and blue are all set to 192, and transparency and emission are 0.
        /// </summary>
        public static MaterialAppearance CreateDefault()
        {
            return new MaterialAppearance
            {
                Red = 192, Green = 192, Blue = 192,
                Ambient = 1, Transparency = 0, Diffuse = 1, Specularity = 1, Shininess = 0.31, Emission = 0
            };
        }
    }

    internal sealed class MaterialHatch
    {
        public string Name { get; set; }
        public double Angle { get; set; }
        public double Scale { get; set; }

        /// <summary>
        /// A new instance on each call: a named pattern at angle 0 and scale 1.
        /// </summary>
        public static MaterialHatch CreateDefault()
        {
            return new MaterialHatch { Name = "ANSI32 (Steel)", Angle = 0, Scale = 1 };
        }
    }

    internal sealed class MaterialSource
    {
        public string Title { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// A string stored as given, not a DateTime.
        /// </summary>
        public string RetrievedAt { get; set; }
    }

    internal sealed class MaterialLibraryMutation
    {
        /// <summary>Folder and file name of a library to create; blank means the default library.</summary>
        public string LibraryFolder { get; set; }
        public string LibraryName { get; set; }
        public string CategoryPath { get; set; }
        public string ExistingMaterialName { get; set; }
        public MaterialInfo Material { get; set; }
        public bool ReplacePhysicalProperties { get; set; }
        public bool ReplaceSources { get; set; }
        /// <summary>False keeps a material that already exists as it is.</summary>
        public bool UpdateExisting { get; set; }
        public bool RequireExisting { get; set; }
    }

    internal sealed class MaterialLibraryMutationResult
    {
        /// <summary>
        /// These properties have private setters, so only the two factories below fill them.
        /// </summary>
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; } = "";
        public MaterialLibraryInfo Library { get; private set; }
        public MaterialInfo Material { get; private set; }
        public bool LibraryCreated { get; private set; }
        public bool MaterialCreated { get; private set; }
        /// <summary>
        /// The factory sets BackupPath, but its public setter lets it be overwritten later;
        /// RestartRequired and Warning start as false and "".
        /// </summary>
        public string BackupPath { get; set; } = "";
        public bool RestartRequired { get; set; }
        public string Warning { get; set; } = "";

        /// <summary>
        /// A null backupPath becomes ""; the library and material objects are stored as given.
        /// </summary>
        public static MaterialLibraryMutationResult Success(MaterialLibraryInfo library, MaterialInfo material,
            bool libraryCreated, bool materialCreated, string backupPath)
        {
            return new MaterialLibraryMutationResult
            {
                IsSuccessful = true,
                Library = library,
                Material = material,
                LibraryCreated = libraryCreated,
                MaterialCreated = materialCreated,
                BackupPath = backupPath ?? ""
            };
        }

        /// <summary>
        /// Library and Material stay null. A null message becomes "", so a failure can carry an
        /// empty message; test IsSuccessful, not the message.
        /// </summary>
        public static MaterialLibraryMutationResult Failure(string errorMessage)
        {
            return new MaterialLibraryMutationResult { ErrorMessage = errorMessage ?? "" };
        }
    }

    internal sealed class MaterialLibraryDeletion
    {
        public string CategoryPath { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until set.
        /// </summary>
        public List<string> MaterialNames { get; set; }
    }

    internal sealed class MaterialLibraryDeletionResult
    {
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; } = "";
        public MaterialLibraryInfo Library { get; private set; }
        /// <summary>
        /// These start as empty lists, but Success replaces them with the caller's lists, which are
        /// stored as given.
        /// </summary>
        public List<string> DeletedNames { get; private set; } = new List<string>();
        public List<string> NotFoundNames { get; private set; } = new List<string>();
        public string BackupPath { get; private set; } = "";
        public string Warning { get; set; } = "";

        /// <summary>
        /// IsSuccessful is true whatever the lists hold; a result whose every name is in
        /// NotFoundNames still counts as a success.
        /// </summary>
        public static MaterialLibraryDeletionResult Success(MaterialLibraryInfo library, List<string> deletedNames,
            List<string> notFoundNames, string backupPath)
        {
            return new MaterialLibraryDeletionResult
            {
                IsSuccessful = true,
                Library = library,
                DeletedNames = deletedNames,
                NotFoundNames = notFoundNames,
                BackupPath = backupPath ?? ""
            };
        }

        /// <summary>
        /// Both name lists stay empty and BackupPath stays "".
        /// </summary>
        public static MaterialLibraryDeletionResult Failure(string errorMessage)
        {
            return new MaterialLibraryDeletionResult { ErrorMessage = errorMessage ?? "" };
        }
    }

    internal sealed class MaterialAssignmentRequest
    {
        public string FilePath { get; set; }
        public string LibraryPath { get; set; }
        public string MaterialName { get; set; }
        /// <summary>The name SolidWorks shows for the material; blank keeps the library name.</summary>
        public string UserVisibleMaterialName { get; set; }
        public string ConfigurationName { get; set; }
        public MaterialAppearance Appearance { get; set; }
        public bool ForceAppearance { get; set; }
        public bool SaveDocument { get; set; }
        /// <summary>Custom properties read back after the assignment (for example the material and mass).</summary>
        public string MaterialPropertyName { get; set; }
        /// <summary>
        /// This is read back after the assignment, like MaterialPropertyName above.
        /// </summary>
        public string WeightPropertyName { get; set; }
    }

    internal sealed class MaterialAssignmentResult
    {
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; } = "";
        public string MaterialName { get; private set; } = "";
        public string ConfigurationName { get; private set; } = "";
        public int ClearedAppearanceOverrides { get; private set; }
        public bool AppearanceVerified { get; private set; }
        public bool Saved { get; private set; }
        public string MaterialValue { get; private set; } = "";
        public string WeightValue { get; private set; } = "";

        /// <summary>
        /// MaterialName and ConfigurationName are copied from the request, with null becoming "".
        /// The request must not be null, because it is dereferenced. MaterialName comes from
        /// request.MaterialName, not from UserVisibleMaterialName.
        /// </summary>
        public static MaterialAssignmentResult Success(MaterialAssignmentRequest request, int clearedAppearanceOverrides,
            bool appearanceVerified, bool saved, string materialValue, string weightValue)
        {
            return new MaterialAssignmentResult
            {
                IsSuccessful = true,
                MaterialName = request.MaterialName ?? "",
                ConfigurationName = request.ConfigurationName ?? "",
                ClearedAppearanceOverrides = clearedAppearanceOverrides,
                AppearanceVerified = appearanceVerified,
                Saved = saved,
                MaterialValue = materialValue ?? "",
                WeightValue = weightValue ?? ""
            };
        }

        /// <summary>
        /// The counts stay 0, the flags stay false and the strings stay "".
        /// </summary>
        public static MaterialAssignmentResult Failure(string errorMessage)
        {
            return new MaterialAssignmentResult { ErrorMessage = errorMessage ?? "" };
        }
    }

    /// <summary>Rows are zero-based main-table indexes.</summary>
    internal sealed class TableMaterialAssignmentResult
    {
        /// <summary>
        /// These are lists of pairs, not dictionaries, so nothing stops the same row index from
        /// appearing twice or in both lists.
        /// </summary>
        public List<KeyValuePair<int, MaterialAssignmentResult>> Applied { get; } = new List<KeyValuePair<int, MaterialAssignmentResult>>();
        public List<KeyValuePair<int, string>> Skipped { get; } = new List<KeyValuePair<int, string>>();
    }

    /// <summary>A window action: the library import first, then the part or table assignment.</summary>
    internal sealed class MaterialActionResult
    {
        /// <summary>
        /// Every property has a public setter. Import and TableAssignment start as null and stay
        /// null unless they are assigned.
        /// </summary>
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; } = "";
        public MaterialLibraryMutationResult Import { get; set; }
        public TableMaterialAssignmentResult TableAssignment { get; set; }
    }

    /// <summary>A row of the materials window: a library material, or a web material with its chosen standard and state.</summary>
    internal sealed class MaterialSearchItem
    {
        public MaterialInfo Material { get; set; }
        public MaterialLibraryInfo Library { get; set; }
        public string SourceName { get; set; }
        public string SearchText { get; set; }
        /// <summary>
        /// IsLocal is a stored flag, not derived from Library or WebMaterial, so it must be set to
        /// match them.
        /// </summary>
        public bool IsLocal { get; set; }
        public SolidWorksMaterial WebMaterial { get; set; }
        public List<string> WebStandards { get; set; }
        public string WebStandard { get; set; }
        /// <summary>
        /// Nothing here ties WebStandard to WebStandards, or WebState to WebStates.
        /// </summary>
        public List<SolidWorksMaterialState> WebStates { get; set; }
        public SolidWorksMaterialState WebState { get; set; }
        /// <summary>
        /// True only when WebMaterial is set; a library row leaves WebMaterial null.
        /// </summary>
        public bool IsWeb => WebMaterial != null;
    }
}
