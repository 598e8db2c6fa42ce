/*
 * Holds two codes, 0 and 1; since an unset enum field is 0, its default is
 * swFeatureManagerTreeViewCADFamily_CADFamilyOnly.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("8D990598-E648-4CFB-98C5-9BD7A42A4A52")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFeatureManagerTreeViewCADFamily_e")]
  public enum swFeatureManagerTreeViewCADFamily_e
  {
    
    swFeatureManagerTreeViewCADFamily_CADFamilyOnly = 0,
    
    swFeatureManagerTreeViewCADFamily_CADFamilyAndConfiguration = 1,
  }
}
