/*
 * Line style codes 0 to 7 with no gaps. swLineCONTINUOUS is 0 and so is the default of an unset
 * field, while swLineDEFAULT is a separate value, 7.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("10F58840-632B-4A7C-8E24-961452DAF9FB")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLineStyles_e")]
  public enum swLineStyles_e
  {
    
    swLineCONTINUOUS = 0,
    
    swLineHIDDEN = 1,
    
    swLinePHANTOM = 2,
    
    swLineCHAIN = 3,
    
    swLineCENTER = 4,
    
    swLineSTITCH = 5,
    
    swLineCHAINTHICK = 6,
    
    swLineDEFAULT = 7,
  }
}
