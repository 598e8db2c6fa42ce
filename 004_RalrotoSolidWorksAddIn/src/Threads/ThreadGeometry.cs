/*
 * Enumerations that describe a thread: its profile shape, the standard family, a fit preset, the
 * element the thread starts from, a verdict on how well a size fits, and the validation errors
 * that a thread definition can produce.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Profile kinds are a separate list from standards, and both lists name Trapezoidal, Buttress,
    /// ButtressReversed and Round.
    /// </summary>
    internal enum ThreadProfileKind
    {
        SharpTriangle,
        IsoMetric,
        Whitworth,
        Trapezoidal,
        Buttress,
        ButtressReversed,
        Round,
        Square
    }

    internal enum ThreadStandardKind
    {
        Metric,
        Unified,
        Pipe,
        Trapezoidal,
        Buttress,
        Round,
        ButtressReversed
    }

    internal enum ThreadFitPreset
    {
        IsoTable,
        Nominal,
        FinePrint,
        FdmPrint,
        LoosePrint,
        Custom
    }

    internal enum ThreadStartElementKind
    {
        Point,
        Circle,
        Cylinder,
        Plane,
        Axis
    }

    internal enum ThreadSizeFitVerdict
    {
        Good,
        Poor,
        ChooseAnother
    }

    /// <summary>
    /// None comes first, so a default-initialized value of this type is zero and means no error.
    /// </summary>
    internal enum ThreadValidationError
    {
        None,
        PitchNotPositive,
        FlankAngleOutOfRange,
        CrestFlatOutOfRange,
        CrestRadiusWithFlat,
        CrestRadiusNeedsEqualAngles,
        CrestRadiusNeedsAngle,
        DepthNotPositive,
        FlanksCrossBeforeDepth,
        RoundingsOverlap,
        BlankDiameterMissing,
        LengthNotPositive,
        ChamferTooLarge,
        DepthReachesAxis,
        ShrinkageOutOfRange,
        AllowanceNotNonNegative,
        BlankCannotFormFullProfile,
        UndercutDiameterOutOfRange,
        UndercutShapeInvalid,
        UndercutLongerThanThread
    }
}
