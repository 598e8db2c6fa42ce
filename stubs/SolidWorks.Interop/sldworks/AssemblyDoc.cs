// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Lacks the interop's ComImport and Guid attributes, so a SolidWorks COM object cannot be cast
    /// to it.
    /// </summary>
    public interface AssemblyDoc
    {
        object AddMate5(int MateType, int Alignment, bool Flip, double Distance, double DistanceUpperLimit, double DistanceLowerLimit, double GearRatioNumerator, double GearRatioDenominator, double Angle, double AngleUpperLimit, double AngleLowerLimit, bool ForPositioningOnly, bool LockRotation, int WidthMateOption, out int ErrorStatus);
        Component2 AddComponent5(string CompName, int ConfigOption, string NewConfigName, bool UseConfigForPartReferences, string ExistingConfigName, double X, double Y, double Z);
        object EditMate3(int MateType, int Alignment, bool Flip, double Distance, double DistanceUpperLimit, double DistanceLowerLimit, double GearRatioNumerator, double GearRatioDenominator, double Angle, double AngleUpperLimit, double AngleLowerLimit, bool ForPositioningOnly, bool LockRotation, int WidthMateOption, out int ErrorStatus);
        object GetBox(int Options);
        object GetComponents(bool TopLevelOnly);
        bool ReorderComponents(object Components, object Target, int Where);
        bool ReplaceComponents(string FileName, string ConfigName, bool ReplaceAllInstances, bool ReattachMates);
        void ResolveAllLightweight();
        void UpdateBox();
    }
}
