/*
 * Declares the int-based enums used as option and status codes, each carrying a COM Guid and a
 * TypeIdentifier under one shared scope so the runtime can match it with a same-named type in
 * another assembly. None of the enums refers to another, holds state or needs any call order.
 * Values travel as 32-bit integers, so the explicit numbers must stay stable, and each member
 * without an initializer takes the previous value plus one.
 */
namespace SolidWorks.Interop.swconst
{
  using Microsoft.Win32;
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Numbered 1 to 3, so the zero default of an uninitialized variable of this type maps to no
  /// member.
  /// </summary>
  [Guid("100F1338-3833-42F5-88C2-901EE20C7C04"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingDimXpertFilletInstanceStyle_e")]
  public enum swDetailingDimXpertFilletInstanceStyle_e
  {
    swDetailingDimXpertFilletNone = 1,
    swDetailingDimXpertFilletTyp = 2,
    swDetailingDimXpertFilletInstance = 3
  }

  [Guid("2BFED2B7-9CDA-400C-B569-35543F90225D"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingViewLabelsDelimiter_e")]
  public enum swDetailingViewLabelsDelimiter_e
  {
    swDetailingViewLabelsDelimiter_none = 0,
    /// <summary>
    /// Only the first member is explicit and the rest count on from it: XcolonX is 1, XslashX 2,
    /// XcolonXparen 3, XslashXparen 4 and numberX 5.
    /// </summary>
    swDetailingViewLabelsDelimiter_XcolonX,
    swDetailingViewLabelsDelimiter_XslashX,
    swDetailingViewLabelsDelimiter_XcolonXparen,
    swDetailingViewLabelsDelimiter_XslashXparen,
    swDetailingViewLabelsDelimiter_numberX
  }

  [Guid("26791C6D-143D-4C8C-9E12-47A0471D14F7"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingViewLabelsLabel_e")]
  public enum swDetailingViewLabelsLabel_e
  {
    swDetailingViewLabelsLabel_none = 0,
    /// <summary>
    /// Implicit numbering after the explicit 0 gives X = 1, XdashX = 2 and XspaceX = 3.
    /// </summary>
    swDetailingViewLabelsLabel_X,
    swDetailingViewLabelsLabel_XdashX,
    swDetailingViewLabelsLabel_XspaceX
  }

  [Guid("9399A577-6E89-43F2-8978-0F086F0627A0"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingViewLabelsName_e")]
  public enum swDetailingViewLabelsName_e
  {
    swDetailingViewLabelsName_none = 0,
    swDetailingViewLabelsName_VIEW = 1,
    swDetailingViewLabelsName_viewtype = 2,
    swDetailingViewLabelsName_custom = 3,
    swDetailingViewLabelsName_DrawingTree = 4
  }

  [Guid("0D54434E-769B-41C4-922F-A819F39D65A0"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingViewLabelsScale_e")]
  public enum swDetailingViewLabelsScale_e
  {
    swDetailingViewLabelsScale_none = 0,
    swDetailingViewLabelsScale_SCALE = 1,
    swDetailingViewLabelsScale_SCALEcolon = 2,
    swDetailingViewLabelsScale_SCALEcustom = 3
  }

  [Guid("B757AA03-6B8B-4F10-835A-1C7990A917A6"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingViewRotation_e")]
  public enum swDetailingViewRotation_e
  {
    /// <summary>
    /// Contiguous 0 to 4 with None at zero, so a zeroed field of this type reads as None.
    /// </summary>
    swDetailingViewRotation_None = 0,
    swDetailingViewRotation_DisplaySymbolAngle = 1,
    swDetailingViewRotation_DisplaySymbol = 2,
    swDetailingViewRotation_DisplayROTATEDAngleCWCCW = 3,
    swDetailingViewRotation_DisplayAngle = 4
  }

  [Guid("509CBB89-3CF3-47DF-A9D2-0D9E5CB1E9D4"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingVirtualSharp_e")]
  public enum swDetailingVirtualSharp_e
  {
    swDetailingVirtualSharpNone = 0,
    swDetailingVirtualSharpPlus = 1,
    swDetailingVirtualSharpStar = 2,
    swDetailingVirtualSharpWitness = 3,
    swDetailingVirtualSharpDot = 4
  }

  [Guid("430823A9-581D-45E8-B6DA-9BF34F3AB570"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDimXpertBlockPrecision_e")]
  public enum swDimXpertBlockPrecision_e
  {
    /// <summary>
    /// The values 0, 1 and 2 run in the same order as the two, three and four decimals in the
    /// names, so the value plus two gives the named decimal count.
    /// </summary>
    swDimXpertBlockPrecsionTwoDecimals = 0,
    swDimXpertBlockPrecisionThreeDecimals = 1,
    swDimXpertBlockPrecisionFourDecimals = 2
  }

  [Guid("2465DC98-3B53-4318-B9D6-AB5DC75506C2"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDimXpertDisplayHoleDimensionType_e")]
  public enum swDimXpertDisplayHoleDimensionType_e
  {
    swDimXpertDisplayHoleDimensionType_Diameters = 0,
    swDimXpertDisplayHoleDimensionType_DiameterDepth = 1
  }

  [Guid("A43F89BF-1A3D-43FA-9733-6524D2CC515E"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDimXpertGeneralTolClass_e")]
  public enum swDimXpertGeneralTolClass_e
  {
    /// <summary>
    /// Six contiguous values 0 to 5; the two Custom members follow VeryCoarse at 4 and 5.
    /// </summary>
    swDimXpertGeneralTolClass_Fine = 0,
    swDimXpertGeneralTolClass_Medium = 1,
    swDimXpertGeneralTolClass_Coarse = 2,
    swDimXpertGeneralTolClass_VeryCoarse = 3,
    swDimXpertGeneralTolClass_Custom1 = 4,
    swDimXpertGeneralTolClass_Custom2 = 5
  }

  [Guid("A2662A14-AA51-49B5-B0DC-F36494E22E77"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDimXpertTolType_e")]
  public enum swDimXpertTolType_e
  {
    /// <summary>
    /// GeneralOrBlock at 2 is the highest value; Bilateral at 0 is the default.
    /// </summary>
    swDimXpertTolType_Bilateral = 0,
    swDimXpertTolType_Symmetric = 1,
    swDimXpertTolType_GeneralOrBlock = 2
  }

  [Guid("DF21BDD5-5FAE-4B1A-AA68-C280FA66D1E1"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDimensionArrowsSide_e")]
  public enum swDimensionArrowsSide_e
  {
    /// <summary>
    /// FollowDoc is 3, above the three fixed choices at 0 to 2.
    /// </summary>
    swDimArrowsInside = 0,
    swDimArrowsOutside = 1,
    swDimArrowsSmart = 2,
    swDimArrowsFollowDoc = 3
  }

  [Guid("63219915-CEA8-4419-B19D-47112720724E"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDimensionPrecisionSettings_e")]
  public enum swDimensionPrecisionSettings_e
  {
    /// <summary>
    /// All three members are negative, so none can coincide with a zero or positive integer passed
    /// through the same int parameter; there is no zero member, so the default value is unnamed.
    /// </summary>
    swDoNotChangePrecisionSetting = -1,
    swPrecisionFollowsDocumentSetting = -2,
    swTolerancePrecisionFollowsNominal = -3
  }

  [Guid("DD2F85B1-D1E2-43FF-BCB2-D9FE2610419C"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDisplayCircularReferencesInEquations_e")]
  public enum swDisplayCircularReferencesInEquations_e
  {
    swDisplayCircularReferencesInEquationsEverywhere = 0,
    swDisplayCircularReferencesInEquationsInEquationDialogOnly = 1,
    swDisplayCircularReferencesInEquationsNever = 2
  }

  [Guid("2E496EF8-E31D-49EB-BEDD-36998316865C"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDisplayDimensionLeaderText_e")]
  public enum swDisplayDimensionLeaderText_e
  {
    /// <summary>
    /// Only the first member is set; BrokenLeaderHorizontalText becomes 2, BrokenLeaderAlignedText
    /// 3 and SolidLeaderHorizontalText 4.
    /// </summary>
    swSolidLeaderAlignedText = 1,
    swBrokenLeaderHorizontalText,
    swBrokenLeaderAlignedText,
    swSolidLeaderHorizontalText
  }

  [Guid("CD17A96F-EED6-4A76-8875-65DA058B7D20"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDisplayMode_e")]
  public enum swDisplayMode_e
  {
    /// <summary>
    /// UNKNOWN is fixed at -1 and swWIREFRAME is set back to 0, so the implicit members after it
    /// run from swHIDDEN_GREYED = 1 up to swDisplayModeDEFAULT = 8.
    /// </summary>
    swDisplayModeUNKNOWN = -1,
    swWIREFRAME = 0,
    swHIDDEN_GREYED,
    swHIDDEN,
    swSHADED,
    swFACETED_WIREFRAME,
    swFACETED_HIDDEN_GREYED,
    swFACETED_HIDDEN,
    swSHADED_EDGES,
    /// <summary>
    /// DEFAULT takes 8 only from its position; adding a member above it would change its number.
    /// </summary>
    swDisplayModeDEFAULT
  }

  [Guid("164225FE-8712-490D-BCC6-284C57709522"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDisplayPotentialCircularReferencesInEquations_e")]
  public enum swDisplayPotentialCircularReferencesInEquations_e
  {
    /// <summary>
    /// Same three values 0 to 2 as swDisplayCircularReferencesInEquations_e, but a separate type,
    /// so moving a value between the two needs an explicit cast.
    /// </summary>
    swDisplayPotentialCircularReferencesInEquationsEverywhere = 0,
    swDisplayPotentialCircularReferencesInEquationsInEquationDialogOnly = 1,
    swDisplayPotentialCircularReferencesInEquationsNever = 2
  }

  [Guid("1E980D90-F740-4255-A971-222134FF9C6C"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDisplayTangentEdges_e")]
  public enum swDisplayTangentEdges_e
  {
    /// <summary>
    /// Starts at 0 while swEdgesTangentEdgeDisplay_e starts at 1, so casting a value straight from
    /// one type to the other does not keep the member name: 1 here is VisibleAndFonted, 1 there is
    /// Visible.
    /// </summary>
    swTangentEdgesHidden = 0,
    swTangentEdgesVisibleAndFonted = 1,
    swTangentEdgesVisible = 2
  }

  [Guid("55A9AAAE-97D1-4621-A5A9-21A67CDCE87A"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDocumentTypes_e")]
  public enum swDocumentTypes_e
  {
    /// <summary>
    /// NONE holds 0, the default, and the seven other kinds run 1 to 7 without gaps.
    /// </summary>
    swDocNONE = 0,
    swDocPART = 1,
    swDocASSEMBLY = 2,
    swDocDRAWING = 3,
    swDocSDM = 4,
    swDocLAYOUT = 5,
    swDocIMPORTED_PART = 6,
    swDocIMPORTED_ASSEMBLY = 7
  }

  [Guid("A9E69055-DE84-4EF3-B366-30E518EFCDB5"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDrawingSheetsZonesLetterLayout_e")]
  public enum swDrawingSheetsZonesLetterLayout_e
  {
    /// <summary>
    /// Two values, 0 and 1, with Column as the default.
    /// </summary>
    swDrawingSheetsZonesLetterLayout_Column = 0,
    swDrawingSheetsZonesLetterLayout_Row = 1
  }

  [Guid("D0F19B55-7BFB-4856-A2C3-ED159E1864DE"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDrawingSheetsZonesOrigin_e")]
  public enum swDrawingSheetsZonesOrigin_e
  {
    /// <summary>
    /// Four corners numbered 0 to 3; UpperLeft is the default.
    /// </summary>
    swDrawingSheetsZones_UpperLeft = 0,
    swDrawingSheetsZones_UpperRight = 1,
    swDrawingSheetsZones_LowerLeft = 2,
    swDrawingSheetsZones_LowerRight = 3
  }

  [Guid("6E47A876-CC4D-4BD6-8F28-B221009AEA8D"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swEdgesHiddenEdgeDisplay_e")]
  public enum swEdgesHiddenEdgeDisplay_e
  {
    /// <summary>
    /// Numbered from 1, like the two edge enums below, so 0 is not a member.
    /// </summary>
    swEdgesHiddenEdgeDisplaySolid = 1,
    swEdgesHiddenEdgeDisplayDashed = 2
  }

  [Guid("3821FFC5-E89A-4174-9207-6A9AE1F1C55B"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swEdgesShadedModeDisplay_e")]
  public enum swEdgesShadedModeDisplay_e
  {
    swEdgesShadedModeDisplayNone = 1,
    swEdgesShadedModeDisplayHLR = 2,
    swEdgesShadedModeDisplayWireframe = 3
  }

  [Guid("CACA43E4-9BF1-4D59-81AA-FEFE81B8F3AA"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swEdgesTangentEdgeDisplay_e")]
  public enum swEdgesTangentEdgeDisplay_e
  {
    swEdgesTangentEdgeDisplayVisible = 1,
    swEdgesTangentEdgeDisplayPhantom = 2,
    swEdgesTangentEdgeDisplayRemoved = 3
  }

  [Guid("FFFD7919-D188-446A-AC3D-9F81F33AC85B"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swExternalReferencesUpdateOutOfDateLinkedDesignTable_e")]
  public enum swExternalReferencesUpdateOutOfDateLinkedDesignTable_e
  {
    /// <summary>
    /// Prompt at 0 is the default value of this type.
    /// </summary>
    swUpdateDesignTable_Prompt = 0,
    swUpdateDesignTable_Model = 1,
    swUpdateLinkedDesignTable_ExcelFile = 2
  }

  [Guid("8D8F01E1-7966-4131-9357-CBA50D5E91F6"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFaultEntityErrorCode_e")]
  public enum swFaultEntityErrorCode_e
  {
    /// <summary>
    /// Codes run 1 to 36 with no gaps and no zero, so a zero-initialized value names no fault.
    /// </summary>
    swBodyCorrupt = 1,
    swBodyInvalidIdentifiers = 2,
    swBodyInsideOut = 3,
    swBodyRegionsInconsistent = 4,
    swEdgeNonPeriodicCurve = 5,
    swEdgeNonPeriodicNomGeom = 6,
    swEdgeVertexNotLie = 7,
    swEdgeVertexNotLieNomGeom = 8,
    swEdgeWrongDir = 9,
    swEdgeWrongDirNomGeom = 10,
    swEdgeSpcurveOutOfTol = 11,
    swEdgeSpcurveOutOfTolNomGeom = 12,
    swEdgeVerticesTouch = 13,
    swEdgeBadFaceOrder = 14,
    swEdgeBadWire = 15,
    swFaceBadVertex = 16,
    swFaceBadEdge = 17,
    swFaceBadEdgeOrder = 18,
    swFaceNoAccomVertex = 19,
    swFaceBadLoops = 20,
    swFaceSelfIntersecting = 21,
    swFaceBadWireframe = 22,
    swFaceCheckerFailure = 23,
    swFaceFaceInconsistency = 24,
    swGeomStateSelfIntersect = 25,
    swGeomDegenerate = 26,
    swRegionBadShells = 27,
    swShellBadTopologyGeometry = 28,
    swShellIntersect = 29,
    swTopolNotG1Continuous = 30,
    swTopolSizeBoxViolation = 31,
    swTopolStateCheckFail = 32,
    swTopolStateNoGeometry = 33,
    swEntityStateInvalid = 34,
    swTopolMissingGeometry = 35,
    swEdgeTouchEdge = 36
  }

  [Guid("3A2C4798-1586-4998-B2DD-B0CA8563CB1F"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swFeatureError_e")]
  public enum swFeatureError_e
  {
    /// <summary>
    /// None is 0, so the default of this type reads as no error; Unknown is 1 and the numbers 2 to
    /// 9 are unassigned.
    /// </summary>
    swFeatureErrorNone = 0,
    swFeatureErrorUnknown = 1,
    /// <summary>
    /// Fillet codes occupy 10 to 19 and extrusion codes start at 30, leaving 20 to 29 unnamed;
    /// Enum.IsDefined returns false for those and for any value above 73.
    /// </summary>
    swFeatureErrorFilletNoLoop = 10,
    swFeatureErrorFilletNoFace = 11,
    swFeatureErrorFilletInvalidRadius = 12,
    swFeatureErrorFilletNoEdge = 13,
    swFeatureErrorFilletModelGeometry = 14,
    swFeatureErrorFilletRadiusTooSmall = 15,
    swFeatureErrorFilletCannotExtend = 16,
    swFeatureErrorFilletRadiusEliminateElement = 17,
    swFeatureErrorFilletRadiusTooBig = 18,
    swFeatureErrorFilletRadiusTooBig2 = 19,
    swFeatureErrorExtrusionDisjoint = 30,
    swFeatureErrorExtrusionNoEndFound = 31,
    swFeatureErrorExtrusionBadGeometricConditions = 32,
    swFeatureErrorExtrusionCutContourOpenAndClosed = 33,
    swFeatureErrorExtrusionCutContourInvalid = 34,
    swFeatureErrorExtrusionOpenCutContourInvalid = 35,
    swFeatureErrorExtrusionBossContourOpenAndClosed = 36,
    swFeatureErrorExtrusionBossContourInvalid = 37,
    /// <summary>
    /// Mate codes follow the extrusion block directly at 38 to 48, and from there the numbers run
    /// without gaps to 73.
    /// </summary>
    swFeatureErrorMateInvalidEdge = 38,
    swFeatureErrorMateInvalidFace = 39,
    swFeatureErrorMateFailedCreatingSurface = 40,
    swFeatureErrorMateInvalidEntity = 41,
    swFeatureErrorMateUnknownTangent = 42,
    swFeatureErrorMateDanglingGeometry = 43,
    swFeatureErrorMateEntityNotLinear = 44,
    swFeatureErrorMateEntityFailed = 45,
    swFeatureErrorMateOverdefined = 46,
    swFeatureErrorMateIlldefined = 47,
    swFeatureErrorMateBroken = 48,
    swFeatureErrorFeatureDeprecated = 49,
    swFeatureErrorFeatureObsolete = 50,
    /// <summary>
    /// This sketch code sits at 51 inside the feature-error numbering, between the obsolete-feature
    /// code at 50 and the partial-edge fillet codes from 52.
    /// </summary>
    swSketchErrorExtRefFail = 51,
    swFeatureErrorPartialEdgeFilletNoIntersection = 52,
    swFeatureErrorPartialEdgeFilletUpdateFailed = 53,
    swFeatureErrorPartialEdgeFilletNoPropagateEdges = 54,
    swFeatureErrorPartialEdgeFilletNoStartEdge = 55,
    swFeatureErrorPartialEdgeFilletNoEndEdge = 56,
    swFeatureErrorPartialEdgeFilletNoMainEdge = 57,
    swFeatureErrorPartialEdgeFilletOffsetTooBig = 58,
    swFeatureErrorPartialEdgeFilletNoReferenceEntity = 59,
    swFeatureErrorPartialEdgeFilletTooManyRefEntities = 60,
    swFeatureErrorPartialEdgeFilletInvalidOffsetValue = 61,
    swFeatureErrorPartialEdgeFilletCrossOverEndCondition = 62,
    swFeatureErrorPartialEdgeFilletMissingReferenceEntity = 63,
    swFeatureErrorPartialEdgeFilletInvalidReferenceEntity = 64,
    swFeatureErrorPartialEdgeFilletNotSupported = 65,
    swFeatureErrorPartialEdgeFilletNotSupportedForClosedLoop = 66,
    swFeatureErrorPartialEdgeFilletMultiProjectionPoint = 67,
    swFeatureErrorPartialEdgeFilletFailedToRepair = 68,
    swFeatureErrorSweptFlangeInvalidProfileOrPath = 69,
    swFeatureErrorSweptFlangeSelfIntersectingGeometry = 70,
    swFeatureErrorCutNotIntersectModel = 71,
    swFeatureErrorSketchContainsSelfIntersectingContour = 72,
    /// <summary>
    /// At 73 this is the highest defined value, so a table indexed by these codes needs 74 slots to
    /// cover 0 through 73.
    /// </summary>
    swFeatureErrorMissingItemsInFeature = 73
  }
}
