/*
 * Two wireframe quality codes, 1 and 2; an unset field is 0, which corresponds to neither member.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("0812C124-7B50-488D-9652-EEDA818F1B93")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swImageQualityWireframe_e")]
  public enum swImageQualityWireframe_e
  {
    
    swWireframeImageQualityOptimal = 1,
    
    swWireframeImageQualityCustom = 2,
  }
}
