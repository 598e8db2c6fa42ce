using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// The lists offered in every row's option boxes, built once per window and shared.
    /// </summary>
    internal sealed class SurfaceFinishOptionChoices
    {
        public SurfaceFinishOptionChoices(SurfaceFinishTexts texts)
        {
            var lays = new List<SurfaceFinishLay>();
            for (int code = 0; code < SurfaceFinishCatalog.LayKeys.Length; code++)
            {
                var lay = new SurfaceFinishLay(SurfaceFinishCatalog.LayKeys[code], code);
                lay.Name = texts.GetLayName(lay);
                lays.Add(lay);
            }

            Lays = lays;
            ProductionMethods = texts.GetProductionMethodChoices();
        }

        public IReadOnlyList<SurfaceFinishLay> Lays { get; }

        public string[] ProductionMethods { get; }

        /// <summary>
        /// An unknown code falls back to the first lay, which keeps the symbol's own.
        /// </summary>
        public SurfaceFinishLay GetLay(int code)
        {
            return code > 0 && code < Lays.Count ? Lays[code] : Lays[0];
        }
    }
}
