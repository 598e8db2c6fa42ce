/*
 * Display row for one modifier, with its texts resolved once in the constructor.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	internal sealed class ToleranceModifierRow
	{
		public ToleranceModifierRow(ToleranceModifier modifier, GeometricToleranceTexts texts)
		{
			GlyphData = modifier.GlyphData.Length == 0 ? null : modifier.GlyphData;
			GlyphText = modifier.GlyphText;
			Name = texts.GetName(modifier);
			Placement = texts.GetPlacement(modifier);
			Purpose = texts.GetPurpose(modifier);
			Standard = modifier.Standard;
		}

		public string GlyphData { get; }

		public string GlyphText { get; }

		/// <summary>
		/// Text longer than one character gets the smaller size: CZ or ACS give 12, while M gives
		/// 15 and empty text also gives 15.
		/// </summary>
		public double GlyphFontSize => GlyphText.Length > 1 ? 12 : 15;

		public string Name { get; }

		public string Placement { get; }

		public string Purpose { get; }

		public string Standard { get; }
	}
}
