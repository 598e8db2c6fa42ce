/*
 * Three envelope display settings, 0 to 2; the default 0 is
 * swSystemColorsEnvelopes_SemiTransparent, and 2 is swSystemColorsEnvelopes_DoNotChange.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("7045745D-FE3C-4D8E-9C73-7D61939FF680")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSystemColorsEnvelopes_e")]
  public enum swSystemColorsEnvelopes_e
  {
    
    swSystemColorsEnvelopes_SemiTransparent = 0,
    
    swSystemColorsEnvelopes_Opaque = 1,
    
    swSystemColorsEnvelopes_DoNotChange = 2,
  }
}
