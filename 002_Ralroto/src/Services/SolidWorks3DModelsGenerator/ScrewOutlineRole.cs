namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Tags for the screw profile segments, used to find each segment again when dimensioning or
    /// editing.
    /// </summary>
    internal enum ScrewOutlineRole
    {
        TopFace,
        HeadDome,
        HeadRim,
        HeadCurve,
        HeadCone,
        WaferCone,
        Underside,
        Shank,
        Neck,
        NeckCone,
        Core,
        PilotCone,
        Pilot,
        DrillTip,
        PointCone,
        TipFace,
        Axis,
        /// <summary>The sharp point cone of the cut-away body and of the nominal body.</summary>
        SharpPoint,
        SharpTip
    }
}
