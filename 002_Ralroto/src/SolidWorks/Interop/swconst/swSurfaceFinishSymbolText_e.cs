/*
 * Numbers the text fields of a surface finish symbol 1 to 10. The three roughness values sit last
 * at 8, 9 and 10, so roughness value n is 7 + n; for example, swSFSymbolRoughnessValue2 is 9.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("DB6904DF-15CE-47B9-A383-B81E9B1615E9")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSurfaceFinishSymbolText_e")]
  public enum swSurfaceFinishSymbolText_e
  {
    
    swSFSymbolMaterialRemovalAllowance = 1,
    
    swSFSymbolProductionMethod = 2,
    
    swSFSymbolSamplingLength = 3,
    
    swSFSymbolOtherRoughnessValue = 4,
    
    swSFSymbolMaximumRoughness = 5,
    
    swSFSymbolMinimumRoughness = 6,
    
    swSFSymbolRoughnessSpacing = 7,
    
    swSFSymbolRoughnessValue1 = 8,
    
    swSFSymbolRoughnessValue2 = 9,
    
    swSFSymbolRoughnessValue3 = 10,
  }
}
