/*
 * Reads a part's color and transparency as formatted strings by running a full appearance read on
 * the part document and keeping only the assigned appearance and the part-level transparency. Both
 * readers reject non-part documents and rewrap the reader's argument, operation and not-supported
 * errors with their own codes. The result is checked outside that wrapper, so texture and
 * missing-value errors keep their own codes. Only the color has a fallback.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Drawing;
using ralroto.Models.SolidWorks;
using ralroto.Services.Colors;

namespace ralroto.Services.SolidWorks.Appearance
{
    using Color = System.Drawing.Color;

    /// <summary>
    /// Carries the two values the readers take from one report; either is null when the report has
    /// none.
    /// </summary>
    internal sealed class PartAppearanceState
    {
        public AppearanceAssignment Assigned { get; set; }
        public double? Transparency { get; set; }
    }

    internal static class PartAppearanceService
    {
        internal static string ReadColor(SldWorks application, ModelDoc2 document)
        {
            if (!(document is PartDoc))
            {
                throw new InvalidOperationException("[PARTCOLOR-001] Only parts have a part color.");
            }

            AppearanceAssignment assigned;
            try
            {
                assigned = ReadPartAppearance(application, document).Assigned;
            }
            catch (Exception exception) when (
                exception is ArgumentException ||
                exception is InvalidOperationException ||
                exception is NotSupportedException)
            {
                throw new InvalidOperationException("[PARTCOLOR-002] The part color is unavailable. " + exception.Message, exception);
            }

            // With no assignment, or an assignment without a color, the color comes from the
            // document's material property values; a textured assignment throws before that
            // fallback is reached.
            return RgbColorParser.GetHex(GetBaseColor(assigned) ?? GetDefaultColor(document));
        }

        /// <summary>
        /// Null means there is nothing to report, and the caller falls back to the default color;
        /// an image texture throws instead.
        /// </summary>
        internal static Color? GetBaseColor(AppearanceAssignment assigned)
        {
            if (assigned != null && assigned.HasImageTexture)
            {
                throw new InvalidOperationException(
                    "[PARTCOLOR-003] The part appearance uses a texture image, so the part has no single color.");
            }

            return assigned?.Color;
        }

        private static Color GetDefaultColor(ModelDoc2 document)
        {
            Color? color = AppearanceReader.GetColor(document.MaterialPropertyValues);
            if (!color.HasValue) { throw new InvalidOperationException("[PARTCOLOR-004] SolidWorks did not report the part color."); }
            return color.Value;
        }

        internal static string ReadTransparency(SldWorks application, ModelDoc2 document)
        {
            if (!(document is PartDoc))
            {
                throw new InvalidOperationException("[PARTCOLOR-007] Only parts have a part transparency.");
            }

            PartAppearanceState state;
            try
            {
                state = ReadPartAppearance(application, document);
            }
            catch (Exception exception) when (
                exception is ArgumentException ||
                exception is InvalidOperationException ||
                exception is NotSupportedException)
            {
                throw new InvalidOperationException("[PARTCOLOR-008] The part transparency is unavailable. " + exception.Message, exception);
            }

            return PartTransparencyValue.Format(GetBaseTransparency(state));
        }

        /// <summary>
        /// Unlike the color path there is no fallback: the texture check runs first, then a null
        /// state or missing transparency throws.
        /// </summary>
        internal static double GetBaseTransparency(PartAppearanceState state)
        {
            if (state?.Assigned != null && state.Assigned.HasImageTexture)
            {
                throw new InvalidOperationException(
                    "[PARTCOLOR-009] The part appearance uses a texture image, so the part transparency is not read.");
            }

            if (state == null || !state.Transparency.HasValue)
            {
                throw new InvalidOperationException("[PARTCOLOR-010] SolidWorks did not report the part transparency.");
            }

            return state.Transparency.Value;
        }

        /// <summary>
        /// Each call runs a complete read through the service, including its forced garbage
        /// collection, even though only two values are kept.
        /// </summary>
        private static PartAppearanceState ReadPartAppearance(SldWorks application, ModelDoc2 document)
        {
            var report = new SolidWorksAppearanceService().Execute(
                application,
                document,
                AppearanceRequest.Parse(new System.Collections.Generic.Dictionary<string, object>(), false));
            return new PartAppearanceState
            {
                Assigned = report.Assigned,
                Transparency = report.PartTransparency
            };
        }
    }
}
