/*
 * Turns a selected reference plane, reference axis, reference point, vertex or feature into a
 * ThreadStartElement that fixes where a thread begins. A Feature selection is first unwrapped to
 * its specific feature by GetSpecificObject and then cast to the type each reader expects. A
 * failed cast, missing data or a short coordinate array gives null instead of an exception. Only
 * the plane reader uses the injected ThreadPointTransformer, which carries the plane's local
 * origin and Z normal into model space, so it alone is an instance method. A feature selection is
 * reduced to its largest cylindrical face, which is passed on to ThreadStartFaceReader.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadStartReferenceReader
    {
        /// <summary>
        /// The plane's local Z axis. Together with PlaneOrigin it is mapped through the plane's own
        /// transform, so a tilted or moved plane still yields its normal in model space.
        /// </summary>
        private static readonly Vector3 PlaneNormal = new Vector3(0, 0, 1);
        private static readonly Vector3 PlaneOrigin = new Vector3(0, 0, 0);
        private const int PointValueCount = 3;
        /// <summary>
        /// GetRefAxisParams is read as two points of three coordinates each, at indices 0 to 2 and
        /// 3 to 5.
        /// </summary>
        private const int AxisValueCount = 6;

        private readonly ThreadPointTransformer _transformer;

        public ThreadStartReferenceReader(ThreadPointTransformer transformer)
        {
            _transformer = transformer;
        }

        public ThreadStartElement GetPlaneElement(object selected)
        {
            var reference = GetSpecificObject(selected) as RefPlane;
            MathTransform transform = reference == null ? null : reference.Transform;
            if (transform == null)
                return null;

            Vector3 origin = _transformer.GetTransformedPoint(transform, PlaneOrigin);
            Vector3 direction = _transformer.GetTransformedDirection(transform, PlaneNormal);
            return ThreadStartElement.CreatePlane(origin, direction, null);
        }

        public static ThreadStartElement GetAxisElement(object selected)
        {
            var reference = GetSpecificObject(selected) as RefAxis;
            var parameters = reference == null
                ? null
                : reference.GetRefAxisParams() as double[];
            if (parameters == null || parameters.Length < AxisValueCount)
                return null;

            var origin = new Vector3(parameters[0], parameters[1], parameters[2]);
            var direction = new Vector3(parameters[3], parameters[4], parameters[5]);
            // The second triple is taken as another point on the axis, so the direction is the
            // difference between the two points. Points (0,0,0) and (0,0,5) give (0,0,5), which
            // normalizes to (0,0,1). If normalizing fails, null is returned.
            Vector3 axis = Vector3.GetDifference(direction, origin);
            Vector3 normalized;
            return axis.TryGetNormalized(out normalized)
                ? ThreadStartElement.CreateAxis(origin, normalized)
                : null;
        }

        public static ThreadStartElement GetReferencePointElement(object selected)
        {
            var reference = GetSpecificObject(selected) as RefPoint;
            MathPoint point = reference == null ? null : reference.GetRefPoint();
            return GetPointElement(point == null ? null : point.ArrayData);
        }

        public static ThreadStartElement GetVertexElement(object selected)
        {
            var vertex = selected as Vertex;
            return GetPointElement(vertex == null ? null : vertex.GetPoint());
        }

        // No face means no answer: there is nothing meaningful about a body's bounding box here,
        // and guessing one would build a thread somewhere the user did not ask for.
        public static ThreadStartElement GetFeatureElement(object selected)
        {
            var feature = selected as Feature;
            var faces = feature == null ? null : feature.GetFaces() as object[];
            if (faces == null)
                return null;

            Face2 outer = null;
            foreach (object faceValue in faces)
            {
                var face = faceValue as Face2;
                if (!ThreadFaceGeometry.IsCylindrical(face))
                    continue;

                // Keeps the cylindrical face with the largest area. Because the comparison is
                // strict, faces of equal area keep the one met first.
                if (outer == null || face.GetArea() > outer.GetArea())
                    outer = face;
            }

            return outer == null ? null : ThreadStartFaceReader.GetElement(outer, null);
        }

        private static object GetSpecificObject(object selected)
        {
            var feature = selected as Feature;
            // A plane, axis or point picked in the feature tree arrives as a Feature.
            // GetSpecificFeature2 yields the object behind it, so the RefPlane, RefAxis and
            // RefPoint casts can succeed. Every other selection passes through unchanged.
            return feature == null ? selected : feature.GetSpecificFeature2();
        }

        private static ThreadStartElement GetPointElement(object pointValues)
        {
            var values = pointValues as double[];
            return values == null || values.Length < PointValueCount
                ? null
                : ThreadStartElement.CreatePoint(new Vector3(values[0], values[1], values[2]));
        }
    }
}
