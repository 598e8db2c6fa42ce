/*
 * Shaded image quality codes run from 1 to 3; the default value 0 names no member, so a field left
 * unset carries no named quality.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("F8CFE0B3-7BF7-4F0B-B982-6A645A0757C9")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swImageQualityShaded_e")]
  public enum swImageQualityShaded_e
  {
    
    swShadedImageQualityCoarse = 1,
    
    swShadedImageQualityFine = 2,
    
    swShadedImageQualityCustom = 3,
  }
}
