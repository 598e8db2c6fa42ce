/*
 * Two indexing modes: 0, the value of an unset field, is
 * swSearchIndexingPerformanceIndexOnlyWhenComputerIsIdle, and 1 is always indexing.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("B66549E6-69A3-4C12-B0B1-B9BD1741B574")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSearchIndexingPerformance_e")]
  public enum swSearchIndexingPerformance_e
  {
    
    swSearchIndexingPerformanceIndexOnlyWhenComputerIsIdle = 0,
    
    swSearchIndexingPerformanceAlwaysIndex = 1,
  }
}
