// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    /// <summary>
    /// Each member's value is its position from 0; the real interop's numbers are not copied here.
    /// </summary>
    public enum swUserPreferenceOption_e
    {
        swDetailingNoOptionSpecified,
        swDetailingBendTable,
        swDetailingBillOfMaterial,
        swDetailingGeneralTable,
        swDetailingHoleTable,
        swDetailingPunchTable,
        swDetailingRevisionTable,
        swDetailingWeldTable,
        swDetailingAuxiliaryView,
        swDetailingDetailView,
        swDetailingSectionView,
        swDetailingOrthoView,
        swDetailingMiscView,
        swDetailingBalloon,
        swDetailingLinearDimension,
        swDetailingRadiusDimension,
        swDetailingChamferDimension,
        swDetailingDiameterDimension,
        swDetailingHoleDimension,
        swDetailingDimension,
        swDetailingAngleDimension,
        swDetailingAngularRunningDimension,
        swDetailingArcLengthDimension,
        swDetailingOrdinateDimension,
        swDetailingLocationLabel,
        swDetailingRevisionCloud,
    }
}
