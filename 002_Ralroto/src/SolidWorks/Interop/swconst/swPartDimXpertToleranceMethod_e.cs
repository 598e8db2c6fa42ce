/*
 * Three tolerance method codes, 0 to 2. swPartDimXpertToleranceMethod_GeneralBlockTolerance has
 * its own value 2 rather than being the OR of 0 and 1, which is 1.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("ECAC10FA-382C-454A-B31D-E0238D430775")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swPartDimXpertToleranceMethod_e")]
  public enum swPartDimXpertToleranceMethod_e
  {
    
    swPartDimXpertToleranceMethod_BlockTolerance = 0,
    
    swPartDimXpertToleranceMethod_GeneralTolerance = 1,
    
    swPartDimXpertToleranceMethod_GeneralBlockTolerance = 2,
  }
}
