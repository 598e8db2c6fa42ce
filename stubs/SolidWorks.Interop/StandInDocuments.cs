// Stand-in for SolidWorks' documents (SolidWorks is not on this machine): the parts and assemblies StandInSldWorks
// opens, with their origin planes, components, selection and mates. A stand-in document file lists the files it
// references, one a line (a relative path starts at the file's folder), as a SOLIDWORKS file holds its references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public abstract class StandInModelDoc : ModelDoc2
    {
        private static readonly string[] OriginPlaneNames = { "Front Plane", "Top Plane", "Right Plane" };

        private readonly StandInSldWorks _application;
        private readonly string _path;
        private readonly int _type;
        private bool _isDirty;

        /// <summary>
        /// The type is swDocumentTypes_e: 1 a part, 2 an assembly.
        /// </summary>
        protected StandInModelDoc(StandInSldWorks application, string path, int type)
        {
            _application = application;
            _path = Path.GetFullPath(path);
            _type = type;
            Selection = new StandInSelectionMgr();
            // The tree here starts with the three origin planes, whereas a SOLIDWORKS tree puts
            // folders such as annotations and the material ahead of them.
            Features = OriginPlaneNames.Select(name => new StandInFeature(name, "RefPlane", this, null)).ToList();
            Features.Add(new StandInFeature("Origin", "OriginProfileFeature", this, null));
        }

        /// <summary>
        /// The feature tree: the three origin planes, then the origin.
        /// </summary>
        public List<StandInFeature> Features { get; }
        public StandInSelectionMgr Selection { get; }

        /// <summary>
        /// The model's configuration names, in the order SolidWorks lists them.
        /// </summary>
        public List<string> Configurations { get; } = new List<string>();

        public static List<string> ReadReferences(string path)
        {
            return File.Exists(path)
                ? File.ReadAllLines(path).Select(line => line.Trim()).Where(line => line.Length > 0)
                    .Select(line => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), line))).ToList()
                : new List<string>();
        }

        int IModelDoc2.GetType() => _type;
        public string GetPathName() => _path;
        public string GetTitle() => Path.GetFileName(_path);
        public bool GetSaveFlag() => _isDirty;
        public void SetSaveFlag() => _isDirty = true;
        public object GetDependencies2(bool Traverse, bool SearchFlag, bool AddReadOnlyInfo) => _application.GetDocumentDependencies2(_path, Traverse, SearchFlag, AddReadOnlyInfo);
        public object FirstFeature() => Features[0];
        public Feature IFirstFeature() => Features[0];
        public SelectionMgr SelectionManager => Selection;
        public void ClearSelection2(bool All) => Selection.Items.Clear();
        /// <summary>
        /// This always returns true without rebuilding anything; SOLIDWORKS rebuilds the model and
        /// returns false when the rebuild fails.
        /// </summary>
        public bool EditRebuild3() => true;

        /// <summary>
        /// This member and every later one in this class throw NotImplementedException, where
        /// SOLIDWORKS carries the call out.
        /// </summary>
        public bool SaveBMP(string FileNameIn, int WidthIn, int HeightIn) => throw new NotImplementedException();
        public object ActiveView => throw new NotImplementedException();
        public object AddConfiguration3(string Name, string Comment, string AlternateName, int Options) => throw new NotImplementedException();
        public bool AddCustomInfo2(string FieldName, int FieldType, string FieldValue) => throw new NotImplementedException();
        public bool AddCustomInfo3(string Configuration, string FieldName, int FieldType, string FieldValue) => throw new NotImplementedException();
        public object AddDiameterDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddHorizontalDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddRadialDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public object AddVerticalDimension2(double X, double Y, double Z) => throw new NotImplementedException();
        public void BlankRefGeom() => throw new NotImplementedException();
        public void BlankSketch() => throw new NotImplementedException();
        public void ClearSelection() => throw new NotImplementedException();
        public ConfigurationManager ConfigurationManager => throw new NotImplementedException();
        public object CreatePlanePerCurveAndPassPoint3(bool CurveTangent, bool LockToCurve) => throw new NotImplementedException();
        public object CreatePlaneThruLineAndPt(bool Normal) => throw new NotImplementedException();
        public CustomInfoValues CustomInfo => throw new NotImplementedException();
        public CustomInfo2Values CustomInfo2 => throw new NotImplementedException();
        public bool DeleteCustomInfo(string FieldName) => throw new NotImplementedException();
        public bool DeleteCustomInfo2(string Configuration, string FieldName) => throw new NotImplementedException();
        public void EditDelete() => throw new NotImplementedException();
        public void EditSketch() => throw new NotImplementedException();
        public ModelDocExtension Extension => throw new NotImplementedException();
        public object FeatureByPositionReverse(int Position) => throw new NotImplementedException();
        public FeatureManager FeatureManager => throw new NotImplementedException();
        public bool ForceRebuild3(bool TopOnly) => throw new NotImplementedException();
        public object GetConfigurationByName(string Name) => throw new NotImplementedException();
        /// <summary>
        /// An empty list gives an empty array here, but a SOLIDWORKS model always has at least one
        /// configuration.
        /// </summary>
        public object GetConfigurationNames() => Configurations.ToArray();
        public object GetCustomInfoNames() => throw new NotImplementedException();
        public object GetCustomInfoNames2(string Configuration) => throw new NotImplementedException();
        public string GetCustomInfoValue(string Configuration, string FieldName) => throw new NotImplementedException();
        public EquationMgr GetEquationMgr() => throw new NotImplementedException();
        public int GetFeatureCount() => throw new NotImplementedException();
        public object GetModelViewNames() => throw new NotImplementedException();
        public object GetStandardViewRotation(int ViewId) => throw new NotImplementedException();
        public int GetUserPreferenceIntegerValue(int UserPreferenceValue) => throw new NotImplementedException();
        public void GraphicsRedraw2() => throw new NotImplementedException();
        public bool InsertAxis2(bool AutoSize) => throw new NotImplementedException();
        public void InsertHelix(bool Reversed, bool Clockwise, bool Tapered, bool Outward, int HelixDef, double Height, double Pitch, double Revolution, double TaperAngle, double StartAngle) => throw new NotImplementedException();
        public object InsertNote(string Text) => throw new NotImplementedException();
        public bool IsOpenedReadOnly() => throw new NotImplementedException();
        public bool IsOpenedViewOnly() => throw new NotImplementedException();
        public object MaterialPropertyValues { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public object Parameter(string Name) => throw new NotImplementedException();
        public void Rebuild(int Options) => throw new NotImplementedException();
        public void Save() => throw new NotImplementedException();
        public int Save2(bool Silent) => throw new NotImplementedException();
        public bool Save3(int Options, ref int Errors, ref int Warnings) => throw new NotImplementedException();
        public int SaveAsSilent(string NewName, bool SaveAsCopy) => throw new NotImplementedException();
        public bool SelectByRay(double[] RayParameters, int SelectionType) => throw new NotImplementedException();
        public bool SetTitle2(string NewTitle) => throw new NotImplementedException();
        public bool ShowConfiguration2(string ConfigurationName) => throw new NotImplementedException();
        public void ShowNamedView2(string ViewName, int ViewId) => throw new NotImplementedException();
        public void SketchAddConstraints(string IdStr) => throw new NotImplementedException();
        public SketchManager SketchManager => throw new NotImplementedException();
        public void SketchMirror() => throw new NotImplementedException();
        public void ViewZoomtofit() => throw new NotImplementedException();
        public void ViewZoomtofit2() => throw new NotImplementedException();
        public bool Visible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string get_CustomInfo(string FieldName) => throw new NotImplementedException();
        public string get_CustomInfo2(string Configuration, string FieldName) => throw new NotImplementedException();
        public string get_SummaryInfo(int FieldId) => throw new NotImplementedException();
        public void set_SummaryInfo(int FieldId, string Text) => throw new NotImplementedException();
    }

    public sealed class StandInPartDoc : StandInModelDoc, PartDoc
    {
        public StandInPartDoc(StandInSldWorks application, string path) : base(application, path, 1)
        {
        }

        public object FeatureByName(string Name) => throw new NotImplementedException();
        public object GetBodies2(int BodyType, bool BVisibleOnly) => throw new NotImplementedException();
        public string GetEntityName(object Entity) => throw new NotImplementedException();
        public string GetMaterialPropertyName2(string ConfigName, out string Database) => throw new NotImplementedException();
        public MaterialVisualPropertiesData GetMaterialVisualProperties() => throw new NotImplementedException();
        public object GetPartBox(bool NoUpdate) => throw new NotImplementedException();
        public string MaterialUserName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool SetEntityName(object Entity, string EntityName) => throw new NotImplementedException();
        public void SetMaterialPropertyName2(string ConfigName, string Database, string Name) => throw new NotImplementedException();
        public bool SetMaterialVisualProperties(MaterialVisualPropertiesData MaterialVisualProperties, int ConfigurationOption, object ConfigurationNames) => throw new NotImplementedException();
    }

    public sealed class StandInAssemblyDoc : StandInModelDoc, AssemblyDoc
    {
        private readonly List<StandInComponent> _components = new List<StandInComponent>();

        /// <summary>
        /// Every part or assembly the file references is loaded and placed once as a component.
        /// </summary>
        public StandInAssemblyDoc(StandInSldWorks application, string path) : base(application, path, 2)
        {
            foreach (string reference in ReadReferences(path))
            {
                StandInModelDoc model = application.Load(reference);
                if (model != null)
                {
                    string name = Path.GetFileNameWithoutExtension(reference);
                    _components.Add(new StandInComponent(this, model, name + "-" + (_components.Count(item => item.Model == model) + 1)));
                }
            }
        }

        /// <summary>
        /// TopLevelOnly is ignored and only this assembly's own components are returned. In
        /// SOLIDWORKS, false also returns the components nested inside subassemblies.
        /// </summary>
        public object GetComponents(bool TopLevelOnly) => _components.ToArray<object>();

        /// <summary>
        /// Mates the two selected entities; the error is swAddMateError_e (1 no error, 4 incorrect selections).
        /// </summary>
        public object AddMate5(int MateType, int Alignment, bool Flip, double Distance, double DistanceUpperLimit, double DistanceLowerLimit, double GearRatioNumerator, double GearRatioDenominator, double Angle, double AngleUpperLimit, double AngleLowerLimit, bool ForPositioningOnly, bool LockRotation, int WidthMateOption, out int ErrorStatus)
        {
            if (Selection.Items.Count != 2)
            {
                ErrorStatus = 4;
                return null;
            }

            // Only the selection count is checked. The distance, angle, limit, gear ratio and
            // width arguments are stored nowhere, unlike SOLIDWORKS, which applies them and can
            // reject a mate the geometry does not allow.
            var mate = new StandInMate(MateType, Alignment, Flip, Selection.Items
                .Select(item => new StandInMateEntity(item.Selected is Feature feature ? feature.GetSpecificFeature2() : item.Selected, item.Component)).ToList());
            mate.Entities.Select(entity => entity.ReferenceComponent).OfType<StandInComponent>().ToList().ForEach(component => component.Mates.Add(mate));
            SetSaveFlag();
            ErrorStatus = 1;
            return mate;
        }

        public Component2 AddComponent5(string CompName, int ConfigOption, string NewConfigName, bool UseConfigForPartReferences, string ExistingConfigName, double X, double Y, double Z) => throw new NotImplementedException();
        public object EditMate3(int MateType, int Alignment, bool Flip, double Distance, double DistanceUpperLimit, double DistanceLowerLimit, double GearRatioNumerator, double GearRatioDenominator, double Angle, double AngleUpperLimit, double AngleLowerLimit, bool ForPositioningOnly, bool LockRotation, int WidthMateOption, out int ErrorStatus) => throw new NotImplementedException();
        public object GetBox(int Options) => throw new NotImplementedException();
        public bool ReorderComponents(object Components, object Target, int Where) => throw new NotImplementedException();
        public bool ReplaceComponents(string FileName, string ConfigName, bool ReplaceAllInstances, bool ReattachMates) => throw new NotImplementedException();
        public void ResolveAllLightweight() => throw new NotImplementedException();
        public void UpdateBox() => throw new NotImplementedException();
    }

    /// <summary>
    /// A feature of a document's tree; a component's feature stands for its model's feature in the assembly.
    /// </summary>
    public sealed class StandInFeature : Feature
    {
        private readonly string _typeName;
        private readonly StandInModelDoc _document;
        private readonly Component2 _component;
        private readonly RefPlane _plane;

        public StandInFeature(string name, string typeName, StandInModelDoc document, Component2 component)
        {
            Name = name;
            _typeName = typeName;
            _document = document;
            _component = component;
            _plane = typeName == "RefPlane" ? new StandInRefPlane() : null;
        }

        public string Name { get; set; }
        public string GetTypeName2() => _typeName;
        public object GetSpecificFeature2() => _plane;

        public Feature GetNextFeature()
        {
            List<StandInFeature> tree = _component == null ? _document.Features : ((StandInComponent)_component).Features;
            int index = tree.IndexOf(this) + 1;
            return index < tree.Count ? tree[index] : null;
        }

        public bool Select2(bool Append, int Mark)
        {
            // This always reports success; SOLIDWORKS returns false when the feature cannot be
            // selected.
            _document.Selection.Select(this, _component, Append, Mark);
            return true;
        }

        public CustomPropertyManager CustomPropertyManager => throw new NotImplementedException();
        public object GetChildren() => throw new NotImplementedException();
        public object GetDefinition() => throw new NotImplementedException();
        public int GetErrorCode2(out bool IsWarning) => throw new NotImplementedException();
        public object GetFaces() => throw new NotImplementedException();
        public object GetFirstDisplayDimension() => throw new NotImplementedException();
        public Feature GetFirstSubFeature() => throw new NotImplementedException();
        public int GetID() => throw new NotImplementedException();
        public object GetMaterialPropertyValues2(int ConfigurationOption, object ConfigurationNames) => throw new NotImplementedException();
        public object GetNextDisplayDimension(object DisplayDimension) => throw new NotImplementedException();
        public Feature GetNextSubFeature() => throw new NotImplementedException();
        public Texture GetTexture(string ConfigurationName) => throw new NotImplementedException();
        public string GetTypeName() => throw new NotImplementedException();
        public bool IsSuppressed() => throw new NotImplementedException();
        public object IsSuppressed2(int ConfigurationOption, object ConfigurationNames) => throw new NotImplementedException();
        public bool ModifyDefinition(object Definition, ModelDoc2 TopDoc, object Component) => throw new NotImplementedException();
        public object Parameter(string Name) => throw new NotImplementedException();
        public bool RemoveMaterialProperty2(int ConfigurationOption, object ConfigurationNames) => throw new NotImplementedException();
        public bool SetSuppression2(int SuppressionState, int ConfigurationOption, object ConfigurationNames) => throw new NotImplementedException();
        public int Visible => throw new NotImplementedException();
    }

    public sealed class StandInRefPlane : RefPlane
    {
        public MathTransform Transform => throw new NotImplementedException();
    }

    public sealed class StandInComponent : Component2
    {
        private readonly StandInAssemblyDoc _assembly;

        public StandInComponent(StandInAssemblyDoc assembly, StandInModelDoc model, string name)
        {
            _assembly = assembly;
            Model = model;
            Name2 = name;
            Features = model.Features.Select(feature => new StandInFeature(feature.Name, feature.GetTypeName2(), assembly, this)).ToList();
        }

        public StandInModelDoc Model { get; }
        /// <summary>
        /// The model's features as they stand in the assembly, in the model's order.
        /// </summary>
        public List<StandInFeature> Features { get; }
        public List<Mate2> Mates { get; } = new List<Mate2>();

        public string Name2 { get; }
        /// <summary>
        /// This is fixed at false, so no component here is ever virtual.
        /// </summary>
        public bool IsVirtual => false;
        public string GetPathName() => Model.GetPathName();
        public object GetModelDoc2() => Model;
        public object GetMates() => Mates.Count == 0 ? null : Mates.ToArray<object>();

        public object GetCorrespondingEntity(object entity)
        {
            // Only the model's own features are mapped. Any other entity, such as a face or an
            // edge, gives null, whereas SOLIDWORKS finds the matching entity in the assembly.
            int index = Model.Features.IndexOf(entity as StandInFeature);
            return index < 0 ? null : Features[index];
        }

        public bool Select4(bool append, SelectData data, bool showPopup)
        {
            // showPopup is ignored and the call always reports success, while SOLIDWORKS returns
            // false when the selection fails.
            _assembly.Selection.Select(this, this, append, data == null ? 0 : data.Mark);
            return true;
        }

        public string ReferencedConfiguration => throw new NotImplementedException();
        public int Visible => throw new NotImplementedException();
        public object GetChildren() => throw new NotImplementedException();
        public Component2 GetParent() => throw new NotImplementedException();
        public int GetSuppression() => throw new NotImplementedException();
        public bool IsSuppressed() => throw new NotImplementedException();
        public int SetSuppression2(int state) => throw new NotImplementedException();
        public bool SetTransformAndSolve2(MathTransform transform) => throw new NotImplementedException();
    }

    /// <summary>
    /// The selected objects in order, each with the component it belongs to and its mark; -1 reads every mark.
    /// </summary>
    public sealed class StandInSelectionMgr : SelectionMgr
    {
        public List<SelectedItem> Items { get; } = new List<SelectedItem>();

        public void Select(object selected, Component2 component, bool append, int mark)
        {
            if (!append)
            {
                Items.Clear();
            }

            Items.Add(new SelectedItem(selected, component, mark));
        }

        public int GetSelectedObjectCount2(int Mark) => GetItems(Mark).Count;
        public object GetSelectedObject6(int Index, int Mark) => GetItem(Index, Mark)?.Selected;
        public object GetSelectedObjectsComponent4(int Index, int Mark) => GetItem(Index, Mark)?.Component;

        private List<SelectedItem> GetItems(int mark) => Items.Where(item => mark == -1 || item.Mark == mark).ToList();

        private SelectedItem GetItem(int index, int mark)
        {
            List<SelectedItem> items = GetItems(mark);
            return index >= 1 && index <= items.Count ? items[index - 1] : null;
        }

        public SelectData CreateSelectData() => throw new NotImplementedException();
        public bool EnableContourSelection { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int GetSelectedObjectType3(int Index, int Mark) => throw new NotImplementedException();
        public View GetSelectedObjectsDrawingView2(int Index, int Mark) => throw new NotImplementedException();
        public object GetSelectionPoint2(int Index, int Mark) => throw new NotImplementedException();

        public sealed class SelectedItem
        {
            public SelectedItem(object selected, Component2 component, int mark)
            {
                Selected = selected;
                Component = component;
                Mark = mark;
            }

            public object Selected { get; }
            public Component2 Component { get; }
            public int Mark { get; }
        }
    }

    public sealed class StandInMate : Mate2
    {
        public StandInMate(int type, int alignment, bool flipped, List<StandInMateEntity> entities)
        {
            Type = type;
            Alignment = alignment;
            Flipped = flipped;
            Entities = entities;
        }

        public List<StandInMateEntity> Entities { get; }
        public int Type { get; }
        public int Alignment { get; }
        public bool Flipped { get; }
        public double MinimumVariation => throw new NotImplementedException();
        public double MaximumVariation => throw new NotImplementedException();
        public int GetMateEntityCount() => Entities.Count;
        public MateEntity2 MateEntity(int index) => Entities[index];
    }

    public sealed class StandInMateEntity : MateEntity2
    {
        public StandInMateEntity(object reference, Component2 component)
        {
            Reference = reference;
            ReferenceComponent = component;
        }

        public object Reference { get; }
        public Component2 ReferenceComponent { get; }
    }
}
