/*
 * Lists reasons a macro run can fail as consecutive codes 1 to 28. Unlike the bit-flag load and
 * save error enums, these are plain ordinals: a result holds exactly one code, and ORing two codes
 * gives another member, since 1 | 2 = 3 reads as swRunMacroError_NotInDesignMode. No member is 0,
 * so a zero result matches no named error.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// The values run without gaps, so a range check from 1 to 28 covers every member.
  /// </summary>
  [Guid("250DDB99-84A9-4D95-B9BE-55CBDF60B627")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swRunMacroError_e")]
  public enum swRunMacroError_e
  {
    
    swRunMacroError_InvalidArg = 1,
    
    swRunMacroError_MacrosAreDisabled = 2,
    
    swRunMacroError_NotInDesignMode = 3,
    
    swRunMacroError_OnlyCodeModules = 4,
    
    swRunMacroError_OutOfMemory = 5,
    
    swRunMacroError_InvalidProcname = 6,
    
    swRunMacroError_InvalidPropertyType = 7,
    
    swRunMacroError_SuborfuncExpected = 8,
    
    swRunMacroError_BadParmCount = 9,
    
    swRunMacroError_BadVarType = 10,
    
    swRunMacroError_UserInterrupt = 11,
    
    swRunMacroError_Exception = 12,
    
    swRunMacroError_Overflow = 13,
    
    swRunMacroError_TypeMismatch = 14,
    
    swRunMacroError_ParmNotOptional = 15,
    
    swRunMacroError_UnknownLcid = 16,
    
    swRunMacroError_Busy = 17,
    
    swRunMacroError_ConnectionTerminated = 18,
    
    swRunMacroError_CallRejected = 19,
    
    swRunMacroError_CallFailed = 20,
    
    swRunMacroError_Zombied = 21,
    
    swRunMacroError_Invalidindex = 22,
    
    swRunMacroError_NoPermission = 23,
    
    swRunMacroError_Reverted = 24,
    
    swRunMacroError_TooManyOpenFiles = 25,
    
    swRunMacroError_DiskError = 26,
    
    swRunMacroError_CantSave = 27,
    
    swRunMacroError_OpenFileFailed = 28,
  }
}
