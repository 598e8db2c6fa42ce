/*
 * Four choices, 0 to 3, for loading external references; 0, the default of an unset field, is
 * swLoadExternalReferences_Prompt rather than All or None.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("606D848F-BA60-4BBA-AB68-97DE1DCFA3E4")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLoadExternalReferences_e")]
  public enum swLoadExternalReferences_e
  {
    
    swLoadExternalReferences_Prompt = 0,
    
    swLoadExternalReferences_All = 1,
    
    swLoadExternalReferences_None = 2,
    
    swLoadExternalReferences_ChangedOnly = 3,
  }
}
