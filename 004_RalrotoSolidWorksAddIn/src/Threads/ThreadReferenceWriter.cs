/*
 * Builds a thread's helper geometry in the model: a 3D sketch with an axis line and a lead-in
 * segment, then reference planes anchored on that sketch. The ThreadHelperSketch returned by
 * CreateAxisSketch feeds CreateHelixPlane and CreateProfilePlane. Each of those rebuilds the
 * selection from scratch and reads the new feature back as the newest one in the tree.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadReferenceWriter
    {
        private readonly ModelDoc2 _model;

        public ThreadReferenceWriter(ModelDoc2 model)
        {
            _model = model;
        }

        public ThreadHelperSketch CreateAxisSketch(ThreadBuildPlan plan, Action<SketchSegment, SketchSegment> setDimensions)
        {
            var axisStart = plan.StartCenter;
            var threadStart = plan.GetThreadStartCenter();
            var threadEnd = plan.GetThreadEndCenter();
            var sketchManager = OpenSketch();
            // Both segments share the thread-start point: the axis runs from StartCenter to it,
            // and the lead-in runs from it to the thread end.
            var line = sketchManager.CreateLine(
                axisStart.X, axisStart.Y, axisStart.Z,
                threadStart.X, threadStart.Y, threadStart.Z);
            var leadIn = sketchManager.CreateLine(
                threadStart.X, threadStart.Y, threadStart.Z,
                threadEnd.X, threadEnd.Y, threadEnd.Z);
            // If the cast fails or a segment was not created, the dimension callback is skipped,
            // but the sketch is still closed and returned.
            var startPoint = line as SketchLine == null ? null : (line as SketchLine).GetStartPoint2() as SketchPoint;
            if (startPoint != null && leadIn != null)
            {
                setDimensions(line, leadIn);
            }
            var feature = CloseSketch(sketchManager);
            return new ThreadHelperSketch(feature, leadIn, startPoint, line);
        }

        private SketchManager OpenSketch()
        {
            var sketchManager = _model.SketchManager;
            _model.ClearSelection2(true);
            // Insert3DSketch toggles, so this call opens the sketch. AddToDB places entities at
            // exact coordinates without snapping.
            sketchManager.Insert3DSketch(true);
            sketchManager.AddToDB = true;
            return sketchManager;
        }

        private Feature CloseSketch(SketchManager sketchManager)
        {
            sketchManager.AddToDB = false;
            // AddToDB is switched off before the second toggle closes the sketch, which is then
            // the newest feature that FeatureByPositionReverse(0) returns.
            sketchManager.Insert3DSketch(true);
            return _model.FeatureByPositionReverse(0) as Feature;
        }

        public Feature CreateHelixPlane(ThreadHelperSketch axisSketch)
        {
            if (axisSketch == null)
            {
                return null;
            }
            if (!SetLineAndPointSelected(axisSketch.LeadIn, axisSketch.Point))
            {
                return null;
            }
            dynamic plane = _model.CreatePlanePerCurveAndPassPoint3(true, true);
            return GetCreatedPlane(plane);
        }

        public Feature CreateProfilePlane(ThreadHelperSketch axisSketch, ThreadHelperSketch startSketch)
        {
            if (axisSketch == null || startSketch == null || !startSketch.IsComplete())
            {
                return null;
            }
            if (!SetLineAndPointSelected(axisSketch.Line, startSketch.Point))
            {
                return null;
            }
            dynamic plane = _model.CreatePlaneThruLineAndPt(true);
            return GetCreatedPlane(plane);
        }

        private bool SetLineAndPointSelected(SketchSegment line, SketchPoint point)
        {
            // The selection is cleared before the checks, so a false return leaves nothing
            // selected. The line replaces the selection and the point is appended, which is the
            // two-item order the plane commands read.
            _model.ClearSelection2(true);
            if (line == null || point == null)
            {
                return false;
            }
            var selectionManager = _model.SelectionManager as SelectionMgr;
            if (selectionManager == null)
            {
                return false;
            }
            if (!line.Select4(false, selectionManager.CreateSelectData()))
            {
                return false;
            }
            return point.Select4(true, selectionManager.CreateSelectData());
        }

        private Feature GetCreatedPlane(object plane)
        {
            // A null plane result means creation failed; otherwise the newest feature is taken as
            // the plane.
            return plane == null ? null : _model.FeatureByPositionReverse(0) as Feature;
        }
    }
}
