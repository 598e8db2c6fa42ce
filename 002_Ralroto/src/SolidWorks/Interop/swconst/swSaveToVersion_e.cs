/*
 * Three save-to-version choices, 0 to 2; the zero default is swSaveToVersion_DoNotUpgrade, so an
 * unset field keeps that choice.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("4D741BD7-8F77-425D-B735-F37BCDF71172")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSaveToVersion_e")]
  public enum swSaveToVersion_e
  {
    
    swSaveToVersion_DoNotUpgrade = 0,
    
    swSaveToVersion_Penultimate = 1,
    
    swSaveToVersion_Antepenultimate = 2,
  }
}
