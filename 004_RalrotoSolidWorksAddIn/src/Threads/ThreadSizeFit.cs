/*
 * Rates how well a blank diameter suits a thread whose nominal diameter is widened by an
 * allowance. Each result keeps a verdict and the blank's deviation from the band between nominal
 * and thread diameter. Instances come only from Create, and CompareTo ranks candidates by verdict,
 * then by deviation.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadSizeFit
    {
        private const double GoodDepthShare = 0.2;
        private const double DiameterTolerance = 1e-6;

        private ThreadSizeFit(ThreadSizeFitVerdict verdict, double deviation)
        {
            Verdict = verdict;
            Deviation = deviation;
        }

        public ThreadSizeFitVerdict Verdict { get; }

        public double Deviation { get; }

        /// <summary>
        /// Verdicts are tried in order: a cut with material left over forces ChooseAnother, a
        /// deviation within 20% of profile depth is Good, within the full depth is
        /// Poor (the allowance should grow), else ChooseAnother.
        /// </summary>
        public static ThreadSizeFit Create(
            double nominalDiameter,
            double allowanceDiameter,
            double blankDiameter,
            double profileDepth,
            bool isInternal,
            bool isCut)
        {
            var threadDiameter = nominalDiameter + allowanceDiameter;
            // Example, external thread with nominal 10, allowance 0.2 and blank 10.5: materialLead
            // is −0.3 and deviation is 0.3. With profile depth 0.6 the Good limit is 0.12, so the
            // verdict is Poor.
            var materialLead = isInternal
                ? blankDiameter - threadDiameter
                : threadDiameter - blankDiameter;
            var deviation = GetDistance(blankDiameter, nominalDiameter, threadDiameter);
            if (isCut && materialLead > DiameterTolerance)
            {
                return new ThreadSizeFit(ThreadSizeFitVerdict.ChooseAnother, deviation);
            }
            if (deviation <= GoodDepthShare * profileDepth + DiameterTolerance)
            {
                return new ThreadSizeFit(ThreadSizeFitVerdict.Good, deviation);
            }
            var verdict = deviation <= profileDepth
                ? ThreadSizeFitVerdict.Poor
                : ThreadSizeFitVerdict.ChooseAnother;
            return new ThreadSizeFit(verdict, deviation);
        }

        private static double GetDistance(double value, double first, double second)
        {
            // Returns how far value lies outside the band between first and second, in either
            // argument order, and zero inside it: 9.8 against 10 and 10.2 gives 0.2.
            var low = Math.Min(first, second);
            var high = Math.Max(first, second);
            if (value < low)
            {
                return low - value;
            }
            return value > high ? value - high : 0d;
        }

        public int CompareTo(ThreadSizeFit other)
        {
            if (Verdict != other.Verdict)
            {
                // The lower verdict enum value sorts first; deviations within the tolerance count
                // as equal.
                return Verdict < other.Verdict ? -1 : 1;
            }
            if (Deviation < other.Deviation - DiameterTolerance)
            {
                return -1;
            }
            return Deviation > other.Deviation + DiameterTolerance ? 1 : 0;
        }
    }
}
