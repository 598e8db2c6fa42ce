/*
 * Three transparency modes for in-context editing, numbered 0 to 2, with
 * swInContextEditTransparencyOpaque as the zero default of an unset field.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("5EF69122-9C3E-4BB2-8709-5A8D35766E43")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swInContextEditTransparencyType_e")]
  public enum swInContextEditTransparencyType_e
  {
    
    swInContextEditTransparencyOpaque = 0,
    
    swInContextEditTransparencyForce = 1,
    
    swInContextEditTransparencyMaintain = 2,
  }
}
