/*
 * Rebuild-on-activation choices 0 to 2; the zero default is swUserDecision, not one of the two
 * fixed rebuild settings.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("2D8787D0-3B21-4417-967F-DA00D3CD03A5")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swRebuildOnActivation_e")]
  public enum swRebuildOnActivation_e
  {
    
    swUserDecision = 0,
    
    swDontRebuildActiveDoc = 1,
    
    swRebuildActiveDoc = 2,
  }
}
