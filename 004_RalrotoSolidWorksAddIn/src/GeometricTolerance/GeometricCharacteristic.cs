/*
 * Immutable description of one geometric tolerance characteristic, set once through the
 * constructor. Key links it to its localized texts, its embedded picture and the selection hints.
 * GlyphData carries the string for its symbol glyph.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
    internal sealed class GeometricCharacteristic
    {
        public GeometricCharacteristic(
            string key,
            string symbolName,
            ToleranceGroup group,
            DatumRequirement datum,
            ToleranceExample example,
            string glyphData)
        {
            Key = key;
            SymbolName = symbolName;
            Group = group;
            Datum = datum;
            Example = example;
            GlyphData = glyphData;
        }

        public string Key { get; }

        public string SymbolName { get; }

        public ToleranceGroup Group { get; }

        public DatumRequirement Datum { get; }

        public ToleranceExample Example { get; }

        public string GlyphData { get; }
    }
}
