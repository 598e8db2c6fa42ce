/*
 * Location label text choices numbered 0 to 4 without gaps; an unset field is 0, which selects
 * swLocationLabelTextSheet.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("FE1D22D7-1EB6-4585-AFB8-040E51287888")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLocationLabelText_e")]
  public enum swLocationLabelText_e
  {
    
    swLocationLabelTextSheet = 0,
    
    swLocationLabelTextSheetWithLabel = 1,
    
    swLocationLabelTextZone = 2,
    
    swLocationLabelTextViewLetter = 3,
    
    swLocationLabelTextText = 4,
  }
}
