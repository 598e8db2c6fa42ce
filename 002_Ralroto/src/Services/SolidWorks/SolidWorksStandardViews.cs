using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// The names SolidWorks gives its standard views and first drawing view, in the languages the
    /// program supports. SolidWorks names them in its own interface language, so callers try each.
    /// </summary>
    internal static class SolidWorksStandardViews
    {
        private static readonly Dictionary<swStandardViews_e, string[]> ViewNames = new Dictionary<swStandardViews_e, string[]>
        {
            { swStandardViews_e.swFrontView, new[] { "Front", "Спереди" } },
            { swStandardViews_e.swBackView, new[] { "Back", "Сзади" } },
            { swStandardViews_e.swLeftView, new[] { "Left", "Слева" } },
            { swStandardViews_e.swRightView, new[] { "Right", "Справа" } },
            { swStandardViews_e.swTopView, new[] { "Top", "Сверху" } },
            { swStandardViews_e.swBottomView, new[] { "Bottom", "Снизу" } },
            { swStandardViews_e.swIsometricView, new[] { "Isometric", "Изометрия" } },
            { swStandardViews_e.swTrimetricView, new[] { "Trimetric", "Триметрия" } }
        };

        private static readonly string[] FirstDrawingViewNames = { "Drawing View1", "Чертежный вид1" };

        public static IReadOnlyList<string> GetNames(swStandardViews_e view)
        {
            return ViewNames[view];
        }

        /// <summary>Creates the front view under the first localized name that works; null when none does.</summary>
        public static View CreateFrontDrawView(Func<string, View> create)
        {
            return GetNames(swStandardViews_e.swFrontView).Select(create).FirstOrDefault(view => view != null);
        }

        /// <summary>Selects the first drawing view under any of its localized names.</summary>
        public static bool SelectDrawingView(Func<string, bool> select)
        {
            return FirstDrawingViewNames.Any(select);
        }
    }

    /// <summary>Turns a requested orientation into the model view name to place, e.g. "*Front".</summary>
    internal static class SolidWorksDrawingViewNameResolver
    {
        public static string GetMainViewName(ModelDoc2 model, DrawingViewOrientation orientation)
        {
            return Resolve(model, GetStandardView(orientation));
        }

        public static string GetPictorialViewName(ModelDoc2 model, DrawingPictorialView view)
        {
            return Resolve(model, view == DrawingPictorialView.Trimetric
                ? swStandardViews_e.swTrimetricView
                : swStandardViews_e.swIsometricView);
        }

        internal static swStandardViews_e GetStandardView(DrawingViewOrientation orientation)
        {
            switch (orientation)
            {
                case DrawingViewOrientation.Back: return swStandardViews_e.swBackView;
                case DrawingViewOrientation.Left: return swStandardViews_e.swLeftView;
                case DrawingViewOrientation.Right: return swStandardViews_e.swRightView;
                case DrawingViewOrientation.Top: return swStandardViews_e.swTopView;
                case DrawingViewOrientation.Bottom: return swStandardViews_e.swBottomView;
                default: return swStandardViews_e.swFrontView;
            }
        }

        /// <summary>
        /// The localized name the model itself lists wins; without a match the English name is used.
        /// </summary>
        private static string Resolve(ModelDoc2 model, swStandardViews_e view)
        {
            IReadOnlyList<string> names = SolidWorksStandardViews.GetNames(view);
            object listed = model == null ? null : model.GetModelViewNames();
            HashSet<string> modelNames = new HashSet<string>(
                (listed as object[] ?? new object[0]).Select(item => (Convert.ToString(item) ?? "").TrimStart('*')),
                StringComparer.OrdinalIgnoreCase);
            return "*" + (names.FirstOrDefault(modelNames.Contains) ?? names[0]);
        }
    }
}
