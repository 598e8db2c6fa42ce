/*
 * Three placement styles for model-based bend notes, 0 to 2; the zero default of an unset field is
 * swSheetMetalMBDBendNotesStyle_AboveBendLine.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;
  
  
  [Guid("CAED0C7B-71C9-48B3-AE6A-B01E45B041AC")]
  [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSheetMetalMBDBendNotesStyle_e")]
  public enum swSheetMetalMBDBendNotesStyle_e
  {
    
    swSheetMetalMBDBendNotesStyle_AboveBendLine = 0,
    
    swSheetMetalMBDBendNotesStyle_BelowBendLine = 1,
    
    swSheetMetalMBDBendNotesStyle_WithLeader = 2,
  }
}
