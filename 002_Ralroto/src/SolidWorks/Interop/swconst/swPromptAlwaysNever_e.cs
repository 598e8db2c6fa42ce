/*
 * Three response codes, 0 to 2, where the zero default is swResponsePrompt rather than Always or
 * Never.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("460BBE00-847F-469E-9FA1-602CFD26CD70")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swPromptAlwaysNever_e")]
  public enum swPromptAlwaysNever_e
  {
    
    swResponsePrompt = 0,
    
    swResponseAlways = 1,
    
    swResponseNever = 2,
  }
}
