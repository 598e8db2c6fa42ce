/*
 * Anti-aliasing levels 1 to 3, from none through edges to full scene. None is 1, so the unset
 * default 0 is no named level.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("FF5306EB-216A-41F1-8980-A8648009D47E")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSystemOptionDisplayAntiAliasing_e")]
  public enum swSystemOptionDisplayAntiAliasing_e
  {
    
    swSystemOptionDisplayAntiAliasing_None = 1,
    
    swSystemOptionDisplayAntiAliasing_Edges = 2,
    
    swSystemOptionDisplayAntiAliasing_FullScene = 3,
  }
}
