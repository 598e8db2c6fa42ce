/*
 * Lists load error and warning codes as separate powers of two from 1 to 16777216, so one int can
 * carry several at once. A caller tests for a member with a bitwise AND. For example, 8 | 16 = 24
 * reports both swReadOnlyWarn and swSharingViolationWarn, and 24 & 16 is nonzero.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// The type has no Flags attribute, so ToString on a combined value such as 24 gives the number
  /// rather than member names.
  /// </summary>
  [Guid("2D3E40D1-90A0-4DCD-A0B7-7AEE4A0F9BE5")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFileLoadError_e")]
  public enum swFileLoadError_e
  {
    
    swGenericError = 1,
    
    swFileNotFoundError = 2,
    
    swIdMatchError = 4,
    
    swReadOnlyWarn = 8,
    
    swSharingViolationWarn = 16,
    
    swDrawingANSIUpdateWarn = 32,
    
    swSheetScaleUpdateWarn = 64,
    
    swNeedsRegenWarn = 128,
    
    swBasePartNotLoadedWarn = 256,
    
    swFileAlreadyOpenWarn = 512,
    
    swInvalidFileTypeError = 1024,
    
    swDrawingsOnlyRapidDraftWarn = 2048,
    
    swViewOnlyRestrictions = 4096,
    
    swFutureVersion = 8192,
    
    swViewMissingReferencedConfig = 16384,
    
    swDrawingSFSymbolConvertWarn = 32768,
    
    swFileWithSameTitleAlreadyOpen = 65536,
    
    swLiquidMachineDoc = 131072,
    
    swLowResourcesError = 262144,
    
    swNoDisplayData = 524288,
    
    swAddinInteruptError = 1048576,
    
    swFileRequiresRepairError = 2097152,
    
    swFileCriticalDataRepairError = 4194304,
    
    swApplicationBusy = 8388608,
    
    swConnectedIsOffline = 16777216,
  }
}
