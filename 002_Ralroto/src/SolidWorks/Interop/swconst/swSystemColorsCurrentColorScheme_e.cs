/*
 * Three highlight color schemes, 0 to 2, for blue, green and orange; blue is 0 and so is what an
 * unset field holds.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("E36B1575-30BE-444D-BDE0-5C1A73B0B333")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSystemColorsCurrentColorScheme_e")]
  public enum swSystemColorsCurrentColorScheme_e
  {
    
    swSystemColorsCurrentColorSchemeBlueHighlight = 0,
    
    swSystemColorsCurrentColorSchemeGreenHighlight = 1,
    
    swSystemColorsCurrentColorSchemeOrangeHighlight = 2,
  }
}
