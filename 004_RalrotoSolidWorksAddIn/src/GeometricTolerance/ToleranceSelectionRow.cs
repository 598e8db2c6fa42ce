/*
 * Holds one display row: the texts for a selection hint, looked up once in the constructor from
 * GeometricToleranceTexts, paired with the recommended characteristic rows.
 */
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
    /// <summary>
    /// 選択条件と、その条件で使った推奨特性をまとめた表示行。
    /// </summary>
    internal sealed class ToleranceSelectionRow
    {
        public ToleranceSelectionRow(
            ToleranceSelectionHint hint,
            GeometricToleranceTexts texts,
            List<GeometricCharacteristicRow> recommended)
        {
            Requirement = texts.GetRequirement(hint);
            // The list is stored as given, so later changes the caller makes to it show through
            // Recommended.
            Recommended = recommended;

            // These texts are read once here and do not follow later changes in the texts object.
            Datum = texts.GetDatum(hint);
            TypicalCase = texts.GetTypicalCase(hint);
            GuideValue = texts.GetGuideValue(hint);
            Note = texts.GetNote(hint);
        }

        public string Requirement { get; }
        public List<GeometricCharacteristicRow> Recommended { get; }
        public string Datum { get; }
        public string TypicalCase { get; }
        public string GuideValue { get; }
        public string Note { get; }
    }
}
