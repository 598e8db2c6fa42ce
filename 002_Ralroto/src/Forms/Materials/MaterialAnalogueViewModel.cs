/*
 * Wraps one SolidWorksMaterialAnalogue for display without copying its data. The tooltip is built
 * once in the constructor, while the other properties read through to Analogue on every call. A
 * null Target makes the analogue not openable and appends the unavailable hint to the tooltip.
 * Every fallback chain goes through GetFirstText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Materials;

namespace ralroto.Forms.Materials
{
    // Адаптер аналога для отображения: данные не копируются, а показываются из исходной модели.
    internal sealed class MaterialAnalogueViewModel
    {
        public MaterialAnalogueViewModel(SolidWorksMaterialAnalogue analogue,
            MaterialSearchItem target, string unavailableHint)
        {
            Analogue = analogue ?? throw new ArgumentNullException(nameof(analogue));
            Target = target;

            // Lines are the first non-blank of name, default name and designation, then notes,
            // then the hint only when target is null; blank lines are dropped and the rest
            // trimmed. Example: blank name, default name "X", blank notes, null target, hint "H"
            // gives "X" and "H" on two lines.
            ToolTipText = string.Join(Environment.NewLine,
                new[] { GetFirstText(analogue.Name, analogue.DefaultName, Designation),
                    analogue.Notes, target == null ? unavailableHint : "" }
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .Select(text => text.Trim()));
        }

        public SolidWorksMaterialAnalogue Analogue { get; }
        public MaterialSearchItem Target { get; }
        public bool CanOpen { get { return Target != null; } }
        public string Designation
        {
            get
            {
                return GetFirstText(Analogue.Designation, Analogue.Name, Analogue.DefaultName,
                    Analogue.Code);
            }
        }
        public string Standard
        {
            get
            {
                IEnumerable<string> standards = Analogue.Standards;
                // A null Standards list counts as empty; otherwise the first non-blank standard is
                // returned, trimmed.
                return GetFirstText((standards ?? Enumerable.Empty<string>()).ToArray());
            }
        }
        public string EquivalenceCode
        {
            // Null becomes empty; otherwise trimmed and lower-cased with the invariant culture.
            get { return (Analogue.EquivalenceCode ?? "").Trim().ToLowerInvariant(); }
        }
        public string EquivalenceName
        {
            get { return GetFirstText(Analogue.EquivalenceName, Analogue.EquivalenceCode); }
        }
        public string ToolTipText { get; }

        private static string GetFirstText(params string[] texts)
        {
            // Returns the first value that is not null, empty or whitespace, trimmed; with no such
            // value, or no arguments, returns an empty string.
            return (texts.FirstOrDefault(text => !string.IsNullOrWhiteSpace(text)) ?? "")
                .Trim();
        }
    }
}
