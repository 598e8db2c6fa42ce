/*
 * Mixes plain leader styles, 0 to 4 and 8, with attachment bits 256 to 2048, so a style and an
 * attachment can be ORed; for example, 2 | 256 = 258.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("72D1641A-F5BC-4A9A-9FE3-C06722EA7EF4")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLeaderStyle_e")]
  public enum swLeaderStyle_e
  {
    
    swNO_LEADER = 0,
    
    swSTRAIGHT = 1,
    
    swBENT = 2,
    
    swUNDERLINED = 3,
    
    /// <summary>
    /// 4100 contains the bit 4 also used by swSPLINE, so testing a value with &amp; 4 matches this
    /// member as well.
    /// </summary>
    swAlwaysAttachToBalloon = 4100,
    
    swSPLINE = 4,
    
    swAttachLeaderTop = 256,
    
    swAttachLeaderCenter = 512,
    
    swAttachLeaderBottom = 1024,
    
    swAttachLeaderNearest = 2048,
    
    swVDA = 8,
  }
}
