/*
 * Static tables that drive the reference window: fourteen characteristics, ten modifiers and
 * twelve selection hints, each shown as rows in array order. Each Key is where these tables join
 * the rest of the code. It forms the text lookup keys and, for characteristics, the embedded
 * picture name. Selection hints refer to characteristics by that same Key.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	internal static class GeometricToleranceCatalog
	{
		/// <summary>
		/// Shared by four modifiers; their GlyphText supplies the letter that tells them apart.
		/// </summary>
		private const string LetterCirclePath = "M1,14 A13,13 0 1 1 27,14 A13,13 0 1 1 1,14";

		private const string DatumFramePath = "M4,4 L24,4 L24,24 L4,24 Z";

		private const string ExactDimensionFramePath = "M0,5 L28,5 L28,23 L0,23 Z";

		private const string DiameterPath = "M4.2,14 A9.8,9.8 0 1 1 23.8,14 A9.8,9.8 0 1 1 4.2,14 M8.4,28 L19.6,0";

		private const string AllAroundPath = "M2,26 L10,14 L27,14 M6,14 A4,4 0 1 1 14,14 A4,4 0 1 1 6,14";

		/// <summary>
		/// Each ToleranceExample gives the example cells: the value, whether a diameter sign is
		/// prefixed, then the datum letters. For example, Position gives the cells ⌀0.10, A, B, C,
		/// with the decimal separator from the current culture. Renaming a Key also changes which
		/// texts and picture are found.
		/// </summary>
		public static readonly GeometricCharacteristic[] Characteristics =
		{
			new GeometricCharacteristic("Straightness", "IGTOL-STRAIGHT", ToleranceGroup.Form, DatumRequirement.None, new ToleranceExample(0.05, false), "M0,14 L28,14"),
			new GeometricCharacteristic("Flatness", "IGTOL-FLAT", ToleranceGroup.Form, DatumRequirement.None, new ToleranceExample(0.05, false), "M0,24 L8,4 L28,4 L20,24 Z"),
			new GeometricCharacteristic("Circularity", "IGTOL-CIRC", ToleranceGroup.Form, DatumRequirement.None, new ToleranceExample(0.02, false), "M0,14 A14,14 0 1 1 28,14 A14,14 0 1 1 0,14"),
			new GeometricCharacteristic("Cylindricity", "IGTOL-CYL", ToleranceGroup.Form, DatumRequirement.None, new ToleranceExample(0.02, false), "M0,28 L12,0 M18,28 L28,0 M6.8,14 A8,8 0 1 1 22.8,14 A8,8 0 1 1 6.8,14"),
			new GeometricCharacteristic("LineProfile", "IGTOL-LPROF", ToleranceGroup.Profile, DatumRequirement.Optional, new ToleranceExample(0.1, false, "A"), "M28,24 A14,14 0 0 0 0,24"),
			new GeometricCharacteristic("SurfaceProfile", "IGTOL-SPROF", ToleranceGroup.Profile, DatumRequirement.Optional, new ToleranceExample(0.1, false, "A", "B"), "M28,24 A14,14 0 0 0 0,24 Z"),
			new GeometricCharacteristic("Parallelism", "IGTOL-PARA", ToleranceGroup.Orientation, DatumRequirement.Required, new ToleranceExample(0.05, false, "A"), "M2,28 L12,0 M14,28 L24,0"),
			new GeometricCharacteristic("Perpendicularity", "IGTOL-PERP", ToleranceGroup.Orientation, DatumRequirement.Required, new ToleranceExample(0.05, false, "A"), "M0,28 L28,28 M14,28 L14,0"),
			new GeometricCharacteristic("Angularity", "IGTOL-ANGULAR", ToleranceGroup.Orientation, DatumRequirement.Required, new ToleranceExample(0.05, false, "A"), "M28,0 L0,28 L28,28"),
			new GeometricCharacteristic("CircularRunout", "IGTOL-SRUN", ToleranceGroup.Runout, DatumRequirement.Required, new ToleranceExample(0.03, false, "A"), "M4,8 L10,0 L9,10 M0,28 L10,0"),
			new GeometricCharacteristic("TotalRunout", "IGTOL-TRUN", ToleranceGroup.Runout, DatumRequirement.Required, new ToleranceExample(0.05, false, "A"), "M4,8 L10,0 L9,10 M0,28 L10,0 M0,28 L16,28 L26,0 M20,8 L26,0 L25,10"),
			new GeometricCharacteristic("Position", "IGTOL-POSI", ToleranceGroup.Location, DatumRequirement.Usual, new ToleranceExample(0.1, true, "A", "B", "C"), "M6,14 A8,8 0 1 1 22,14 A8,8 0 1 1 6,14 M0,14 L28,14 M14,28 L14,0"),
			new GeometricCharacteristic("Concentricity", "IGTOL-CONC", ToleranceGroup.Location, DatumRequirement.Required, new ToleranceExample(0.02, true, "A"), "M0,14 A14,14 0 1 1 28,14 A14,14 0 1 1 0,14 M6,14 A8,8 0 1 1 22,14 A8,8 0 1 1 6,14"),
			new GeometricCharacteristic("Symmetry", "IGTOL-SYMMETRY", ToleranceGroup.Location, DatumRequirement.Required, new ToleranceExample(0.05, false, "A"), "M6,8 L22,8 M0,14 L28,14 M6,20 L22,20")
		};

		/// <summary>
		/// ToleranceModifierRow turns an empty glyph string into null, as for CombinedZone and
		/// AnyCrossSection, which show only their GlyphText. An empty GlyphText, as for
		/// DiameterZone and AllAround, leaves only the glyph drawing. The last argument is copied
		/// unchanged into the row's Standard column.
		/// </summary>
		public static readonly ToleranceModifier[] Modifiers =
		{
			new ToleranceModifier("Datum", DatumFramePath, "A", "ISO 5459:2024"),
			new ToleranceModifier("DiameterZone", DiameterPath, string.Empty, "ISO 1101:2017"),
			new ToleranceModifier("MaximumMaterial", LetterCirclePath, "M", "ISO 2692:2021"),
			new ToleranceModifier("LeastMaterial", LetterCirclePath, "L", "ISO 2692:2021"),
			new ToleranceModifier("CombinedZone", string.Empty, "CZ", "ISO 5458:2018"),
			new ToleranceModifier("AnyCrossSection", string.Empty, "ACS", "ISO 1101:2017"),
			new ToleranceModifier("ProjectedZone", LetterCirclePath, "P", "ISO 1101:2017"),
			new ToleranceModifier("TangentPlane", LetterCirclePath, "T", "ISO 1101:2017"),
			new ToleranceModifier("ExactDimension", ExactDimensionFramePath, "25", "ISO 1101:2017"),
			new ToleranceModifier("AllAround", AllAroundPath, string.Empty, "ISO 1101:2017")
		};

		/// <summary>
		/// The first argument is the hint's own text key; the rest must equal a characteristic Key
		/// exactly, since GetCharacteristicRows matches with == and drops any key it cannot find.
		/// SharedAxis and ComplexShape each name two characteristics, so their rows carry two
		/// entries. Symmetry is named by no hint.
		/// </summary>
		public static readonly ToleranceSelectionHint[] SelectionHints =
		{
			new ToleranceSelectionHint("StraightLine", "Straightness"),
			new ToleranceSelectionHint("FlatFace", "Flatness"),
			new ToleranceSelectionHint("RoundSection", "Circularity"),
			new ToleranceSelectionHint("TrueCylinder", "Cylindricity"),
			new ToleranceSelectionHint("ParallelFaces", "Parallelism"),
			new ToleranceSelectionHint("RightAngle", "Perpendicularity"),
			new ToleranceSelectionHint("ExactAngle", "Angularity"),
			new ToleranceSelectionHint("HoleLocation", "Position"),
			new ToleranceSelectionHint("SharedAxis", "Concentricity", "Position"),
			new ToleranceSelectionHint("RotatingFace", "CircularRunout"),
			new ToleranceSelectionHint("LongRotatingSurface", "TotalRunout"),
			new ToleranceSelectionHint("ComplexShape", "LineProfile", "SurfaceProfile")
		};
	}
}
