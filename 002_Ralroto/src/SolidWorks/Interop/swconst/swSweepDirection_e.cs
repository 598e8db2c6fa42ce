/*
 * Sweep directions: 0 and 2 are single directions and 1, between them, is bidirectional, so the
 * codes do not follow direction numbers.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("23BADD7B-A034-479E-BD42-34AC10F40A46")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSweepDirection_e")]
  public enum swSweepDirection_e
  {
    
    swSweepDirection1 = 0,
    
    swSweepBidirectional = 1,
    
    swSweepDirection2 = 2,
  }
}
