/*
 * Three default misalignment options for mates, numbered 0 to 2; zero, the value of an unset
 * field, is swMatesAlignFirstConcentricMate.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("9273E7B6-123F-44B4-B71A-08D8FCC756AC")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swMatesDefaultMisalignment_e")]
  public enum swMatesDefaultMisalignment_e
  {
    
    swMatesAlignFirstConcentricMate = 0,
    
    swMatesAlignSecondConcentricMate = 1,
    
    swMatesSymmetric = 2,
  }
}
