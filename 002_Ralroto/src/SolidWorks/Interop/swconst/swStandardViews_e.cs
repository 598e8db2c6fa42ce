/*
 * Standard view codes run from 1 to 9: front through bottom at 1 to 6, then isometric, trimetric
 * and dimetric at 7 to 9. 0 names no view.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("23BD5340-1C87-4A93-ACA5-C015B58B3A29")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swStandardViews_e")]
  public enum swStandardViews_e
  {
    
    swFrontView = 1,
    
    swBackView = 2,
    
    swLeftView = 3,
    
    swRightView = 4,
    
    swTopView = 5,
    
    swBottomView = 6,

    swIsometricView = 7,

    swTrimetricView = 8,

    swDimetricView = 9,
  }
}
