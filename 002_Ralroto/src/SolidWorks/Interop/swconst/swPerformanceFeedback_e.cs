/*
 * Four feedback answers numbered 0 to 3; swPerformanceFeedback_No is 0, so an unset field reads as
 * No.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("C817E49B-630F-4322-909A-A0D5C1EE8AC3")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swPerformanceFeedback_e")]
  public enum swPerformanceFeedback_e
  {
    
    swPerformanceFeedback_No = 0,
    
    swPerformanceFeedback_Yes = 1,
    
    swPerformanceFeedback_RemindLater = 2,
    
    swPerformanceFeedback_RemindNow = 3,
  }
}
