/*
 * Three update modes, 0 to 2; an unset field is 0, which is swSpeedpakUpdate_All, not None, which
 * is 1.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("E672BE58-7E6A-40A4-8962-21A980076796")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSpeedpakUpdate_e")]
  public enum swSpeedpakUpdate_e
  {
    
    swSpeedpakUpdate_All = 0,
    
    swSpeedpakUpdate_None = 1,
    
    swSpeedpakUpdate_WithRebuildOnSaveMark = 2,
  }
}
