/*
 * Revision symbol shapes as codes 1 to 4: circle, square, triangle and hexagon. The value 0 of an
 * unset field fails Enum.IsDefined.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("4457EED5-5180-46F6-A5AB-B1FB11A8DE6F")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swRevisionTableSymbolShape_e")]
  public enum swRevisionTableSymbolShape_e
  {
    
    swRevisionTable_CircleSymbol = 1,
    
    swRevisionTable_SquareSymbol = 2,
    
    swRevisionTable_TriangleSymbol = 3,
    
    swRevisionTable_HexagonSymbol = 4,
  }
}
