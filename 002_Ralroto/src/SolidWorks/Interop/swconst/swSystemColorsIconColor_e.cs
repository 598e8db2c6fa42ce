/*
 * Two icon color choices; 0 is swSystemColorsIconColorDefault, which also matches the default
 * value of an unset field.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("8FED4A90-DAB4-4717-A92C-45E5E43188FD")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSystemColorsIconColor_e")]
  public enum swSystemColorsIconColor_e
  {
    
    swSystemColorsIconColorDefault = 0,
    
    swSystemColorsIconColorClassic = 1,
  }
}
