/*
 * Border size codes for bend notes run from 0 to 6. 0 is a tight fit, codes 1 to 5 equal the
 * character count in their names, so swSheetMetalBendNotesBorderSizeThreeCharacters is 3, and 6 is
 * user defined.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("8EE295E0-D709-4225-86A6-C604AD25FB93")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSheetMetalBendNotesBorderSize_e")]
  public enum swSheetMetalBendNotesBorderSize_e
  {
    
    swSheetMetalBendNotesBorderSizeTightFit = 0,
    
    swSheetMetalBendNotesBorderSizeOneCharacter = 1,
    
    swSheetMetalBendNotesBorderSizeTwoCharacters = 2,
    
    swSheetMetalBendNotesBorderSizeThreeCharacters = 3,
    
    swSheetMetalBendNotesBorderSizeFourCharacters = 4,
    
    swSheetMetalBendNotesBorderSizeFiveCharacters = 5,
    
    /// <summary>
    /// 6 is not a character count, so reading the code as a width holds only for 1 to 5.
    /// </summary>
    swSheetMetalBendNotesBorderSizeUserDefined = 6,
  }
}
