/*
 * Two revision tag styles, 1 for alphabetic and 2 for numeric; the default 0 is neither.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("01A51746-4E3C-4F7F-9BEC-1A40D0F24CE8")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swRevisionTableTagStyle_e")]
  public enum swRevisionTableTagStyle_e
  {
    
    swRevisionTable_AlphabeticTags = 1,
    
    swRevisionTable_NumericTags = 2,
  }
}
