/*
 * Three fraction display modes numbered 0, 1 and 2; an unset field holds 0, which is swNONE.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("84439C3E-F535-4D82-AB85-7C6B898AA93E")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFractionDisplay_e")]
  public enum swFractionDisplay_e
  {
    
    swNONE = 0,
    
    swDECIMAL = 1,
    
    swFRACTION = 2,
  }
}
