/*
 * Interface theme codes 0 to 4, where 0 is Light. Every value is set explicitly, so reordering the
 * member lines would not change any number; MediumLight stays 3 even though it follows Dark.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("2C24A0DD-8E03-4014-942E-54C89DC070A9")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swInterfaceBrightnessTheme_e")]
  public enum swInterfaceBrightnessTheme_e
  {
    
    swInterfaceBrightnessTheme_Light = 0,
    
    swInterfaceBrightnessTheme_Medium = 1,
    
    swInterfaceBrightnessTheme_Dark = 2,
    
    swInterfaceBrightnessTheme_MediumLight = 3,
    
    swInterfaceBrightnessTheme_3DExperience = 4,
  }
}
