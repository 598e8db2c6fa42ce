/*
 * Declares int-based enums, each with a COM Guid and a TypeIdentifier so the runtime can treat it
 * as the same type as a same-named declaration in another assembly. No type here holds state or
 * depends on another, so there is no call order to keep. Values cross the interop boundary as
 * plain integers, so the numbers, not the names, must stay stable.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// TypeIdentifier pairs a scope GUID, the same one on every enum in these files, with the full
  /// type name; changing either string breaks type equivalence with other assemblies that declare
  /// this type.
  /// </summary>
  [Guid("987E2C40-14B4-46D4-9319-0B22008BB557"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingGtolMaterialConditionSymbolPlacement_e")]
  public enum swDetailingGtolMaterialConditionSymbolPlacement_e
  {
    /// <summary>
    /// With no initializers, ASME is 0 and ISO is 1, so the default value of this type is ASME.
    /// </summary>
    swDetailingGtolMaterialConditionSymbolPlacement_ASME,
    swDetailingGtolMaterialConditionSymbolPlacement_ISO
  }

  [Guid("35B9A0D6-757A-47A3-BC47-A020F8D58F27"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingHalfSectionArrow_e")]
  public enum swDetailingHalfSectionArrow_e
  {
    swDetailingHalfSectionArrow_AlternativeDisplay = 0,
    swDetailingHalfSectionArrow_StandardDisplay = 1
  }

  [Guid("9FEB4C70-1ED4-4936-95C3-7F1FAE80632D"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingLeadingZero_e")]
  public enum swDetailingLeadingZero_e
  {
    /// <summary>
    /// Numbering starts at 1, so a zero value, including the default of an unassigned field,
    /// matches no member.
    /// </summary>
    swLeadingZero_FollowStandard = 1,
    swLeadingZero_Show = 2,
    swLeadingZero_DoNotShow = 3
  }

  [Guid("C0427DA0-B76C-4D86-A3BE-DAB4E169EEC7"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingLinearForeshortened_e")]
  public enum swDetailingLinearForeshortened_e
  {
    /// <summary>
    /// Implicit numbering gives 0 to 3 in declaration order; inserting or reordering members here
    /// would shift every later value.
    /// </summary>
    swDetailingLinearForeshortened_DoubleArrow,
    swDetailingLinearForeshortened_Zigzag,
    swDetailingLinearForeshortened_Line,
    swDetailingLinearForeshortened_SingleArrow
  }

  [Guid("91E4FFC6-2D7A-4144-A1AD-6E70BCAC8862"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingSFSymbolStandard_e")]
  public enum swDetailingSFSymbolStandard_e
  {
    swDetailingSFSymbolStandard_1302_1992 = 0,
    swDetailingSFSymbolStandard_1302_2002 = 1,
    swDetailingSFSymbolStandard_21920_1 = 2
  }

  [Guid("B49F0FA1-8B8F-4B4B-9F7A-DD5F0D3E52E1"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingSectionViewLineStyle_e")]
  public enum swDetailingSectionViewLineStyle_e
  {
    swDetailingSectionViewLineStyleDisplay_StandardWithConnector = 0,
    swDetailingSectionViewLineStyleDisplay_AlternateWithoutConnector = 1,
    swDetailingSectionViewLineStyleDisplay_StandardWithoutConnector = 2
  }

  [Guid("68D774DF-49E2-415D-A6BB-1F65CCC920A7"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingStandard_e")]
  public enum swDetailingStandard_e
  {
    swDetailingStandardANSI = 1,
    swDetailingStandardISO = 2,
    swDetailingStandardDIN = 3,
    swDetailingStandardJIS = 4,
    swDetailingStandardBS = 5,
    swDetailingStandardGOST = 6,
    swDetailingStandardGB = 7,
    swDetailingStandardUserDefined = 8
  }
}
