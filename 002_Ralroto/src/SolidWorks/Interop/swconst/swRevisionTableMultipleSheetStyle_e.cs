/*
 * Multi-sheet revision table styles numbered 1 to 3; because no member is 0, the default value of
 * an unset field matches no style.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("D978EB22-C77B-44AB-BE62-6F0DD351CDAD")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swRevisionTableMultipleSheetStyle_e")]
  public enum swRevisionTableMultipleSheetStyle_e
  {
    
    swRevisionTable_SeeSheet1 = 1,
    
    swRevisionTable_LinkedToSheet1 = 2,
    
    swRevisionTable_Independent = 3,
  }
}
