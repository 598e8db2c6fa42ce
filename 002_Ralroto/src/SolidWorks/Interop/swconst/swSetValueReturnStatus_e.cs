/*
 * Result codes for setting a value, 0 to 5. Only 0 is swSetValue_Successful, so a caller can treat
 * any nonzero result as one of the non-success cases.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("B995F23D-32D3-46B2-902D-F840CE143210")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSetValueReturnStatus_e")]
  public enum swSetValueReturnStatus_e
  {
    
    swSetValue_Successful = 0,
    
    swSetValue_Failure = 1,
    
    swSetValue_InvalidValue = 2,
    
    swSetValue_DrivenDimension = 3,
    
    swSetValue_ModelNotLoaded = 4,
    
    swSetValue_FrozenFeatureOwner = 5,
  }
}
