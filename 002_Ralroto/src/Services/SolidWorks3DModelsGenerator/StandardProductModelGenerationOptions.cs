/*
 * Holds what a standard-product model build should produce and where, along with the string codes
 * for build targets. CreateNewPart supplies the defaults; an instance made with a plain new leaves
 * the lists and strings null.
 */
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class StandardProductBuildTargets
    {
        public const string NewPart = "new_part";
        public const string SelectedPlane = "selected_plane";

        /// <summary>
        /// Matching ignores case; null or any other string yields Unknown rather than a default
        /// target.
        /// </summary>
        public static StandardProductBuildTarget Parse(string value)
        {
            if (string.Equals(value, NewPart, System.StringComparison.OrdinalIgnoreCase))
            {
                return StandardProductBuildTarget.NewPart;
            }
            if (string.Equals(
                value,
                SelectedPlane,
                System.StringComparison.OrdinalIgnoreCase))
            {
                return StandardProductBuildTarget.SelectedPlane;
            }
            return StandardProductBuildTarget.Unknown;
        }

        /// <summary>
        /// Every target other than SelectedPlane, including Unknown, maps to "new_part", so Unknown
        /// does not survive a GetCode-then-Parse round trip.
        /// </summary>
        public static string GetCode(StandardProductBuildTarget target)
        {
            return target == StandardProductBuildTarget.SelectedPlane
                ? SelectedPlane
                : NewPart;
        }
    }

    internal sealed class StandardProductModelGenerationOptions
    {
        public StandardProductBuildTarget BuildTarget { get; set; }
        /// <summary>
        /// Nullable, so "no length given" is distinct from zero.
        /// </summary>
        public decimal? Length { get; set; }
        public string Unit { get; set; }
        public decimal? ProfileFlangeSlopePercent { get; set; }
        public decimal? ProfileRootRadius { get; set; }
        public bool AllowSharpProfileCorners { get; set; }
        public List<RadialBearingDetailLevel> BearingDetailLevels { get; set; }
        public ShaftRetainingRingDesign RingDesign { get; set; }
        public List<ScrewThreadDisplay> ThreadDisplays { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Only a positive length counts; null, zero or a negative value means no length.
        /// </summary>
        public bool HasLength
        {
            get { return Length.HasValue && Length.Value > 0; }
        }

        /// <summary>
        /// Defaults are a new part, envelope bearing detail, a tapered retaining ring, cosmetic
        /// threads and millimetres. Length, profile settings and file name stay unset, and sharp
        /// corners stay disallowed.
        /// </summary>
        public static StandardProductModelGenerationOptions CreateNewPart()
        {
            return new StandardProductModelGenerationOptions
            {
                BuildTarget = StandardProductBuildTarget.NewPart,
                BearingDetailLevels = new List<RadialBearingDetailLevel>
                {
                    RadialBearingDetailLevel.Envelope
                },
                RingDesign = ShaftRetainingRingDesign.Tapered,
                ThreadDisplays = new List<ScrewThreadDisplay>
                {
                    ScrewThreadDisplay.Cosmetic
                },
                Unit = "mm"
            };
        }
    }
}
