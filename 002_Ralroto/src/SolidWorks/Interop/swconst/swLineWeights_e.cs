/*
 * Line weight codes run from -1 to 10 with no gaps. swLW_NONE is -1, so a field left at the
 * default 0 reads as swLW_THIN, not as swLW_NONE.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("C7486BF7-DE88-4B05-BEF3-A12129588505")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLineWeights_e")]
  public enum swLineWeights_e
  {
    
    swLW_NONE = -1,
    
    swLW_THIN = 0,
    
    swLW_NORMAL = 1,
    
    swLW_THICK = 2,
    
    swLW_THICK2 = 3,
    
    swLW_THICK3 = 4,
    
    swLW_THICK4 = 5,
    
    swLW_THICK5 = 6,
    
    swLW_THICK6 = 7,
    
    swLW_NUMBER = 8,
    
    swLW_LAYER = 9,
    
    swLW_CUSTOM = 10,
  }
}
