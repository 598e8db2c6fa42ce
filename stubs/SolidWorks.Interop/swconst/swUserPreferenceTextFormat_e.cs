// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    /// <summary>
    /// Each value is its position from 0 here, so an int from the real interop may map to another
    /// member.
    /// </summary>
    public enum swUserPreferenceTextFormat_e
    {
        swDetailingNoteTextFormat,
        swDetailingDimensionTextFormat,
        swDetailingSectionTextFormat,
        swDetailingDetailTextFormat,
        swDetailingViewArrowTextFormat,
        swDetailingSurfaceFinishTextFormat,
        swDetailingWeldSymbolTextFormat,
        swDetailingGeneralTableTextFormat,
        swDetailingBalloonTextFormat,
        swDetailingDetailLabelTextFormat,
        swDetailingSectionLabelTextFormat,
        swDetailingBillOfMaterialTextFormat,
        swDetailingHoleTableTextFormat,
        swDetailingRevisionTableTextFormat,
        swDetailingDatumTextFormat,
        swDetailingGeometricToleranceTextFormat,
        swDetailingAuxiliaryLabelTextFormat,
        swDetailingTableTextFormat,
        swDetailingViewTextFormat,
        swDetailingAnnotationTextFormat,
        swDetailingTitleBlockTableTextFormat,
        swDetailingOrthoLabelTextFormat,
        swDetailingBendTextFormat,
        swDetailingSectionLabelNameTextFormat,
        swDetailingSectionLabelLabelTextFormat,
        swDetailingSectionLabelScaleTextFormat,
        swDetailingSectionLabelDelimiterTextFormat,
        swDetailingPunchTextFormat,
        swSheetMetalBendNotesTextFormat,
    }
}
