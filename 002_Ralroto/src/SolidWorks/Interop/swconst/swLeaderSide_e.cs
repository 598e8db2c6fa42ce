/*
 * Leader side choices are 0 for smart, 1 for left and 2 for right; an unset field defaults to
 * swLS_SMART.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("20BC4FBE-33DE-4DC6-9981-2CA9FB1C3180")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLeaderSide_e")]
  public enum swLeaderSide_e
  {
    
    swLS_SMART = 0,
    
    swLS_LEFT = 1,
    
    swLS_RIGHT = 2,
  }
}
