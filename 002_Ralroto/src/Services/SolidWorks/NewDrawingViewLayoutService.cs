/*
 * Places three views of a model on a new drawing sheet, sizes and spaces them, and optionally
 * dimensions them. CreateViews builds a main view plus two unfolded views from it, reselecting the
 * main view around each creation. ApplyLayout then measures view outlines, optionally picks the
 * largest listed scale that fits, and moves the views into evenly spaced positions.
 * InsertDimensions runs last on the same view set. NewDrawingViewMetrics turns outline arrays into
 * widths and heights, and DrawingScale pairs a ratio with its numeric value.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal sealed class NewDrawingViewLayoutService
    {
        /// <summary>
        /// Ordered from largest to smallest ratio, which GetBestScale depends on to return the
        /// largest fitting scale.
        /// </summary>
        private static readonly DrawingScale[] Scales = CreateScales();

        public NewDrawingViewSet CreateViews(
            ModelDoc2 sourceModel,
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            ModelDocExtension extension,
            string modelPath)
        {
            // The main view must be selected and active before each unfolded view is created,
            // because the unfolded views are projected from it.
            var main = CreateMainView(sourceModel, drawing, modelPath);
            SelectMainView(extension, main);
            drawing.ActivateView(main.Name);

            // The lower view is placed below the main view's offset and the side view to its
            // right. Both positions are provisional, since ApplyLayout moves them later.
            var lower = drawing.CreateUnfoldedViewAt3(0.1, 0, 0, false);
            SelectAndActivateMainView(extension, drawing, main);
            var side = drawing.CreateUnfoldedViewAt3(0.25, 0.1, 0, false);
            SelectAndActivateMainView(extension, drawing, main);
            // Null results are checked only after both attempts, so a failed lower view still lets
            // the side view be tried first.
            if (lower == null || side == null)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.ProjectedViewCreationFailed, modelPath);
            }
            return new NewDrawingViewSet(main, lower, side);
        }

        /// <summary>
        /// Tries three sources in turn: the model view named after the first reference plane, the
        /// localized front view names via SolidWorksStandardViews, then an empty view name. The
        /// first non-null view wins.
        /// </summary>
        private static View CreateMainView(ModelDoc2 sourceModel, DrawingDoc drawing, string modelPath)
        {
            string referencePlane = GetFirstReferencePlaneName(sourceModel);
            View main = drawing.CreateDrawViewFromModelView3(modelPath, "*" + referencePlane, 0.1, 0.1, 0.1);
            if (main == null)
            {
                main = SolidWorksStandardViews.CreateFrontDrawView(localizedName =>
                    drawing.CreateDrawViewFromModelView3(modelPath, "*" + localizedName, 0.1, 0.1, 0));
            }
            if (main == null)
            {
                main = drawing.CreateDrawViewFromModelView3(modelPath, "", 0.1, 0.1, 0);
            }
            if (main != null)
            {
                return main;
            }
            throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.MainViewCreationFailed, modelPath);
        }

        /// <summary>
        /// Name and type are read before advancing to the next feature. Returns an empty string
        /// when the model is null or has no reference plane.
        /// </summary>
        private static string GetFirstReferencePlaneName(ModelDoc2 model)
        {
            Feature feature = model == null ? null : model.IFirstFeature() as Feature;
            while (feature != null)
            {
                string name = feature.Name;
                string type = feature.GetTypeName();
                feature = feature.GetNextFeature() as Feature;
                if (type == "RefPlane")
                {
                    return name ?? "";
                }
            }
            return "";
        }

        private static void SelectMainView(ModelDocExtension extension, View mainView)
        {
            // Selects the view by its own name first and falls back to the localized standard view
            // names. Failing both ends the item with MainViewSelectionFailed.
            bool selected = extension.SelectByID2(mainView.Name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            if (!selected)
            {
                selected = SolidWorksStandardViews.SelectDrawingView(localizedName =>
                    extension.SelectByID2(localizedName, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0));
            }
            if (selected)
            {
                return;
            }
            throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.MainViewSelectionFailed);
        }

        /// <summary>
        /// Results are ignored here because CreateViews already proved the main view is selectable.
        /// </summary>
        private static void SelectAndActivateMainView(ModelDocExtension extension, DrawingDoc drawing, View mainView)
        {
            extension.SelectByID2(mainView.Name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            drawing.ActivateView(mainView.Name);
        }

        public void ApplyLayout(ModelDoc2 drawingModel, DrawingDoc drawing, Sheet sheet, NewDrawingViewSet views, bool recalculateScale)
        {
            // The code reads indices 2 and 3 as the current scale ratio, 5 as sheet width and 6 as
            // sheet height, so at least seven entries are required.
            double[] properties = sheet.GetProperties() as double[];
            if (properties == null || properties.Length < 7)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.SheetPropertiesNotFound);
            }

            var metrics = GetMetrics(views);
            if (recalculateScale)
            {
                SetBestScale(sheet, drawing, properties, metrics);
                // Outlines are measured again because changing the scale resizes the views.
                metrics = GetMetrics(views);
            }
            ArrangeViews(drawingModel, properties, views, metrics);
        }

        private static NewDrawingViewMetrics GetMetrics(NewDrawingViewSet views)
        {
            return new NewDrawingViewMetrics(
                GetOutline(views.Main),
                GetOutline(views.Lower),
                GetOutline(views.Side));
        }

        private static double[] GetOutline(View view)
        {
            double[] outline = view == null ? null : view.GetOutline() as double[];
            if (outline == null || outline.Length < 4)
            {
                throw NewDrawingCreationException.Create(NewDrawingCreationFailureCode.ProjectedViewCreationFailed);
            }
            return outline;
        }

        private static void SetBestScale(Sheet sheet, DrawingDoc drawing, double[] properties, NewDrawingViewMetrics metrics)
        {
            // Dividing each outline size by the current scale gives its size at 1:1. The limit per
            // axis is the sheet extent over twice the combined views. For example, a 0.42 by 0.297
            // sheet at 1:1 with main 0.1 by 0.08, side width 0.05 and lower height 0.05 gives
            // limits 1.4 and about 1.14, so 1:1 is chosen.
            double factor = properties[2] / properties[3];
            double maximumHorizontal = properties[5] / ((metrics.MainWidth / factor + metrics.SideWidth / factor) * 2);
            double maximumVertical = properties[6] / ((metrics.MainHeight / factor + metrics.LowerHeight / factor) * 2);
            DrawingScale scale = GetBestScale(Math.Min(maximumHorizontal, maximumVertical));
            // Only the scale changes. Paper size, template, projection flag and sheet dimensions
            // are written back unchanged.
            sheet.SetProperties(
                (int)properties[0],
                (int)properties[1],
                scale.Numerator,
                scale.Denominator,
                properties[4] != 0,
                properties[5],
                properties[6]);
            drawing.ForceRebuild();
        }

        /// <summary>
        /// Returns the first, and largest, listed scale whose value does not exceed the limit. A
        /// limit below 1:50000, or NaN, falls back to 1:1.
        /// </summary>
        private static DrawingScale GetBestScale(double maximumScale)
        {
            foreach (var scale in Scales)
            {
                if (scale.Value <= maximumScale)
                {
                    return scale;
                }
            }
            return new DrawingScale(1, 1);
        }

        private static void ArrangeViews(
            ModelDoc2 drawingModel,
            double[] properties,
            NewDrawingViewSet views,
            NewDrawingViewMetrics metrics)
        {
            // The free width is split into three equal gaps (left margin, between main and side,
            // right margin). The free height is split into quarters. For example, width 0.42 with
            // main 0.1 and side 0.05 gives a gap of 0.09, so main starts at 0.09 and side at 0.28.
            double horizontalGap = (properties[5] - (metrics.MainWidth + metrics.SideWidth)) / 3;
            double verticalGap = (properties[6] - (metrics.MainHeight + metrics.LowerHeight)) / 4;
            // Each delta moves the view's outline edge, taken from the outline before any move, to
            // a target coordinate. Main's left edge goes to one gap and its bottom to three
            // vertical gaps plus the lower view's height.
            MoveView(
                views.Main,
                horizontalGap - metrics.Main[0],
                verticalGap * 3 + metrics.LowerHeight - metrics.Main[1]);
            // The lower view is moved only vertically, so its bottom edge sits at two vertical
            // gaps. The side view is moved only horizontally, to after the main view and two gaps.
            MoveView(views.Lower, 0, verticalGap * 2 - metrics.Lower[1]);
            MoveView(views.Side, horizontalGap * 2 + metrics.MainWidth - metrics.Side[0], 0);
            drawingModel.ForceRebuild3(false);
        }

        /// <summary>
        /// Silently leaves the view in place when its position cannot be read.
        /// </summary>
        private static void MoveView(View view, double deltaX, double deltaY)
        {
            double[] position = view.Position as double[];
            if (position == null || position.Length < 2)
            {
                return;
            }
            view.Position = new[] { position[0] + deltaX, position[1] + deltaY };
        }

        /// <summary>
        /// Mode 1 imports the model's annotations into the whole drawing, mode 2 auto-dimensions
        /// each view separately, and any other value inserts nothing.
        /// </summary>
        public void InsertDimensions(ModelDoc2 drawingModel, DrawingDoc drawing, NewDrawingViewSet views, int mode)
        {
            const int importDimensions = 1;
            const int automaticDimensions = 2;
            if (mode == importDimensions)
            {
                const int allModelItems = 32776;
                drawing.InsertModelAnnotations3(0, allModelItems, true, true, false, true);
                return;
            }
            if (mode != automaticDimensions)
            {
                return;
            }
            // The main view keeps any existing selection, while the lower and side views start
            // from a cleared selection.
            InsertAutomaticDimensions(drawingModel, drawing, views.Main, false);
            InsertAutomaticDimensions(drawingModel, drawing, views.Lower, true);
            InsertAutomaticDimensions(drawingModel, drawing, views.Side, true);
        }

        private static void InsertAutomaticDimensions(
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            View view,
            bool clearSelection)
        {
            if (clearSelection)
            {
                drawingModel.ClearSelection();
            }
            // A vertex is selected at the view's position as the auto-dimension reference. Views
            // whose position cannot be read are skipped without error.
            double[] position = view.Position as double[];
            if (position == null || position.Length < 2)
            {
                return;
            }
            const int vertexSelection = 8;
            drawingModel.Extension.SelectByID2(string.Empty, "VERTEX", position[0], position[1], 0, true, vertexSelection, null, 0);
            drawing.AutoDimension(0, 1, 1, 1, 1);
        }

        private static DrawingScale[] CreateScales()
        {
            return new[]
            {
                new DrawingScale(100, 1),
                new DrawingScale(50, 1),
                new DrawingScale(40, 1),
                new DrawingScale(20, 1),
                new DrawingScale(15, 1),
                new DrawingScale(10, 1),
                new DrawingScale(5, 1),
                new DrawingScale(4, 1),
                new DrawingScale(2.5, 1),
                new DrawingScale(2, 1),
                new DrawingScale(1, 1),
                new DrawingScale(1, 2),
                new DrawingScale(1, 2.5),
                new DrawingScale(1, 4),
                new DrawingScale(1, 5),
                new DrawingScale(1, 10),
                new DrawingScale(1, 15),
                new DrawingScale(1, 20),
                new DrawingScale(1, 25),
                new DrawingScale(1, 40),
                new DrawingScale(1, 50),
                new DrawingScale(1, 75),
                new DrawingScale(1, 100),
                new DrawingScale(1, 200),
                new DrawingScale(1, 400),
                new DrawingScale(1, 500),
                new DrawingScale(1, 800),
                new DrawingScale(1, 1000),
                new DrawingScale(1, 2000),
                new DrawingScale(1, 5000),
                new DrawingScale(1, 10000),
                new DrawingScale(1, 20000),
                new DrawingScale(1, 25000),
                new DrawingScale(1, 50000)
            };
        }
    }

    internal sealed class NewDrawingViewSet
    {
        public NewDrawingViewSet(View main, View lower, View side)
        {
            Main = main;
            Lower = lower;
            Side = side;
        }

        public View Main { get; private set; }
        public View Lower { get; private set; }
        public View Side { get; private set; }
    }

    /// <summary>
    /// Outline arrays are read as minimum x, minimum y, maximum x, maximum y, so width is [2] minus
    /// [0] and height is [3] minus [1].
    /// </summary>
    internal sealed class NewDrawingViewMetrics
    {
        public NewDrawingViewMetrics(double[] main, double[] lower, double[] side)
        {
            Main = main;
            Lower = lower;
            Side = side;
        }

        public double[] Main { get; private set; }
        public double[] Lower { get; private set; }
        public double[] Side { get; private set; }

        public double MainWidth
        {
            get { return Main[2] - Main[0]; }
        }

        public double MainHeight
        {
            get { return Main[3] - Main[1]; }
        }

        public double LowerHeight
        {
            get { return Lower[3] - Lower[1]; }
        }

        public double SideWidth
        {
            get { return Side[2] - Side[0]; }
        }
    }

    /// <summary>
    /// Numerator and denominator are doubles, so ratios such as 2.5:1 and 1:2.5 can be represented.
    /// Value is their quotient.
    /// </summary>
    internal struct DrawingScale
    {
        public DrawingScale(double numerator, double denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public double Numerator { get; private set; }
        public double Denominator { get; private set; }

        public double Value
        {
            get { return Numerator / Denominator; }
        }
    }
}
