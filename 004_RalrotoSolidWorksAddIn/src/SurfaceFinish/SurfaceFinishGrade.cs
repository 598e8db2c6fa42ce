using System.Globalization;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// One roughness grade: its Ra value in micrometres and the key of its texts and picture.
    /// </summary>
    internal sealed class SurfaceFinishGrade
    {
        public SurfaceFinishGrade(string key, double ra)
        {
            Key = key;
            Ra = ra;
        }

        public string Key { get; }

        public double Ra { get; }

        /// <summary>
        /// Invariant culture, so the symbol reads "Ra 1.6" whatever the user's locale.
        /// </summary>
        public string GetRaText()
        {
            return Ra.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
