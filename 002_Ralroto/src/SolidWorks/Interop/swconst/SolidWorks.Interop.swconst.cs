/*
 * Defines the numeric constants exchanged with the SolidWorks COM API for text justification, unit
 * choices, decimal rounding modes and the identifiers of double-valued user preferences. Each type
 * is a plain int-backed enum with no behaviour, so callers pass members through an int cast where
 * the API takes an integer and cast integers back when reading. The TypeIdentifier attribute marks
 * each enum as an embedded interop type. The runtime matches it to copies in other assemblies by
 * the scope GUID and the type name, while the Guid attribute gives its COM identity. Changing a
 * member's number alters what the application receives, so the values must stay as listed.
 */
namespace SolidWorks.Interop.swconst
{
  /// <summary>
  /// Defines constant values used by the justification of text.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swTextJustification_e")]
  [System.Runtime.InteropServices.Guid("95FA0B6F-6E35-4CF2-BFD7-07DE7FEBA459")]
  public enum swTextJustification_e
  {
    /// <summary>
    /// Because None is 0, a field of this type left uninitialised or created with default() reads
    /// as None, not Left.
    /// </summary>
    swTextJustificationNone = 0,
    swTextJustificationLeft = 1,
    swTextJustificationCenter = 2,
    swTextJustificationRight = 3,
  }

  /// <summary>
  /// Defines constant values used by the units system.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitSystem_e")]
  [System.Runtime.InteropServices.Guid("1324516B-0B61-4A22-8583-EBA3390474C4")]
  public enum swUnitSystem_e
  {
    /// <summary>
    /// Numbering starts at 1, so default(swUnitSystem_e) is 0, which no member names:
    /// Enum.IsDefined returns false for it and ToString returns "0". Code that stores this type
    /// should assign a member explicitly rather than rely on the default.
    /// </summary>
    swUnitSystem_CGS = 1,
    swUnitSystem_MKS = 2,
    swUnitSystem_IPS = 3,
    /// <summary>
    /// Custom is 4, between IPS and MMGS, so the numeric order does not group the metric systems
    /// together. A valid-range check is 1 to 5, with no gaps.
    /// </summary>
    swUnitSystem_Custom = 4,
    swUnitSystem_MMGS = 5,
  }

  /// <summary>
  /// Defines constant values used in the rounding of number of decimal dimensions that conform to a standard. 
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsDecimalRounding_e")]
  [System.Runtime.InteropServices.Guid("C6F049BE-BF4D-4B27-A26F-9B103867FCE9")]
  public enum swUnitsDecimalRounding_e
  {
    /// <summary>
    /// HalfAway is 0 and therefore the default value of the type, so an unassigned rounding field
    /// selects it silently.
    /// </summary>
    swUnitsDecimalRounding_HalfAway = 0,
    swUnitsDecimalRounding_HalfTowards = 1,
    swUnitsDecimalRounding_HalfToEven = 2,
    /// <summary>
    /// The four modes use the contiguous values 0 to 3, so an int outside that range cast to this
    /// type yields an unnamed value rather than an exception.
    /// </summary>
    swUnitsDecimalRounding_Truncate = 3,
  }

  /// <summary>
  /// Defines constant values used for the units of energy.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsEnergyUnit_e")]
  [System.Runtime.InteropServices.Guid("98366BD2-18C0-41A3-81B7-4BFE78EA7E03")]
  public enum swUnitsEnergyUnit_e
  {
    /// <summary>
    /// As with the other unit enums here, numbering starts at 1, so 0 (the default) is not a
    /// defined energy unit. Valid values run 1 to 4.
    /// </summary>
    swUnitsEnergyUnit_Joule = 1,
    swUnitsEnergyUnit_Ergs = 2,
    swUnitsEnergyUnit_BTU = 3,
    swUnitsEnergyUnit_KilowattHour = 4,
  }

  /// <summary>
  /// Defines constant values for the units of force.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsForce_e")]
  [System.Runtime.InteropServices.Guid("AAB8EA4F-F7F9-40CA-A153-1EBAFED774CF")]
  public enum swUnitsForce_e
  {
    /// <summary>
    /// Valid force values run contiguously from 1 to 8. For example, (swUnitsForce_e)9 compiles and
    /// converts without error but Enum.IsDefined reports it as undefined.
    /// </summary>
    swUnitsForce_Dynes = 1,
    swUnitsForce_Millinewtons = 2,
    swUnitsForce_Newtons = 3,
    swUnitsForce_Kilonewtons = 4,
    swUnitsForce_Meganewtons = 5,
    /// <summary>
    /// The member name is kept as declared; only its number 6 is what the API sees.
    /// </summary>
    swUnitsForce_Poundfeet = 6,
    swUnitsForce_KgForce = 7,
    swUnitsForce_OunceForce = 8,
  }

  /// <summary>
  /// Defines constant values for the units of mass.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsMassPropMass_e")]
  [System.Runtime.InteropServices.Guid("6111BE89-27E8-413E-A5F3-3AFA9CF547F3")]
  public enum swUnitsMassPropMass_e
  {
    /// <summary>
    /// Mass units run 1 to 4 in increasing size from milligrams to kilograms, then pounds, so
    /// numeric comparison does not order them by magnitude across systems.
    /// </summary>
    swUnitsMassPropMass_Milligrams = 1,
    swUnitsMassPropMass_Grams = 2,
    swUnitsMassPropMass_Kilograms = 3,
    swUnitsMassPropMass_Pounds = 4,
  }

  /// <summary>
  /// Defines constant values for the units of volume.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsMassPropVolume_e")]
  [System.Runtime.InteropServices.Guid("7E0936B3-EC99-4963-A175-8C1C52CFA014")]
  public enum swUnitsMassPropVolume_e
  {
    /// <summary>
    /// Volume units take the contiguous values 1 to 21; 0 and anything above 21 name no member.
    /// </summary>
    swUnitsMassPropVolume_Angstroms3 = 1,
    swUnitsMassPropVolume_Nanometers3 = 2,
    swUnitsMassPropVolume_Microns3 = 3,
    swUnitsMassPropVolume_Millimeters3 = 4,
    swUnitsMassPropVolume_Centimeters3 = 5,
    swUnitsMassPropVolume_Meters3 = 6,
    swUnitsMassPropVolume_Microinches3 = 7,
    swUnitsMassPropVolume_Mils3 = 8,
    swUnitsMassPropVolume_Inches3 = 9,
    swUnitsMassPropVolume_Feet3 = 10,
    /// <summary>
    /// Litre-based units begin at 11, after the cubic units 1 to 10, so a check such as value &gt;=
    /// 11 &amp;&amp; value &lt;= 16 selects the metric litre family by number.
    /// </summary>
    swUnitsMassPropVolume_MicroLiters = 11,
    swUnitsMassPropVolume_MilliLiters = 12,
    swUnitsMassPropVolume_CentiLiters = 13,
    swUnitsMassPropVolume_DeciLiters = 14,
    swUnitsMassPropVolume_Liters = 15,
    swUnitsMassPropVolume_HectoLiters = 16,
    /// <summary>
    /// Values 17 to 21 cover the US and imperial units that follow the metric litre group.
    /// </summary>
    swUnitsMassPropVolume_USFluidOunce = 17,
    swUnitsMassPropVolume_USPints = 18,
    swUnitsMassPropVolume_USGallons = 19,
    swUnitsMassPropVolume_IMPGallons = 20,
    swUnitsMassPropVolume_IMPCubicYards = 21,
  }

  /// <summary>
  /// Defines constant values for the units of power.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsPowerUnit_e")]
  [System.Runtime.InteropServices.Guid("70309FDC-F5CB-45C2-969A-8795A8B59FE9")]
  public enum swUnitsPowerUnit_e
  {
    /// <summary>
    /// Power units run 1 to 3, and the order is not by size, since Horsepower (2) sits between Watt
    /// (1) and Kilowatt (3).
    /// </summary>
    swUnitsPowerUnit_Watt = 1,
    swUnitsPowerUnit_Horsepower = 2,
    swUnitsPowerUnit_Kilowatt = 3,
  }

  /// <summary>
  /// Defines constant values for the units of time.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUnitsTimeUnit_e")]
  [System.Runtime.InteropServices.Guid("ADB8AB76-0584-4C83-B765-BA429C84744D")]
  public enum swUnitsTimeUnit_e
  {
    /// <summary>
    /// Time units run 1 to 6 but are not ordered by duration. Microsecond is 5 and Nanosecond is 6,
    /// after Hour at 4, so comparing two members numerically says nothing about which unit is
    /// shorter.
    /// </summary>
    swUnitsTimeUnit_Second = 1,
    swUnitsTimeUnit_Millisecond = 2,
    swUnitsTimeUnit_Minute = 3,
    swUnitsTimeUnit_Hour = 4,
    swUnitsTimeUnit_Microsecond = 5,
    swUnitsTimeUnit_Nanosecond = 6,
  }

  /// <summary>
  /// Defines constant values for user preferences that take double values.
  /// </summary>
  [System.Runtime.InteropServices.TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e")]
  [System.Runtime.InteropServices.Guid("3C223513-935D-4DA9-940A-17F4A7262253")]
  public enum swUserPreferenceDoubleValue_e
  {
    /// <summary>
    /// Members are identifiers that select a preference. They are not the preference values
    /// themselves, which are doubles read or written separately under these ids.
    /// </summary>
    swDetailingNoteFontHeight = 0,
    swDetailingDimFontHeight = 1,
    swSTLDeviation = 2,
    swSTLAngleTolerance = 3,
    swSpinBoxMetricLengthIncrement = 4,
    swSpinBoxEnglishLengthIncrement = 5,
    swSpinBoxAngleIncrement = 6,
    swMaterialPropertyDensity = 7,
    swTiffPrintPaperWidth = 8,
    swTiffPrintPaperHeight = 9,
    /// <summary>
    /// This name and the next reuse the numbers 8 and 9 from the two entries above, so each pair is
    /// an alias of one value. A switch cannot list both names of a pair as separate case labels.
    /// Enum.GetName or ToString on 8 or 9 may return either name, and Enum.GetValues yields an
    /// entry for each member, so 8 and 9 appear twice.
    /// </summary>
    swTiffPrintDrawingPaperHeight = 8,
    swTiffPrintDrawingPaperWidth = 9,
    /// <summary>
    /// Numbering resumes at 10 after the aliased pair, so the sequence from 0 stays contiguous up
    /// to 58.
    /// </summary>
    swDetailingCenterlineExtension = 10,
    swDetailingBreakLineGap = 11,
    swDetailingCenterMarkSize = 12,
    swDetailingWitnessLineGap = 13,
    swDetailingWitnessLineExtension = 14,
    swDetailingObjectToDimOffset = 15,
    swDetailingDimToDimOffset = 16,
    swDetailingMaxLinearToleranceValue = 17,
    swDetailingMinLinearToleranceValue = 18,
    swDetailingMaxAngularToleranceValue = 19,
    swDetailingMinAngularToleranceValue = 20,
    swDetailingToleranceTextScale = 21,
    swDetailingToleranceTextHeight = 22,
    swDetailingNoteBentLeaderLength = 23,
    swDetailingArrowHeight = 24,
    swDetailingArrowWidth = 25,
    swDetailingArrowLength = 26,
    swDetailingSectionArrowHeight = 27,
    swDetailingSectionArrowWidth = 28,
    swDetailingSectionArrowLength = 29,
    swGridMajorSpacing = 30,
    swSnapToAngleValue = 31,
    swImageQualityShadedDeviation = 32,
    /// <summary>
    /// The scale is split into two ids, one per number, so setting a sheet scale takes two separate
    /// preference writes, one for each half.
    /// </summary>
    swDrawingDefaultSheetScaleNumerator = 33,
    swDrawingDefaultSheetScaleDenominator = 34,
    swDrawingDetailViewScale = 35,
    swViewRotationArrowKeys = 36,
    swMateAnimationSpeed = 37,
    swViewAnimationSpeed = 38,
    swDetailingDimBentLeaderLength = 39,
    swMaterialPropertyCrosshatchScale = 40,
    swMaterialPropertyCrosshatchAngle = 41,
    swDrawingAreaHatchScale = 42,
    swDrawingAreaHatchAngle = 43,
    swPageSetupPrinterTopMargin = 44,
    swPageSetupPrinterBottomMargin = 45,
    swPageSetupPrinterLeftMargin = 46,
    swPageSetupPrinterRightMargin = 47,
    swPageSetupPrinterThinLineWeight = 48,
    swPageSetupPrinterNormalLineWeight = 49,
    swPageSetupPrinterThickLineWeight = 50,
    swPageSetupPrinterThick2LineWeight = 51,
    swPageSetupPrinterThick3LineWeight = 52,
    swPageSetupPrinterThick4LineWeight = 53,
    swPageSetupPrinterThick5LineWeight = 54,
    swPageSetupPrinterThick6LineWeight = 55,
    swPageSetupPrinterDrawingScale = 56,
    swPageSetupPrinterPartAsmScale = 57,
    /// <summary>
    /// No member has the value 59, so the sequence jumps from 58 to 60. A loop from 0 to the
    /// highest value that casts every int would produce an unnamed member at 59; enumerate with
    /// Enum.GetValues instead.
    /// </summary>
    swCustomizedImportTolerance = 58,
    swDetailingBalloonBentLeaderLength = 60,
    swBOMControlSplitHeight = 61,
    swAnnotationTextScaleNumerator = 62,
    swAnnotationTextScaleDenominator = 63,
    swDetailingDimBreakGap = 64,
    /// <summary>
    /// The five curvature ids occupy consecutive values 65 to 69, so they can be addressed as
    /// swCurvatureValue1 plus an offset of 0 to 4.
    /// </summary>
    swCurvatureValue1 = 65,
    swCurvatureValue2 = 66,
    swCurvatureValue3 = 67,
    swCurvatureValue4 = 68,
    swCurvatureValue5 = 69,
    swDetailingBreakLineExtension = 70,
    swDetailingToleranceFitTolTextScale = 71,
    swDetailingToleranceFitTolTextHeight = 72,
    /// <summary>
    /// The six advanced colour ids run contiguously from 73 to 78, in the order ambient, diffuse,
    /// specularity, shininess, transparency, emission.
    /// </summary>
    swDocumentColorAdvancedAmbient = 73,
    swDocumentColorAdvancedDiffuse = 74,
    swDocumentColorAdvancedSpecularity = 75,
    swDocumentColorAdvancedShininess = 76,
    swDocumentColorAdvancedTransparency = 77,
    swDocumentColorAdvancedEmission = 78,
    swDxfOutputScaleFactor = 79,
    swHoleTableTagAngle = 80,
    swHoleTableTagOffset = 81,
    swDetailingMaxWitnessLineLength = 82,
    swDrawingKeyboardMovementIncrement = 83,
    swSketchSnapsAngleValue = 84,
    swDxfMergingDistance = 85,
    swDetailingDimRadialSnapAngle = 86,
    swViewTransitionHideShowComponent = 87,
    swViewTransitionIsolate = 88,
    /// <summary>
    /// The custom line-thickness ids for line fonts are consecutive from 89 to 103, followed by the
    /// detailing leader and frame thickness ids from 104 to 112.
    /// </summary>
    swLineFontVisibleEdgesThicknessCustom = 89,
    swLineFontHiddenEdgesThicknessCustom = 90,
    swLineFontSketchCurvesThicknessCustom = 91,
    swLineFontDetailCircleThicknessCustom = 92,
    swLineFontSectionLineThicknessCustom = 93,
    swLineFontDimensionsThicknessCustom = 94,
    swLineFontConstructionCurvesThicknessCustom = 95,
    swLineFontCrosshatchThicknessCustom = 96,
    swLineFontTangentEdgesThicknessCustom = 97,
    swLineFontDetailBorderThicknessCustom = 98,
    swLineFontCosmeticThreadThicknessCustom = 99,
    swLineFontHideTangentEdgeThicknessCustom = 100,
    swLineFontViewArrowThicknessCustom = 101,
    swLineFontExplodedLinesThicknessCustom = 102,
    swLineFontBreakLineThicknessCustom = 103,
    swDetailingBalloonLeaderLineThicknessCustom = 104,
    swDetailingBalloonFrameLineThicknessCustom = 105,
    swDetailingDatumLeaderLineThicknessCustom = 106,
    swDetailingDatumFrameLineThicknessCustom = 107,
    swDetailingGtolLeaderLineThicknessCustom = 108,
    swDetailingGtolFrameLineThicknessCustom = 109,
    swDetailingNoteLeaderLineThicknessCustom = 110,
    swDetailingSFSymbolLeaderLineThicknessCustom = 111,
    swDetailingWeldSymbolLeaderLineThicknessCustom = 112,
    swDetailingAnnotationBentLeaderLength = 113,
    swDetailingGtolBentLeaderLength = 114,
    swDetailingSFSymbolBentLeaderLength = 115,
    swDetailingMaxToleranceValue = 116,
    swDetailingMinToleranceValue = 117,
    swSpinBoxTimeIncrement = 118,
    swDetailingBorderUserDefined = 119,
    swDetailingBOMBalloonCustomSize = 120,
    swDetailingBOMStackedBalloonCustomSize = 121,
    swLineFontSpeedPakDrawingsModelEdgesThicknessCustom = 122,
    /// <summary>
    /// The DimXpert tolerance ids span 123 to 166. Most come in upper/lower pairs where the upper
    /// value is the even-odd predecessor, for example 127 and 128 for location distance.
    /// </summary>
    swPartDimXpertLengthUnitTol1Value = 123,
    swPartDimXpertLengthUnitTol2Value = 124,
    swPartDimXpertLengthUnitTol3Value = 125,
    swPartDimXpertAngularUnitTolValue = 126,
    swPartDimXpertLocationDistanceTolUpperValue = 127,
    swPartDimXpertLocationDistanceTolLowerValue = 128,
    swPartDimXpertLocationAngleTolUpperValue = 129,
    swPartDimXpertLocationAngleTolLowerValue = 130,
    swPartDimXpertChainPatternLocTolUpperValue = 131,
    swPartDimXpertChainPatternLocTolLowerValue = 132,
    swPartDimXpertChainInnerTolUpperValue = 133,
    swPartDimXpertChainInnerTolLowerValue = 134,
    swPartDimXpertGeometricPrimaryTolValue = 135,
    swPartDimXpertGeometricSecondFeatureSizeTolValue = 136,
    swPartDimXpertGeometricSecondPlaneFeatureTolValue = 137,
    swPartDimXpertGeometricThirdFeatureSizeTolValue = 138,
    swPartDimXpertGeometricThirdPlaneFeatureTolValue = 139,
    swPartDimXpertGeometricPositionTolValue = 140,
    swPartDimXpertGeometricPositionCompositeTolValue = 141,
    swPartDimXpertGeometricSurfaceProfileTolValue = 142,
    swPartDimXpertGeometricSurfaceProfileCompositeTolValue = 143,
    swPartDimXpertGeometricRunoutTolValue = 144,
    swPartDimXpertChamferWidthRatio = 145,
    swPartDimXpertChamferMaxWidth = 146,
    swPartDimXpertChamferDistanceTolUpperValue = 147,
    swPartDimXpertChamferDistanceTolLowerValue = 148,
    swPartDimXpertChamferAngleTolUpperValue = 149,
    swPartDimXpertChamferAngleTolLowerValue = 150,
    swPartDimXpertSizeDiameterTolUpperValue = 151,
    swPartDimXpertSizeDiameterTolLowerValue = 152,
    swPartDimXpertSizeCounterboreDiameterTolUpperValue = 153,
    swPartDimXpertSizeCounterboreDiameterTolLowerValue = 154,
    swPartDimXpertSizeCountersinkDiameterTolUpperValue = 155,
    swPartDimXpertSizeCountersinkDiameterTolLowerValue = 156,
    swPartDimXpertSizeCountersinkAngleTolUpperValue = 157,
    swPartDimXpertSizeCountersinkAngleTolLowerValue = 158,
    swPartDimXpertSizeLengthSlotTolUpperValue = 159,
    swPartDimXpertSizeLengthSlotTolLowerValue = 160,
    swPartDimXpertSizeWidthSlotTolUpperValue = 161,
    swPartDimXpertSizeWidthSlotTolLowerValue = 162,
    swPartDimXpertSizeDepthTolUpperValue = 163,
    swPartDimXpertSizeDepthTolLowerValue = 164,
    swPartDimXpertSizeFilletRadiusTolUpperValue = 165,
    swPartDimXpertSizeFilletRadiusTolLowerValue = 166,
    swPunchTableTagAngle = 167,
    swPunchTableTagOffset = 168,
    swLineFontAdjoiningComponentCustom = 169,
    swQuickViewTransparencyLevel = 170,
    swDetailingRevisionCloudLineThicknessCustom = 171,
    swDetailingRevisionCloudMaxArcRadius = 172,
    swSheetMetalBendNotesLeaderLineThicknessCustom = 173,
    swSheetMetalBendNotesBorderSizeCustom = 174,
    swSheetMetalBendNotesLeaderLength = 175,
    swDetailingBorderAddPadding = 176,
    swDetailingBOMBalloonPadding = 177,
    swDetailingBOMStackedBalloonPadding = 178,
    swDetailingTablesHorizontalPadding = 179,
    swDetailingTablesVerticalPadding = 180,
    swLineFontBendLineUpThicknessCustom = 181,
    swLineFontBendLineDownThicknessCustom = 182,
    swLineFontEnvelopeComponentThicknessCustom = 183,
    swDetailingCenterOfMassSize = 184,
    swViewSelectorSpeed = 185,
    swDetailingBalloonQtyGapDistance = 186,
    /// <summary>
    /// No member has the value 187, so the sequence jumps from 186 to 188.
    /// </summary>
    swDimensionsExtensionLineStyleThicknessCustom = 188,
    swSmartMateSensitivity = 189,
    swSystemTouchRotateWidth = 190,
    swSystemTouchRotateVersusPanThreshhold = 191,
    swDetailingParaSpacing = 192,
    /// <summary>
    /// No member has the value 193, so the sequence jumps from 192 to 194.
    /// </summary>
    swTwistCountValuePerMeter = 194,
    swDetailingLocationLabelFrameLineThicknessCustom = 195,
    swDetailingLocationLabelStyleCustomSize = 196,
    swDetailingLocationLabelPadding = 197,
    swDetailingCenterMarkGap = 198,
    swDetailingBorderLeaderCustomLineThickness = 199,
    swDetailingBorderZoneDividerLength = 200,
    swDetailingBorderOuterCenterZoneDividerLength = 201,
    swDetailingBorderInnerCenterZoneDividerLength = 202,
    swDetailingBorderZoneDividerCustomLineThickness = 203,
    swDetailingOrdinateSize = 204,
    swLineFontEmphasizedSectionThicknessCustom = 205,
    /// <summary>
    /// The three box ids take consecutive values 206, 207 and 208 for X, Y and Z, so the axis can
    /// be added as an offset of 0 to 2 from swPrint3DBoxX.
    /// </summary>
    swPrint3DBoxX = 206,
    swPrint3DBoxY = 207,
    swPrint3DBoxZ = 208,
    swMatesMaximumDeviationForMisalignedMates = 209,
    swASMSLDPRT_ExcludeComponentsByVisibilityThreshold = 210,
    swASMSLDPRT_ExcludeComponentsByBBoxVolumeThreshold = 211,
    swPLYDeviation = 212,
    swPLYAngleTolerance = 213,
    swSheetMetalMBDLeaderLineThicknessCustom = 214,
    swSheetMetalMBDBorderSizeCustom = 215,
    swSheetMetalMBDLeaderLength = 216,
    swDetailingHatchDensityLimit = 217,
    swAbsChordalErrorVal = 218,
    swAbsNormalDeviationVal = 219,
    /// <summary>
    /// 220 is the highest value in this enum. Taken with the gaps at 59, 187 and 193 and the
    /// aliases at 8 and 9, the count of members differs from 221, so code must not assume one
    /// member per integer from 0 to 220.
    /// </summary>
    swAbsEdgeLengthVal = 220,
  }
}
