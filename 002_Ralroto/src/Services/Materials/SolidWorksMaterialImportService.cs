/*
 * Turns a parsed catalog material into a library mutation and hands it to
 * MaterialLibraryService.EnsureCustomMaterial. CreateMutation first resolves the requested heat
 * treatment state, then checks the chosen standard against the material's own standard list. It
 * then builds the library name, category path, description, filtered physical properties and
 * sources. Validation failures are thrown as ArgumentException with a bracketed code, and Import
 * converts them into failure results. Selectable states always include a reference state taken
 * from the material's own top-level condition and properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Materials;

namespace ralroto.Services.Materials
{
    internal sealed class SolidWorksMaterialImportService
    {
        /// <summary>
        /// A condition code must be 1–12 characters made of letters, digits, '+', '.', '/' or '-'.
        /// "T6" matches; a code containing a space or longer than twelve characters does not, and
        /// that state is not offered.
        /// </summary>
        private static readonly Regex ConditionCodePattern = new Regex(@"^[\p{L}\p{Nd}+./-]{1,12}$", RegexOptions.CultureInvariant);
        private readonly MaterialLibraryService libraryService;
        public SolidWorksMaterialImportService() : this(new MaterialLibraryService()) { }
        /// <summary>
        /// Lets a different MaterialLibraryService be supplied. Passing null throws immediately.
        /// </summary>
        internal SolidWorksMaterialImportService(MaterialLibraryService libraryService) { this.libraryService = libraryService ?? throw new ArgumentNullException("libraryService"); }
        public MaterialLibraryMutationResult Import(SldWorks application, SolidWorksMaterial material, string standard) { return Import(application, material, standard, null); }
        public MaterialLibraryMutationResult Import(SldWorks application, SolidWorksMaterial material, string standard, string conditionKey)
        {
            try
            {
                MaterialLibraryMutation mutation = CreateMutation(material, standard, conditionKey);
                return libraryService.EnsureCustomMaterial(application, "", mutation);
            }
            catch (ArgumentException ex) { return MaterialLibraryMutationResult.Failure(ex.Message); }
        }
        /// <summary>
        /// Imports with no SldWorks application and with the reference condition.
        /// </summary>
        internal MaterialLibraryMutationResult Import(SolidWorksMaterial material, string standard) { return Import(null, material, standard, null); }
        internal static MaterialLibraryMutation CreateMutation(SolidWorksMaterial material, string standard) { return CreateMutation(material, standard, null); }
        internal static MaterialLibraryMutation CreateMutation(SolidWorksMaterial material, string standard, string conditionKey)
        {
            if (material == null) throw new ArgumentException("[SWMATIMP-001] Web material data is not available.");
            // The state is resolved before the standard is checked, so an unknown condition key
            // reports SWMATIMP-004 before any standard error.
            var state = GetSelectedState(material, conditionKey);
            string materialName = GetLibraryMaterialName(material, GetAvailableStandard(material, standard), state);
            string categoryPath = GetCategoryPath(material.Group);
            MaterialInfo info = new MaterialInfo
            {
                Name = materialName,
                CategoryPath = categoryPath,
                Description = GetDescription(material, state),
                PhysicalProperties = GetPhysicalProperties(state.Properties),
                Appearance = MaterialAppearance.CreateDefault(), Hatch = MaterialHatch.CreateDefault(),
                Sources = GetSources(material.Source)
            };
            // The lookup name is the same generated name as the new material's name. Properties
            // and sources are marked for full replacement.
            return new MaterialLibraryMutation
            {
                CategoryPath = categoryPath, ExistingMaterialName = materialName, Material = info,
                ReplacePhysicalProperties = true, ReplaceSources = true, UpdateExisting = false
            };
        }
        internal static string GetLibraryMaterialName(SolidWorksMaterial material, string standard)
        {
            // For example, base name "AISI 304" and standard "ASTM A240" give "AISI 304 ASTM
            // A240".
            return GetBaseName(material) + " " + (standard ?? "").Trim();
        }
        internal static string GetLibraryMaterialName(SolidWorksMaterial material, string standard,
            SolidWorksMaterialState state)
        {
            string materialName = GetLibraryMaterialName(material, standard);
            string conditionSuffix = state == null ? "" : (state.ConditionCode ?? "").Trim();
            // A reference state, or a state with a blank code, adds nothing. Another state with
            // code "T6" turns the name into "AISI 304 ASTM A240 T6".
            return conditionSuffix.Length == 0 || IsReferenceState(material, state) ? materialName : materialName + " " + conditionSuffix;
        }
        internal static string GetBaseName(SolidWorksMaterial material)
        {
            // Prefers designation, then name, then default name, then code. If all four are blank,
            // the name is "Unnamed material".
            return GetFirstText(material.Designation, material.Name, material.DefaultName, material.Code);
        }
        private static string GetAvailableStandard(SolidWorksMaterial material, string selectedStandard)
        {
            if (string.IsNullOrWhiteSpace(selectedStandard))
                throw new ArgumentException("[SWMATIMP-002] Select a material standard.");
            var standards = material.Standards ?? new List<string>();
            // Matching is ordinal and ignores surrounding whitespace on both sides. The catalog's
            // own trimmed spelling is what gets returned.
            string available = standards.Find(delegate(string item) { return string.Equals(item == null ? "" : item.Trim(), selectedStandard.Trim(), StringComparison.Ordinal); });
            if (available == null) throw new ArgumentException("[SWMATIMP-003] The selected material standard is not available.");
            return available.Trim();
        }
        internal static List<SolidWorksMaterialState> GetSelectableStates(SolidWorksMaterial material)
        {
            // Keeps the state that matches the material's condition key, plus other states that
            // have properties, a key and a well-formed code.
            List<SolidWorksMaterialState> states = (material.HeatTreatmentStates ?? new List<SolidWorksMaterialState>())
                .Where(state => state != null && (IsReferenceState(material, state) || IsSelectableOtherState(state))).ToList();
            // When no state matches the material's condition key, a reference state built from
            // top-level fields is put first. The list therefore always contains a reference state.
            if (!states.Exists(state => IsReferenceState(material, state))) states.Insert(0, CreateReferenceState(material));
            return states;
        }
        internal static bool IsReferenceState(SolidWorksMaterial material, SolidWorksMaterialState state)
        {
            return state != null && IsSameConditionKey(state.ConditionKey, material.ConditionKey);
        }
        internal static bool IsSameConditionKey(string first, string second)
        {
            return string.Equals((first ?? "").Trim(), (second ?? "").Trim(), StringComparison.Ordinal);
        }
        private static SolidWorksMaterialState GetSelectedState(SolidWorksMaterial material, string conditionKey)
        {
            // A null key, or the material's own key, always yields a freshly built reference state
            // from top-level fields, even when the state list holds a matching entry.
            if (conditionKey == null || IsSameConditionKey(conditionKey, material.ConditionKey)) return CreateReferenceState(material);
            SolidWorksMaterialState state = GetSelectableStates(material).Find(delegate(SolidWorksMaterialState item) { return IsSameConditionKey(item.ConditionKey, conditionKey); });
            if (state == null) throw new ArgumentException("[SWMATIMP-004] The selected material condition is not available.");
            return state;
        }
        private static SolidWorksMaterialState CreateReferenceState(SolidWorksMaterial material)
        {
            return new SolidWorksMaterialState
            {
                ConditionKey = (material.ConditionKey ?? "").Trim(), ConditionCode = "",
                Condition = material.Condition, DefaultCondition = material.DefaultCondition,
                Hardness = material.Hardness, Properties = material.Properties
            };
        }
        private static bool IsSelectableOtherState(SolidWorksMaterialState state)
        {
            return state.Properties != null && !string.IsNullOrWhiteSpace(state.ConditionKey)
                && ConditionCodePattern.IsMatch(state.ConditionCode ?? "");
        }
        internal static string GetCategoryPath(SolidWorksMaterialGroup group)
        {
            // A null group, or a group whose names are all blank, goes under "Other". Slashes
            // become hyphens, so "Steel/Alloy" becomes "Steel-Alloy".
            return SanitizeCategoryName(group == null ? "Other" : GetFirstText(group.DefaultName, group.Name, group.Code, "Other"));
        }
        private static string GetDescription(SolidWorksMaterial material, SolidWorksMaterialState state)
        {
            var parts = new List<string>();
            // Non-blank parts are joined with "; ", for example "Stainless steel; Annealed; 200
            // HB". Default (unlocalized) description and condition text is used.
            AddText(parts, material.DefaultDescription); AddText(parts, state.DefaultCondition);
            AddText(parts, state.Hardness); AddText(parts, material.Notes);
            return string.Join("; ", parts.ToArray());
        }
        private static List<MaterialPhysicalProperty> GetPhysicalProperties(SolidWorksMaterialProperties properties)
        {
            // Null properties give an empty list. The order added here is not the display order,
            // which MaterialPropertyFormatter.GetDisplayOrder supplies.
            var result = new List<MaterialPhysicalProperty>(); properties = properties ?? new SolidWorksMaterialProperties();
            AddProperty(result, "DENS", "Mass density", properties.MassDensity, true);
            AddProperty(result, "EX", "Elastic modulus", properties.ElasticModulus, true);
            AddProperty(result, "NUXY", "Poisson's ratio", properties.PoissonsRatio, false);
            AddProperty(result, "GXY", "Shear modulus", properties.ShearModulus, true);
            AddProperty(result, "SIGXT", "Tensile strength", properties.TensileStrength, true);
            AddProperty(result, "SIGXC", "Compressive strength", properties.CompressiveStrength, true);
            AddProperty(result, "SIGYLD", "Yield strength", properties.YieldStrength, true);
            AddProperty(result, "ALPX", "Thermal expansion coefficient", properties.ThermalExpansionCoefficient, false);
            AddProperty(result, "KX", "Thermal conductivity", properties.ThermalConductivity, true);
            AddProperty(result, "C", "Specific heat", properties.SpecificHeat, true);
            AddProperty(result, "MDAMP", "Material damping", properties.Damping, false);
            return result;
        }
        private static void AddProperty(List<MaterialPhysicalProperty> target, string code, string displayName,
            SolidWorksMaterialPropertyValue source, bool mustBePositive)
        {
            if (!HasFiniteValue(source)) return;
            // Density, moduli, strengths, conductivity and specific heat are dropped when zero or
            // negative. Poisson's ratio, expansion coefficient and damping are kept at any finite
            // value.
            if (mustBePositive && source.Value.Value <= 0) return;
            target.Add(new MaterialPhysicalProperty
            {
                Code = code, DisplayName = displayName,
                Value = source.Value.Value.ToString("R", CultureInfo.InvariantCulture)
            });
        }
        private static List<MaterialSource> GetSources(SolidWorksMaterialSource source)
        {
            var sources = new List<MaterialSource>();
            if (source == null) return sources;
            // A blank label falls back to a fixed catalog title.
            string label = string.IsNullOrWhiteSpace(source.Label) ? "RALROTO material catalog" : source.Label.Trim();
            // With no URLs, one source with an empty URL is recorded. Otherwise there is one
            // source per URL, all sharing the label. RetrievedAt is always left empty.
            if (source.Urls == null || source.Urls.Count == 0) { sources.Add(CreateSource(label, "")); return sources; }
            foreach (string url in source.Urls) sources.Add(CreateSource(label, url));
            return sources;
        }
        private static MaterialSource CreateSource(string label, string url)
        {
            return new MaterialSource { Title = label, Url = url ?? "", RetrievedAt = "" };
        }
        private static string GetFirstText(string first, string second, string third, string fourth)
        {
            if (!string.IsNullOrWhiteSpace(first)) return first.Trim();
            if (!string.IsNullOrWhiteSpace(second)) return second.Trim();
            if (!string.IsNullOrWhiteSpace(third)) return third.Trim();
            return string.IsNullOrWhiteSpace(fourth) ? "Unnamed material" : fourth.Trim();
        }
        private static string SanitizeCategoryName(string value)
        {
            return (value ?? "Other").Replace('/', '-').Replace('\\', '-').Trim();
        }
        private static void AddText(List<string> target, string value) { if (!string.IsNullOrWhiteSpace(value)) target.Add(value.Trim()); }
        private static bool HasFiniteValue(SolidWorksMaterialPropertyValue property)
        {
            // Missing, null, NaN and infinite values are all treated as absent.
            if (property == null || !property.Value.HasValue) return false;
            double value = property.Value.Value;
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
