// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Unlike the real interop FeatureManager, this interface has no COM import or GUID attributes.
    /// A feature manager obtained from running SolidWorks therefore cannot be cast to it, and
    /// calling any of these feature-creation methods does nothing until some ordinary class
    /// implements them.
    /// </summary>
    public interface FeatureManager
    {
        bool EnableFeatureTree { get; set; }
        Feature FeatureCircularPattern4(int Number, double Spacing, bool FlipDirection, string DName, bool GeometryPattern, bool EqualSpacing, bool VarySketch);
        Feature FeatureExtruRefSurface3(bool Sd, bool Flip, int T0, double StartOffset, int T1, int T2, double D1, double D2, bool Dchk1, bool Dchk2, bool Ddir1, bool Ddir2, double Dang1, double Dang2, bool OffsetReverse1, bool OffsetReverse2, bool TranslateSurface1, bool TranslateSurface2, bool Capped, bool UseFeatScope, bool UseAutoSelect, bool AssemblyFeatureScope);
        Feature FeatureExtrusionThin2(bool Sd, bool Flip, bool Dir, int T1, int T2, double D1, double D2, bool Dchk1, bool Dchk2, bool Ddir1, bool Ddir2, double Dang1, double Dang2, bool OffsetReverse1, bool OffsetReverse2, bool TranslateSurface1, bool TranslateSurface2, bool Merge, double Thk1, double Thk2, double EndThk, int RevThinDir, int CapEnds, bool AddBends, double BendRad, bool UseFeatScope, bool UseAutoSelect, int T0, double StartOffset, bool FlipStartOffset);
        object FeatureFillet3(int Options, double R1, int Ftyp, int OverflowType, int RadType, int SetBackDistances, int PointRadiusArray, object DistArray, object Dist2Array, object ConicRhosArray, object SetBackDistancesArray, object PointDistArray, object PointDist2Array, object PointRhoArray);
        Feature FeatureRevolve2(bool SingleDir, bool IsSolid, bool IsThin, bool IsCut, bool ReverseDir, bool BothDirectionUpToSameEntity, int Dir1Type, int Dir2Type, double Dir1Angle, double Dir2Angle, bool OffsetReverse1, bool OffsetReverse2, double OffsetDistance1, double OffsetDistance2, int ThinType, double ThinThickness1, double ThinThickness2, bool Merge, bool UseFeatScope, bool UseAutoSelect);
        Feature FeatureRevolveCut2(double Angle, bool ReverseDir, double Angle2, int RevType, int Options, bool Merge, bool UseFeatScope, bool UseAutoSelect, bool AssemblyFeatureScope, bool AutoSelectComponents);
        TreeControlItem GetFeatureTreeRootItem();
        object GetSheetMetalFolder();
        Feature InsertCosmeticThread2(int Type, double Depth, double Length, string Note);
        Feature InsertCosmeticThread3(int Type, string Standard, string Size, double Diameter, int EndCondition, double Depth, string Note);
        Feature InsertFeatureChamfer(int Options, int ChamferType, double Width, double Angle, double OtherDist, double VertexChamDist1, double VertexChamDist2, double VertexChamDist3);
        Feature InsertFeatureTreeFolder2(int Type);
        Feature InsertMateReference2(string Name, Entity PrimaryEntity, int PrimaryType, int PrimaryAlignment, bool PrimaryFlip, Entity SecondaryEntity, int SecondaryType, int SecondaryAlignment, bool SecondaryFlip, Entity TertiaryEntity, int TertiaryType, int TertiaryAlignment);
        Feature InsertMirrorFeature2(bool BodyMirror, bool GeometryPattern, bool Merge, bool Knit, int ScopeOptions);
        object InsertRefPlane(int FirstConstraint, double FirstConstraintValue, int SecondConstraint, double SecondConstraintValue, int ThirdConstraint, double ThirdConstraintValue);
        Feature InsertRevolvedRefSurface(double Angle, bool ReverseDir, double Angle2, int RevType);
        bool UpdateFeatureTree();
        Feature FeatureCut4(bool Sd, bool Flip, bool Dir, int T1, int T2, double D1, double D2, bool Dchk1, bool Dchk2, bool Ddir1, bool Ddir2, double Dang1, double Dang2, bool OffsetReverse1, bool OffsetReverse2, bool TranslateSurface1, bool TranslateSurface2, bool NormalCut, bool UseFeatScope, bool UseAutoSelect, bool AssemblyFeatureScope, bool AutoSelectComponents, bool PropagateFeatureToParts, int T0, double StartOffset, bool FlipStartOffset, bool OptimizeGeometry);
        Feature FeatureExtrusion2(bool Sd, bool Flip, bool Dir, int T1, int T2, double D1, double D2, bool Dchk1, bool Dchk2, bool Ddir1, bool Ddir2, double Dang1, double Dang2, bool OffsetReverse1, bool OffsetReverse2, bool TranslateSurface1, bool TranslateSurface2, bool Merge, bool UseFeatScope, bool UseAutoSelect, int T0, double StartOffset, bool FlipStartOffset);
        Feature InsertCutBlend(bool Closed, bool KeepTangency, bool ForceNonRational, double TessToleranceFactor, short StartMatchingType, short EndMatchingType, bool IsThinBody, int ThinType, double Thickness1, double Thickness2, bool UseFeatScope, bool UseAutoSelect);
        Feature InsertCutSwept5(bool Propagate, bool Alignment, int TwistCtrlOption, bool KeepTangency, bool BAdvancedSmoothing, int StartMatchingType, int EndMatchingType, bool IsThinBody, double Thickness1, double Thickness2, int ThinType, int PathAlign, bool BMerge, bool UseFeatScope, double TwistAngle, bool UseAutoSelect, bool BCircularProfile, bool AssemblyFeatureScope, bool AutoSelectComponents, bool PropagateFeatureToParts, double CircularProfileDiameter, int Direction);
        Feature InsertProtrusionBlend2(bool Closed, bool KeepTangency, bool ForceNonRational, double TessToleranceFactor, short StartMatchingType, short EndMatchingType, double NormalAtStartValue, double NormalAtEndValue, bool IsThinBody, bool Merge, bool UseFeatScope, int ThinType, double Thickness1, double Thickness2, bool BAdvancedSmoothing, bool BClosed, bool BGuideCurveInfluence, int GuideCurveInfluence);
        Feature InsertProtrusionSwept4(bool Propagate, bool Alignment, int TwistCtrlOption, bool KeepTangency, bool BAdvancedSmoothing, int StartMatchingType, int EndMatchingType, bool IsThinBody, double Thickness1, double Thickness2, int ThinType, int PathAlign, bool Merge, bool UseFeatScope, bool UseAutoSelect, double TwistAngle, bool BMergeSmoothFaces, bool BCircularProfile, double CircularProfileDiameter, int Direction);
    }
}
