/*
 * Lists save error codes as distinct powers of two from 1 to 65536, so several failures can be
 * packed into one int and picked out with a bitwise AND. For example, 2 | 16 = 18 holds
 * swReadOnlySaveError and swFileLockError.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// No member is 0, so a result of 0 matches no named code.
  /// </summary>
  [Guid("DF330771-B47D-4397-ACC7-79FDE1321B4D")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFileSaveError_e")]
  public enum swFileSaveError_e
  {
    
    swGenericSaveError = 1,
    
    swReadOnlySaveError = 2,
    
    swFileNameEmpty = 4,
    
    swFileNameContainsAtSign = 8,
    
    swFileLockError = 16,
    
    swFileSaveFormatNotAvailable = 32,
    
    swFileSaveWithRebuildError = 64,
    
    swFileSaveAsDoNotOverwrite = 128,
    
    swFileSaveAsInvalidFileExtension = 256,
    
    swFileSaveAsNoSelection = 512,
    
    swFileSaveAsBadEDrawingsVersion = 1024,
    
    swFileSaveAsNameExceedsMaxPathLength = 2048,
    
    swFileSaveAsNotSupported = 4096,
    
    swFileSaveRequiresSavingReferences = 8192,
    
    swFileSaveAsDetachedDrawingsNotSupported = 16384,
    
    swFileSaveDoNotUpgradeError = 32768,
    
    swFileSaveIncompatibleItemsError = 65536,
  }
}
