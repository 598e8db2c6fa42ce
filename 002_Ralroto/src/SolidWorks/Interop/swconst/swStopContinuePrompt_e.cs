/*
 * Stop, continue and prompt responses as 1 to 3. Unlike swPromptAlwaysNever_e, prompting here is
 * 3, and the default 0 is unnamed.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("1E6A33D6-3C3A-46AE-B1DC-ECE54C9C0B3D")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swStopContinuePrompt_e")]
  public enum swStopContinuePrompt_e
  {
    
    swContinueResponse_Stop = 1,
    
    swContinueResponse_Continue = 2,
    
    swContinueResponse_Prompt = 3,
  }
}
