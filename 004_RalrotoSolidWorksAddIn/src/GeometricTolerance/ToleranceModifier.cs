/*
 * Immutable modifier entry: Key selects its localized texts, the glyph fields draw its symbol, and
 * Standard is shown unchanged.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	internal sealed class ToleranceModifier
	{
		public ToleranceModifier(string key, string glyphData, string glyphText, string standard)
		{
			Key = key;
			GlyphData = glyphData;
			GlyphText = glyphText;
			Standard = standard;
		}

		public string Key { get; }

		public string GlyphData { get; }

		public string GlyphText { get; }

		public string Standard { get; }
	}
}
