/*
 * Vertical text alignment codes 0 to 2, ordered top, middle and bottom; the unset default 0 is
 * swTextAlignmentTop.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("B04356AE-A790-4AAC-BA50-D4AB68413F76")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swTextAlignmentVertical_e")]
  public enum swTextAlignmentVertical_e
  {
    
    swTextAlignmentTop = 0,
    
    swTextAlignmentMiddle = 1,
    
    swTextAlignmentBottom = 2,
  }
}
