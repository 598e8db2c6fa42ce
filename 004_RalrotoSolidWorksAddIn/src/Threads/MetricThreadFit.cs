/*
 * Turns a thread size and its tolerance values into limit diameters and a radial allowance. An
 * internal thread's limits sit on or above the reference values, and the deviation is not used. An
 * external thread's limits sit below the reference values, shifted down by the deviation. The
 * first diameter is the minor diameter for internal threads and the major diameter for external
 * threads.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class MetricThreadFit
    {
        public MetricThreadFit(
            ThreadSize size,
            bool isInternal,
            string toleranceClass,
            double deviation,
            double majorTolerance,
            double minorTolerance,
            double pitchTolerance)
        {
            ToleranceClass = toleranceClass;
            IsInternal = isInternal;

            // The reference pitch diameter is the major diameter minus 3√3/8 of the pitch.
            // Example: major 10 and pitch 1.5 give 10 − 0.974 = 9.026.
            var referencePitchDiameter = size.MajorDiameter -
                Math.Sqrt(3.0) * 3.0 * size.Pitch / 8.0;
            // External example with deviation 0.032 and pitch tolerance 0.132: the range is 9.026
            // − 0.164 = 8.862 up to 9.026 − 0.032 = 8.994. Internal threads range from 9.026 up to
            // 9.026 plus the pitch tolerance.
            PitchDiameterMinimum = referencePitchDiameter +
                (isInternal ? 0.0 : -deviation - pitchTolerance);
            PitchDiameterMaximum = referencePitchDiameter +
                (isInternal ? pitchTolerance : -deviation);

            // The internal reference comes from ThreadDiameterCalculator, and only its upper side
            // gets the minor tolerance. The external reference is the major diameter less the
            // deviation, and only its lower side gets the major tolerance.
            var referenceFirstDiameter = isInternal
                ? ThreadDiameterCalculator.GetMinorDiameter(size, true)
                : size.MajorDiameter - deviation;
            FirstDiameterMinimum = referenceFirstDiameter -
                (isInternal ? 0.0 : majorTolerance);
            FirstDiameterMaximum = referenceFirstDiameter +
                (isInternal ? minorTolerance : 0.0);

            // Half the pitch tolerance, plus the deviation for external threads, then halved
            // again. Example: (0.132/2 + 0.032)/2 = 0.049 external, and with 0.180 internal the
            // result is 0.045.
            RadialAllowance = (pitchTolerance / 2.0 + (isInternal ? 0.0 : deviation)) / 2.0;
        }

        public string ToleranceClass { get; }
        public bool IsInternal { get; }
        public double FirstDiameterMinimum { get; }
        public double FirstDiameterMaximum { get; }
        public double PitchDiameterMinimum { get; }
        public double PitchDiameterMaximum { get; }
        public double RadialAllowance { get; }
    }
}
