/*
 * Enumerates three warning display choices as fixed integers 0 to 2; an unset field holds 0, which
 * is swFeatureManagerDisplayAllWarnings.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// The Guid and TypeIdentifier pair lets the runtime treat this enum as the same type as any
  /// other definition with the same scope GUID and name.
  /// </summary>
  [Guid("503C9ADD-1946-4201-9F34-41617313BBE2")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFeatureManagerDisplayWarnings_e")]
  public enum swFeatureManagerDisplayWarnings_e
  {
    
    swFeatureManagerDisplayAllWarnings = 0,
    
    swFeatureManagerDisplayNoWarnings = 1,
    
    swFeatureManagerDisplayWarningsExceptTopLevel = 2,
  }
}
