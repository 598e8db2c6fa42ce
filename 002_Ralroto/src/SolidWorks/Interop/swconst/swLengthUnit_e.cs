/*
 * Length unit codes numbered 0 to 10 with no gaps, so any int in that range maps to a member; swMM
 * at 0 is the default of an unset field.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("99284D1F-C3ED-4DAF-8C18-05B2BFF3EDED")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLengthUnit_e")]
  public enum swLengthUnit_e
  {
    
    swMM = 0,
    
    swCM = 1,
    
    swMETER = 2,
    
    swINCHES = 3,
    
    swFEET = 4,
    
    swFEETINCHES = 5,
    
    swANGSTROM = 6,
    
    swNANOMETER = 7,
    
    swMICRON = 8,
    
    swMIL = 9,
    
    swUIN = 10,
  }
}
