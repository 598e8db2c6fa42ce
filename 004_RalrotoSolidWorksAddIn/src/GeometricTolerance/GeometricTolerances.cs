namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
    /// <summary>
    /// Groups for the geometric tolerance symbols, ordered as form, profile, orientation, runout
    /// and location.
    /// </summary>
    internal enum ToleranceGroup
    {
        Form,
        Profile,
        Orientation,
        Runout,
        Location
    }

    /// <summary>Whether a datum may, must, or must not follow the tolerance.</summary>
    internal enum DatumRequirement
    {
        /// <summary>
        /// None means no datum may follow; Usual means one normally does but is not enforced.
        /// </summary>
        None,
        Optional,
        Required,
        Usual
    }
}
