/*
 * Two punch table tag styles, 1 and 2; an unset field is 0 and matches neither.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("96E119AB-0D45-4BA9-9B8E-DEA245F5A140")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swPunchTableTagStyle_e")]
  public enum swPunchTableTagStyle_e
  {
    
    swPunchTable_AlphaNumericTags = 1,
    
    swPunchTable_NumericTags = 2,
  }
}
