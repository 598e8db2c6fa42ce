/*
 * Chooses the decimal separator for geometric tolerances: 0 for a period and 1 for a comma, so a
 * period is the default of an unset field.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("51129216-4F42-4939-85AE-26BA7073E418")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swGtolDecimalSeparatorType_e")]
  public enum swGtolDecimalSeparatorType_e
  {
    
    swGeometricTolerance_Decimal_Separator_Period = 0,
    
    swGeometricTolerance_Decimal_Separator_Comma = 1,
  }
}
