/*
 * Decides whether a drawing-view edge borders a hatched face. It records a bounding box and area
 * for each hatched face in the view. An edge counts as a section edge when either adjacent face
 * matches one of those records within tolerance, so faces are compared by geometry rather than by
 * object reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class SectionFaceSet
    {
        private readonly List<FaceSignature> _hatchFaces;

        private SectionFaceSet(List<FaceSignature> hatchFaces)
        {
            _hatchFaces = hatchFaces;
        }

        public static SectionFaceSet Create(View view)
        {
            var hatches = (view.GetFaceHatches() as object[] ?? new object[0])
                .OfType<FaceHatch>()
                .Select(hatch => hatch.Face)
                .Where(face => face != null)
                .Select(FaceSignature.Create)
                .ToList();

            return new SectionFaceSet(hatches);
        }

        public bool IsSectionEdge(Edge edge)
        {
            // A view with no hatches skips the adjacent-face lookup entirely.
            if (_hatchFaces.Count == 0)
            {
                return false;
            }

            var adjacentFaces = (edge.GetTwoAdjacentFaces2() as object[] ?? new object[0])
                .OfType<Face2>()
                .Select(FaceSignature.Create);

            return adjacentFaces.Any(face => _hatchFaces.Any(hatchFace => hatchFace.Matches(face)));
        }

        private sealed class FaceSignature
        {
            private const double LengthTolerance = 0.000000001;
            private const double RelativeAreaTolerance = 0.000001;
            private readonly double[] _box;
            private readonly double _area;

            private FaceSignature(double[] box, double area)
            {
                _box = box;
                _area = area;
            }

            public static FaceSignature Create(Face2 face)
            {
                return new FaceSignature(face.GetBox() as double[] ?? new double[0], face.GetArea());
            }

            public bool Matches(FaceSignature other)
            {
                // An empty box never matches, and boxes of different lengths cannot be compared
                // element by element.
                if (_box.Length == 0 || _box.Length != other._box.Length)
                {
                    return false;
                }

                // Each box coordinate must agree within LengthTolerance, while the area tolerance
                // is relative to the larger area. For example, 2.0 against 2.000001 differs by
                // 0.000001, which is under the 0.000002 allowed.
                return _box.Zip(other._box, (first, second) => Math.Abs(first - second)).All(delta => delta <= LengthTolerance)
                    && Math.Abs(_area - other._area) <= Math.Max(_area, other._area) * RelativeAreaTolerance;
            }
        }
    }
}
