/*
 * Tag style codes start at 1, so an uninitialised field holds 0, which matches no member and fails
 * Enum.IsDefined.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("95E4427D-270B-456C-AEAA-46E93606F336")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swHoleTableTagStyle_e")]
  public enum swHoleTableTagStyle_e
  {
    
    swHoleTable_AlphaNumericTags = 1,
    
    swHoleTable_NumericTags = 2,
    
    swHoleTable_ManualTags = 3,
  }
}
