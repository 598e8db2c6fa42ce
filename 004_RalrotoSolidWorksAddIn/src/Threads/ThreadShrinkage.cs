/*
 * Holds a shared shrinkage percent, valid from 0 to 50, and turns a percent p into the scale
 * factor 100/(100 − p): 20% gives 1.25 and 50% gives 2.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadShrinkage
    {
        public const double MaximumPercent = 50d;

        public static double CurrentPercent { get; set; }

        public static bool IsValidPercent(double percent)
        {
            return percent >= 0d && percent <= MaximumPercent;
        }

        public static double GetScaleFactor(double percent)
        {
            return 100d / (100d - percent);
        }
    }
}
