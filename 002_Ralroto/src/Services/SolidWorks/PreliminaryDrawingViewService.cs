/*
 * Builds the sheet and views of a preliminary drawing and fits them to the sheet's free area.
 * CreateViews places the main view, optional projected views unfolded from it and a pictorial view
 * at provisional coordinates. ApplySheetFormat sets the sheet size, template and projection
 * convention at 1:1. ArrangeAndFit makes every view follow the sheet scale and places the views
 * with DrawingViewLayout. It tries one larger format if they overflow, then shrinks the sheet
 * scale step by step until the layout factor is about 1 and every view lies inside the frame and
 * clear of the title block. Rebuilds separate geometry changes from the outline reads that follow
 * them.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Creates, fits, and positions default drawing sheets and views.
    /// </summary>
    internal sealed class PreliminaryDrawingViewService
    {
        /// <summary>
        /// Distances are in metres, the unit of SolidWorks drawing coordinates; the padding goes to
        /// the sheet geometry reader, and the gap separates views from each other and from the
        /// title block.
        /// </summary>
        private const double LayoutPadding = 0.004;
        private const double LayoutGap = 0.008;
        /// <summary>
        /// A scale factor at or above this counts as already fitting, which allows for rounding in
        /// the outline values.
        /// </summary>
        private const double FitScaleThreshold = 0.999;
        /// <summary>
        /// The computed reduction is multiplied by this so the next attempt lands slightly inside
        /// the limit rather than exactly on it.
        /// </summary>
        private const double ScaleSafetyFactor = 0.98;
        /// <summary>
        /// Used when the layout factor says the views fit but an actual outline still lies outside
        /// the free area.
        /// </summary>
        private const double FallbackScaleFactor = 0.9;
        private const int MaximumScaleAttempts = 8;

        public DrawingViewSet CreateViews(
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            ModelDoc2 sourceModel,
            PreliminaryDrawingRequest request)
        {
            // The provisional coordinates only need to keep views apart and give each projected
            // view a direction from the main view; PositionViews moves every view later.
            string mainName = SolidWorksDrawingViewNameResolver.GetMainViewName(sourceModel, request.MainView);
            View main = CreateModelView(drawing, request.ModelPath, mainName, 0.12, 0.12);
            // The request gives the rotation in degrees; View.Angle takes radians, so for example
            // 90 becomes π/2.
            main.Angle = request.RotationDegrees * Math.PI / 180.0;
            DrawingViewSet views = new DrawingViewSet(main);

            if (request.IncludeProjectedLeft)
            {
                views.ProjectedLeft = CreateProjectedView(drawingModel, drawing, main, 0.22, 0.12);
            }

            if (request.IncludeProjectedDown)
            {
                views.ProjectedDown = CreateProjectedView(drawingModel, drawing, main, 0.12, 0.02);
            }

            string pictorialName = SolidWorksDrawingViewNameResolver.GetPictorialViewName(
                sourceModel, request.PictorialView);
            views.Pictorial = CreateModelView(drawing, request.ModelPath, pictorialName, 0.24, 0.12);
            // Rebuilds so the new views have valid outlines before anything measures them.
            drawingModel.ForceRebuild3(false);
            return views;
        }

        private static View CreateModelView(DrawingDoc drawing, string modelPath, string viewName, double x, double y)
        {
            View view = drawing.CreateDrawViewFromModelView3(modelPath, viewName, x, y, 0.0);
            if (view == null)
            {
                throw new InvalidOperationException("[DRAWVIEW-001] Failed to create model view '" + viewName + "'.");
            }

            return view;
        }

        /// <summary>
        /// CreateUnfoldedViewAt3 projects from the active view, so the parent must be selected and
        /// activated first. The target point's position relative to the parent sets the projection
        /// direction.
        /// </summary>
        private static View CreateProjectedView(
            ModelDoc2 drawingModel, DrawingDoc drawing, View parent, double x, double y)
        {
            if (!SelectView(drawingModel, drawing, parent))
            {
                throw new InvalidOperationException("[DRAWVIEW-002] Failed to activate the main drawing view.");
            }

            View projected = drawing.CreateUnfoldedViewAt3(x, y, 0.0, false);
            if (projected == null)
            {
                throw new InvalidOperationException("[DRAWVIEW-003] Failed to create a projected drawing view.");
            }

            return projected;
        }

        /// <summary>
        /// Clears any earlier selection so that only this view is selected, then selects it by name
        /// as a drawing view and activates it; both steps must succeed.
        /// </summary>
        internal static bool SelectView(ModelDoc2 drawingModel, DrawingDoc drawing, View view)
        {
            if (drawingModel == null || drawing == null || view == null)
            {
                return false;
            }

            drawingModel.ClearSelection2(true);
            string name = view.GetName2();
            return drawingModel.Extension.SelectByID2(name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0) &&
                drawing.ActivateView(name);
        }

        public DrawingSheetFormat ApplySheetFormat(
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            DrawingResourceSettings resources,
            DrawingSheetFormat format)
        {
            // The sheet is set up at a 1:1 scale, with the projection convention taken from the
            // drawing's standard and the width and height from the format's geometry.
            Sheet sheet = drawing.GetCurrentSheet() as Sheet;
            double[] size = DrawingSheetFormatGeometry.GetSize(format);
            bool firstAngle = DrawingProjectionConventionResolver.IsFirstAngle(drawingModel);
            if (sheet == null || !drawing.SetupSheet4(
                sheet.GetName(), 12, 12, 1, 1, firstAngle,
                resources.GetSheetFormat(format), size[0], size[1], ""))
            {
                throw new InvalidOperationException("[DRAWVIEW-004] Failed to apply the " + format + " sheet format.");
            }

            drawingModel.ForceRebuild3(false);
            return format;
        }

        public DrawingSheetFormat ArrangeAndFit(
            ModelDoc2 drawingModel,
            DrawingDoc drawing,
            DrawingViewSet views,
            DrawingResourceSettings resources,
            DrawingSheetFormat format,
            bool isAssembly)
        {
            SetViewsToSheetScale(views);
            drawingModel.ForceRebuild3(false);
            PositionViews(drawing, views);
            drawingModel.ForceRebuild3(false);

            // Moves up at most one format, and never above A0. If the resource settings map the
            // larger format back to the current one, the sheet is left unchanged and only scaling
            // is used.
            if (!AreViewsInsideFreeSpace(drawing, views) && format != DrawingSheetFormat.A0)
            {
                DrawingSheetFormat larger = DrawingSheetFormatPlanner.GetNextLarger(format);
                DrawingSheetFormat available = resources.GetAvailableFormat(larger);
                if (available != format)
                {
                    format = available;
                    // ApplySheetFormat rebuilds the drawing itself, so the views can be
                    // repositioned on the new sheet straight away.
                    ApplySheetFormat(drawingModel, drawing, resources, format);
                    PositionViews(drawing, views);
                }
            }

            FitViewsToLayout(drawingModel, drawing, views);
            return format;
        }

        /// <summary>
        /// Each call reads the sheet geometry again, so views are placed against the current format
        /// and title block.
        /// </summary>
        private static void PositionViews(DrawingDoc drawing, DrawingViewSet views)
        {
            DrawingSheetGeometry geometry = GetSheetGeometry(drawing);
            DrawingViewLayout layout = DrawingViewLayout.Create(views, geometry, LayoutGap);

            MoveViewCenter(views.Main, layout.MainX, layout.UpperY);
            if (views.ProjectedLeft != null)
            {
                MoveViewCenter(views.ProjectedLeft, layout.SideX, layout.UpperY);
            }

            if (views.ProjectedDown != null)
            {
                MoveViewCenter(views.ProjectedDown, layout.MainX, layout.DownY);
            }

            MoveViewCenter(views.Pictorial, layout.SideX, layout.PictorialY);
        }

        /// <summary>
        /// Each attempt re-measures the sheet and the views, shrinks the sheet scale, rebuilds,
        /// repositions and rebuilds again, for up to MaximumScaleAttempts rounds. If the views
        /// still fall outside the free area after the last round, creation fails rather than saving
        /// an overlapping drawing.
        /// </summary>
        private static void FitViewsToLayout(ModelDoc2 drawingModel, DrawingDoc drawing, DrawingViewSet views)
        {
            for (int attempt = 0; attempt < MaximumScaleAttempts; attempt++)
            {
                DrawingSheetGeometry geometry = GetSheetGeometry(drawing);
                double factor = DrawingViewLayout.GetScaleFactor(views, geometry, LayoutGap);
                bool viewsFit = AreViewsInsideFreeSpace(drawing, views);

                if (factor >= FitScaleThreshold && viewsFit)
                {
                    return;
                }

                double reduction = GetScaleReduction(factor, viewsFit);
                ReduceSheetScale(drawing, views, reduction);
                drawingModel.ForceRebuild3(false);
                PositionViews(drawing, views);
                drawingModel.ForceRebuild3(false);
            }

            if (!AreViewsInsideFreeSpace(drawing, views))
            {
                throw new InvalidOperationException("[DRAWVIEW-009] Drawing views do not fit in the free sheet area.");
            }
        }

        /// <summary>
        /// Example: factor 0.871 gives 0.871 × 0.98 ≈ 0.854. A factor of 0.999 or more with views
        /// outside the free area gives 0.9. A factor of 0.999 or more with the views fitting gives
        /// 1.0, meaning no change.
        /// </summary>
        internal static double GetScaleReduction(double factor, bool viewsFit)
        {
            if (factor < FitScaleThreshold)
            {
                return factor * ScaleSafetyFactor;
            }

            return viewsFit ? 1.0 : FallbackScaleFactor;
        }

        /// <summary>
        /// The main and pictorial views follow the sheet scale and the projected views follow their
        /// parent, so one sheet-scale change in ReduceSheetScale resizes every view.
        /// </summary>
        private static void SetViewsToSheetScale(DrawingViewSet views)
        {
            views.Main.UseSheetScale = 1;
            views.Pictorial.UseSheetScale = 1;
            if (views.ProjectedLeft != null)
            {
                views.ProjectedLeft.UseParentScale = true;
            }

            if (views.ProjectedDown != null)
            {
                views.ProjectedDown.UseParentScale = true;
            }
        }

        /// <summary>
        /// The main view follows the sheet scale, so its ScaleDecimal is the current sheet scale.
        /// Example: a scale of 0.5 (1:2) times 0.8 gives 0.4, which is set as 1:2.5.
        /// </summary>
        private static void ReduceSheetScale(DrawingDoc drawing, DrawingViewSet views, double factor)
        {
            Sheet sheet = drawing.GetCurrentSheet() as Sheet;
            double scale = views.Main.ScaleDecimal;
            if (sheet == null || scale <= 0.0)
            {
                throw new InvalidOperationException("[DRAWVIEW-010] Drawing sheet scale is unavailable.");
            }

            double adjusted = scale * factor;
            if (!sheet.SetScale(1, 1.0 / adjusted, false, false))
            {
                throw new InvalidOperationException("[DRAWVIEW-011] Failed to reduce the drawing sheet scale.");
            }
        }

        /// <summary>
        /// A view's Position is its reference point, not necessarily the centre of its outline, so
        /// the point is shifted by the offset from the outline centre to the target. Example:
        /// position (0.10, 0.10), outline centre (0.12, 0.11) and target (0.20, 0.15) give (0.18,
        /// 0.14).
        /// </summary>
        private static void MoveViewCenter(View view, double targetX, double targetY)
        {
            double[] position = view.Position as double[];
            double[] outline = view.GetOutline() as double[];
            if (position == null || position.Length < 2 || outline == null || outline.Length < 4)
            {
                throw new InvalidOperationException("[DRAWVIEW-008] SolidWorks did not return drawing view geometry.");
            }

            double centerX = (outline[0] + outline[2]) / 2.0;
            double centerY = (outline[1] + outline[3]) / 2.0;
            view.Position = new[] { position[0] + targetX - centerX, position[1] + targetY - centerY };
        }

        /// <summary>
        /// Checks each view's own outline, including the pictorial view, and stops at the first one
        /// that leaves the frame or overlaps the title block.
        /// </summary>
        private static bool AreViewsInsideFreeSpace(DrawingDoc drawing, DrawingViewSet views)
        {
            DrawingSheetGeometry geometry = GetSheetGeometry(drawing);
            foreach (View view in views.GetAll())
            {
                DrawingLayoutArea area = DrawingLayoutArea.FromBounds(GetBounds(new[] { view }));
                if (!geometry.Frame.Contains(area))
                {
                    return false;
                }

                if (geometry.TitleBlock != null && geometry.TitleBlock.Intersects(area))
                {
                    return false;
                }
            }

            return true;
        }

        private static DrawingSheetGeometry GetSheetGeometry(DrawingDoc drawing)
        {
            double[] size = GetSheetSize(drawing);
            return DrawingSheetGeometryReader.Read(
                drawing.GetCurrentSheet() as Sheet, size[0], size[1], LayoutPadding);
        }

        /// <summary>
        /// Returns the union of the outlines as left, bottom, right, top. Views with unreadable
        /// outlines are skipped, and the method fails only when none of them gives an outline.
        /// </summary>
        private static double[] GetBounds(IEnumerable<View> views)
        {
            double left = double.MaxValue;
            double bottom = double.MaxValue;
            double right = double.MinValue;
            double top = double.MinValue;
            foreach (View view in views)
            {
                double[] outline = view.GetOutline() as double[];
                if (outline == null || outline.Length < 4)
                {
                    continue;
                }

                left = Math.Min(left, outline[0]);
                bottom = Math.Min(bottom, outline[1]);
                right = Math.Max(right, outline[2]);
                top = Math.Max(top, outline[3]);
            }

            if (left == double.MaxValue)
            {
                throw new InvalidOperationException("[DRAWVIEW-007] SolidWorks did not return drawing view outlines.");
            }

            return new[] { left, bottom, right, top };
        }

        private static double[] GetSheetSize(DrawingDoc drawing)
        {
            Sheet sheet = drawing.GetCurrentSheet() as Sheet;
            // Elements 5 and 6 of the sheet properties hold the sheet width and height.
            double[] properties = sheet == null ? null : sheet.GetProperties() as double[];
            if (properties == null || properties.Length < 7)
            {
                throw new InvalidOperationException("[DRAWVIEW-005] Failed to read drawing sheet dimensions.");
            }

            return new[] { properties[5], properties[6] };
        }
    }
}
