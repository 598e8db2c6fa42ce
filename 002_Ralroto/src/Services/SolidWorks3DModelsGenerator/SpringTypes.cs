/*
 * Holds the spring end-form checks and the option set passed to the spring model generator, with
 * defaults for everything except the dimensions.
 */
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class SpringEndForms
    {
        /// <summary>
        /// Ground and ClosedAndGround both count as ground; only ClosedAndGround counts as closed.
        /// </summary>
        public static bool IsGround(SpringEndForm form)
        {
            return form == SpringEndForm.Ground ||
                form == SpringEndForm.ClosedAndGround;
        }

        public static bool IsClosed(SpringEndForm form)
        {
            return form == SpringEndForm.ClosedAndGround;
        }
    }

    internal sealed class SpringModelOptions
    {
        public SpringType Type { get; set; }
        public SpringSectionShape Section { get; set; }
        public decimal WireDiameter { get; set; }
        public decimal SectionWidth { get; set; }
        public decimal SectionThickness { get; set; }
        public decimal OuterDiameter { get; set; }
        public decimal FreeLength { get; set; }
        public decimal TotalCoils { get; set; }
        public bool IsRightHand { get; set; }
        public SpringEndForm StartEnd { get; set; }
        public SpringEndForm EndEnd { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// Defaults to a compression spring with a round section, right hand, both ends closed and
        /// ground, and millimetres; the decimal dimensions stay 0 until set.
        /// </summary>
        public SpringModelOptions()
        {
            Type = SpringType.Compression;
            Section = SpringSectionShape.Round;
            IsRightHand = true;
            StartEnd = SpringEndForm.ClosedAndGround;
            EndEnd = SpringEndForm.ClosedAndGround;
            Unit = "mm";
        }
    }
}
