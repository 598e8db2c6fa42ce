// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swBalloonTextContent_e
    {
        swBalloonTextCustom,
        swBalloonTextItemNumber,
        swBalloonTextQuantity,
        swBalloonTextCustomProperties,
        swBalloonTextComponentReference,
        swBalloonTextSpoolReference,
        swBalloonTextPartNumberBOM,
        swBalloonTextFileName,
        swBalloonTextCutlistProperties,
        swBalloonTextViewSheet,
        swBalloonTextViewSheetWithLabel,
        swBalloonTextViewZone,
        swBalloonTextViewViewLetter,
    }
}
