/*
 * Resolves where a thread starts, and along which axis, from the current SOLIDWORKS selection.
 * GetStart reads one or two selected items and hands each to a reader chosen by its selection type
 * to get a ThreadStartElement. It then combines the elements. The axis comes from the best-ranked
 * kind, and the start point from a point, a plane and axis intersection, or a centered element.
 * Radius, cylinder length and edge come from the first element that has them. Any failure returns
 * null with a user-facing message in error.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadStartReader
    {
        private const int MaximumSelectionCount = 2;
        /// <summary>
        /// A mark of −1 makes the selection calls consider items regardless of their selection
        /// mark.
        /// </summary>
        private const int AnyMark = -1;
        private const int PointValueCount = 3;
        /// <summary>
        /// Below this absolute cosine the axis counts as parallel to the plane, and no intersection
        /// is taken.
        /// </summary>
        private const double MinimumCosine = 1e-6;
        private readonly ThreadStartSketchReader _sketchReader;
        private readonly ThreadStartReferenceReader _referenceReader;

        public ThreadStartReader(ThreadPointTransformer transformer)
        {
            _sketchReader = new ThreadStartSketchReader(transformer);
            _referenceReader = new ThreadStartReferenceReader(transformer);
        }

        /// <summary>
        /// error is null on success. When element reading fails its message is kept; otherwise
        /// GetGeometry's message replaces it.
        /// </summary>
        public ThreadStartGeometry GetStart(ModelDoc2 model, out string error)
        {
            IList<ThreadStartElement> elements = GetElements(model, out error);
            return elements == null ? null : GetGeometry(elements, out error);
        }

        private IList<ThreadStartElement> GetElements(ModelDoc2 model, out string error)
        {
            error = null;
            SelectionMgr selection = model.SelectionManager as SelectionMgr;
            if (selection == null)
            {
                error = "The SOLIDWORKS selection could not be read.";
                return null;
            }

            int count = selection.GetSelectedObjectCount2(AnyMark);
            // An empty selection, or one with more than two items, is rejected with the general
            // hint before any item is read.
            if (count < 1 || count > MaximumSelectionCount)
            {
                error = GetSelectionHint();
                return null;
            }

            List<ThreadStartElement> elements = new List<ThreadStartElement>();
            // SOLIDWORKS selection indices start at 1. A single unreadable or unsupported item
            // rejects the whole selection.
            for (int index = 1; index <= count; index++)
            {
                ThreadStartElement element = GetElement(selection, index);
                if (element == null)
                {
                    error = GetSelectionHint();
                    return null;
                }

                elements.Add(element);
            }

            return elements;
        }

        private ThreadStartElement GetElement(SelectionMgr selection, int index)
        {
            object selected = selection.GetSelectedObject6(index, AnyMark);
            if (selected == null)
            {
                return null;
            }

            int type = selection.GetSelectedObjectType3(index, AnyMark);
            // The pick point is read for every type, but only the face reader uses it, to choose
            // the cylinder end nearest the click.
            return GetElement(type, selected, GetPickedPoint(selection, index));
        }

        private ThreadStartElement GetElement(int selectionType, object selected, Vector3? pickedPoint)
        {
            // Each case casts with as, so an object of an unexpected type reaches its reader as
            // null. Datum planes and sketch entities go to the instance readers built from the
            // transformer; the other cases use static readers.
            switch ((swSelectType_e)selectionType)
            {
                case swSelectType_e.swSelEDGES:
                    return ThreadStartEdgeReader.GetElement(selected as Edge);
                case swSelectType_e.swSelFACES:
                    return ThreadStartFaceReader.GetElement(selected as Face2, pickedPoint);
                case swSelectType_e.swSelVERTICES:
                    return ThreadStartReferenceReader.GetVertexElement(selected);
                case swSelectType_e.swSelDATUMPLANES:
                    return _referenceReader.GetPlaneElement(selected);
                case swSelectType_e.swSelDATUMAXES:
                    return ThreadStartReferenceReader.GetAxisElement(selected);
                case swSelectType_e.swSelDATUMPOINTS:
                    return ThreadStartReferenceReader.GetReferencePointElement(selected);
                case swSelectType_e.swSelSKETCHSEGS:
                case swSelectType_e.swSelEXTSKETCHSEGS:
                    return _sketchReader.GetSegmentElement(selected as SketchSegment);
                case swSelectType_e.swSelSKETCHPOINTS:
                case swSelectType_e.swSelEXTSKETCHPOINTS:
                    return _sketchReader.GetPointElement(selected as SketchPoint);
                case swSelectType_e.swSelBODYFEATURES:
                    return ThreadStartReferenceReader.GetFeatureElement(selected);
                default:
                    return null;
            }
        }

        private static Vector3? GetPickedPoint(SelectionMgr selection, int index)
        {
            double[] point = selection.GetSelectionPoint2(index, AnyMark) as double[];
            // Fewer than three coordinates means there is no usable pick point.
            if (point == null || point.Length < PointValueCount)
            {
                return null;
            }

            return new Vector3(point[0], point[1], point[2]);
        }

        private static ThreadStartGeometry GetGeometry(IList<ThreadStartElement> elements, out string error)
        {
            // Searches kinds in the priority order Circle, Cylinder, Axis, Plane, and takes the
            // first element of that kind in selection order.
            ThreadStartElement axisSource = GetAxisSource(elements);
            if (axisSource == null)
            {
                error = "The direction of the thread could not be read from the selection. Add a cylindrical face, a plane or an axis.";
                return null;
            }

            Vector3? center = GetCenter(elements, axisSource.Direction);
            if (!center.HasValue)
            {
                error = "The start point of the thread could not be read from the selection. Add a circular edge, a vertex or a point.";
                return null;
            }

            error = null;
            double radius = GetRadius(elements);
            double cylinderLength = GetCylinderLength(elements);
            return new ThreadStartGeometry(
                GetEdge(elements, center.Value, radius),
                center.Value,
                axisSource.Direction,
                radius,
                cylinderLength);
        }

        private static ThreadStartElement GetAxisSource(IList<ThreadStartElement> elements)
        {
            return GetElementOfKind(elements, ThreadStartElementKind.Circle)
                ?? GetElementOfKind(elements, ThreadStartElementKind.Cylinder)
                ?? GetElementOfKind(elements, ThreadStartElementKind.Axis)
                ?? GetElementOfKind(elements, ThreadStartElementKind.Plane);
        }

        private static Vector3? GetCenter(IList<ThreadStartElement> elements, Vector3 axis)
        {
            // A Point element wins over everything else as the start.
            ThreadStartElement point = GetElementOfKind(elements, ThreadStartElementKind.Point);
            if (point != null)
            {
                return point.Position;
            }

            ThreadStartElement plane = GetElementOfKind(elements, ThreadStartElementKind.Plane);
            ThreadStartElement axisElement = GetElement(
                elements,
                item => item.HasAxisPoint());
            // With at most two elements, a plane plus an axis-bearing element means that element
            // is also the axis source, so its own axis is intersected with the plane. The result
            // is returned even when it is null for an axis parallel to the plane, so the centered
            // fallback below is then not reached.
            if (plane != null && axisElement != null)
            {
                return GetPlaneIntersection(axisElement.Position, axis, plane);
            }

            ThreadStartElement position = GetElement(elements, item => item.HasCenter());
            return position?.Position;
        }

        private static Vector3? GetPlaneIntersection(Vector3 origin, Vector3 axis, ThreadStartElement plane)
        {
            double cosine = Vector3.GetDotProduct(axis, plane.Direction);
            if (cosine < MinimumCosine && cosine > -MinimumCosine)
            {
                return null;
            }

            Vector3 offset = Vector3.GetDifference(plane.Position, origin);
            // The line parameter is t = ((P − O)·n)/(a·n). Example: origin (0,0,0), axis (0,0,1)
            // and a plane through (0,0,5) with normal (0,0,−1) give −5 / −1 = 5 and the point
            // (0,0,5), so the sign of the normal cancels out.
            double distance = Vector3.GetDotProduct(offset, plane.Direction) / cosine;
            return Vector3.GetSum(origin, Vector3.GetScaled(axis, distance));
        }

        private static double GetRadius(IList<ThreadStartElement> elements)
        {
            // Takes the first positive radius in selection order, or 0 when there is none, which
            // HasDiameter reports as no diameter. The cylinder length below follows the same
            // first-positive rule.
            ThreadStartElement element = GetElement(elements, item => item.Radius > 0);
            return element == null ? 0 : element.Radius;
        }

        private static double GetCylinderLength(IList<ThreadStartElement> elements)
        {
            ThreadStartElement element = GetElement(elements, item => item.Length > 0);
            return element == null ? 0 : element.Length;
        }

        private static Edge GetEdge(IList<ThreadStartElement> elements, Vector3 center, double radius)
        {
            // An edge stored on any element takes precedence. Only when there is none are the
            // elements' faces searched for a circular edge at the found center and radius.
            foreach (ThreadStartElement element in elements)
            {
                if (element.Edge != null)
                {
                    return element.Edge;
                }
            }

            foreach (ThreadStartElement element in elements)
            {
                Edge edge = ThreadFaceGeometry.GetCircularEdge(element.Face, center, radius);
                if (edge != null)
                {
                    return edge;
                }
            }

            return null;
        }

        private static ThreadStartElement GetElementOfKind(
            IList<ThreadStartElement> elements,
            ThreadStartElementKind kind)
        {
            return GetElement(elements, element => element.Kind == kind);
        }

        private static ThreadStartElement GetElement(
            IList<ThreadStartElement> elements,
            Func<ThreadStartElement, bool> isMatch)
        {
            foreach (ThreadStartElement element in elements)
            {
                if (isMatch(element))
                {
                    return element;
                }
            }

            return null;
        }

        private static string GetSelectionHint()
        {
            return "Select where the thread starts: a circular edge or arc, a cylindrical face, a hole in the feature tree, a sketch circle, or a point together with a plane, a face or an axis.";
        }
    }
}
