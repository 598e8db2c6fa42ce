/*
 * Line end cap codes 1 to 3 for flat, round and square; 0, the unset default, names no cap.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("1B0039A2-A17E-4FC4-A3BD-53D9C63B899A")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLineEndCaps_e")]
  public enum swLineEndCaps_e
  {
    
    swLineEndCapFlat = 1,
    
    swLineEndCapRound = 2,
    
    swLineEndCapSquare = 3,
  }
}
