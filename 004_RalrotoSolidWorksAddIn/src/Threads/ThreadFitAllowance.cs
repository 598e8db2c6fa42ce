/*
 * Computes the radial print allowance for a thread from a preset and its pitch, and maps an
 * allowance back to the preset that produces it. The FDM share is a tenth of the pitch, clamped to
 * 0.05–0.2 mm. The fine and loose presets scale that share by two thirds and four thirds, and the
 * results are rounded to hundredths. The custom preset reads the process-wide static
 * CurrentMillimetres.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Shares one radial print allowance between exactly mating interfaces.
    /// </summary>
    internal static class ThreadFitAllowance
    {
        public const double ReferencePitch = 1.5;
        private const double FdmPitchShare = 0.1;
        private const double FineShare = 2.0 / 3.0;
        private const double LooseShare = 4.0 / 3.0;
        private const double MinimumPrintMillimetres = 0.05;
        private const double MaximumFdmMillimetres = 0.2;
        private const double HundredthsPerMillimetre = 100.0;
        private const double RoundingTolerance = 1e-9;

        public static double CurrentMillimetres { get; set; }
        public static ThreadFitPreset CurrentPreset { get; set; }

        public static double GetPresetAllowance(ThreadFitPreset preset, double pitch)
        {
            // Example at pitch 1.5: share 0.15, so FinePrint 0.1, FdmPrint 0.15 and LoosePrint
            // 0.2. At pitch 3 the share clamps to 0.2, so LoosePrint gives 0.27.
            var fdm = GetFdmShare(pitch);

            switch (preset)
            {
                case ThreadFitPreset.Nominal:
                    return 0.0;
                case ThreadFitPreset.FinePrint:
                    // The floor applies after rounding: at pitch 0.4, two thirds of the 0.05 share
                    // rounds to 0.03 and is lifted back to 0.05.
                    return Math.Max(MinimumPrintMillimetres, GetRounded(fdm * FineShare));
                case ThreadFitPreset.FdmPrint:
                    return GetRounded(fdm);
                case ThreadFitPreset.LoosePrint:
                    return GetRounded(fdm * LooseShare);
                default:
                    return CurrentMillimetres;
            }
        }

        public static ThreadFitPreset GetPreset(double allowance, double pitch)
        {
            // The first preset within 1e-9 wins, so at pitch 0.4, where FinePrint and FdmPrint
            // both give 0.05, FinePrint is returned.
            foreach (var preset in new[]
                {
                    ThreadFitPreset.Nominal,
                    ThreadFitPreset.FinePrint,
                    ThreadFitPreset.FdmPrint,
                    ThreadFitPreset.LoosePrint
                })
            {
                if (Math.Abs(allowance - GetPresetAllowance(preset, pitch)) < RoundingTolerance)
                    return preset;
            }

            return ThreadFitPreset.Custom;
        }

        private static double GetFdmShare(double pitch)
        {
            var fineScaledShare = (pitch > 0 ? pitch : ReferencePitch) * FdmPitchShare;
            return Math.Min(MaximumFdmMillimetres, Math.Max(MinimumPrintMillimetres, fineScaledShare));
        }

        private static double GetRounded(double millimetres)
        {
            // The tiny offset stops a product stored just below a half hundredth, such as
            // 12.4999999, from rounding down.
            return Math.Round(millimetres * HundredthsPerMillimetre + RoundingTolerance,
                              MidpointRounding.AwayFromZero) / HundredthsPerMillimetre;
        }

        public static bool IsValid(double value)
        {
            return !double.IsNaN(value)
                && !double.IsInfinity(value)
                && value >= 0.0;
        }
    }
}
