/*
 * Chooses which two planar faces of a body, taken as tube walls, serve as front and top. The
 * largest planar face and the largest face roughly perpendicular to it form the wall pair. The
 * cross product of their normals gives the tube axis, and each wall's vertical direction is the
 * axis crossed with its normal. The wall whose vertical direction sees more area from cut faces,
 * meaning faces that tilt toward the axis, becomes front and the other becomes top. Vector3
 * supplies the immutable vector maths.
 */
using System;

using SolidWorks.Interop.sldworks;

using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn
{
    internal static class TubeOrientationAnalyzer
    {
        /// <summary>
        /// For unit normals, |dot| ≤ 0.25 means an angle of at least about 75.5 degrees, so walls
        /// that are only nearly perpendicular still count.
        /// </summary>
        private const double PerpendicularDotLimit = 0.25;
        /// <summary>
        /// A face counts as a cut face when its normal's |dot| with the axis is at least 0.12, that
        /// is, within about 83 degrees of the axis for unit normals. Side walls, whose normals are
        /// square to the axis, are left out.
        /// </summary>
        private const double CutAxisDotMinimum = 0.12;
        /// <summary>
        /// Example: a widest wall of area 1000 needs a cross wall of at least 80, or no orientation
        /// is returned.
        /// </summary>
        private const double CrossWallMinimumAreaRatio = 0.08;

        public static bool TryGetOrientation(
            Body2 body,
            out Face2 frontFace,
            out Face2 topFace)
        {
            frontFace = null;
            topFace = null;

            List<PlanarFace> faces = PlanarFaceReader.GetPlanarFaces(body);
            // Fewer than two planar faces cannot form a wall pair.
            if (faces.Count < 2)
            {
                return false;
            }

            // faces is non-empty here, so widestWall is never null.
            PlanarFace widestWall = GetLargestFace(faces);
            PlanarFace crossWall = GetLargestPerpendicularFace(faces, widestWall);
            if (crossWall == null)
            {
                return false;
            }

            if (crossWall.Area < widestWall.Area * CrossWallMinimumAreaRatio)
            {
                return false;
            }

            return TryGetBestWallPair(
                faces,
                widestWall,
                crossWall,
                out frontFace,
                out topFace);
        }

        private static bool TryGetBestWallPair(
            List<PlanarFace> faces,
            PlanarFace widestWall,
            PlanarFace crossWall,
            out Face2 frontFace,
            out Face2 topFace)
        {
            frontFace = null;
            topFace = null;

            Vector3 axis;
            if (!TryGetAxis(widestWall, crossWall, out axis))
            {
                return false;
            }

            Vector3 widestVerticalCandidate;
            if (!TryGetVertical(axis, widestWall, out widestVerticalCandidate))
            {
                return false;
            }

            Vector3 crossVerticalCandidate;
            if (!TryGetVertical(axis, crossWall, out crossVerticalCandidate))
            {
                return false;
            }

            // Example: straight square ends have normals along the axis, so both verticals give
            // |dot| 0 and both scores are 0; the >= tie then makes the widest wall the front.
            double widestScore = GetCutVisibilityScore(faces, axis, widestVerticalCandidate);
            double crossScore = GetCutVisibilityScore(faces, axis, crossVerticalCandidate);
            bool widestIsFront = widestScore >= crossScore;

            frontFace = widestIsFront ? widestWall.Face : crossWall.Face;
            topFace = widestIsFront ? crossWall.Face : widestWall.Face;
            return true;
        }

        /// <summary>
        /// Fails only when the two normals are parallel or zero, because the cross product is then
        /// shorter than MinimumLength.
        /// </summary>
        private static bool TryGetAxis(
            PlanarFace widestWall,
            PlanarFace crossWall,
            out Vector3 axis)
        {
            Vector3 crossProduct = Vector3.GetCrossProduct(
                widestWall.Normal,
                crossWall.Normal);
            return crossProduct.TryGetNormalized(out axis);
        }

        /// <summary>
        /// axis × normal lies in the wall's plane and is square to the axis, so it is the
        /// across-the-wall direction seen when looking at that wall.
        /// </summary>
        private static bool TryGetVertical(
            Vector3 axis,
            PlanarFace wall,
            out Vector3 vertical)
        {
            Vector3 crossProduct = Vector3.GetCrossProduct(axis, wall.Normal);
            return crossProduct.TryGetNormalized(out vertical);
        }

        /// <summary>
        /// Sums area × |normal·vertical| over cut faces only; for example, a cut face of area 50
        /// whose normal has |dot| 0.6 with vertical adds 30.
        /// </summary>
        private static double GetCutVisibilityScore(
            List<PlanarFace> faces,
            Vector3 axis,
            Vector3 vertical)
        {
            double score = 0;

            foreach (PlanarFace face in faces)
            {
                if (Math.Abs(Vector3.GetDotProduct(face.Normal, axis)) >= CutAxisDotMinimum)
                {
                    score += face.Area * Math.Abs(Vector3.GetDotProduct(face.Normal, vertical));
                }
            }

            return score;
        }

        private static PlanarFace GetLargestFace(List<PlanarFace> faces)
        {
            PlanarFace largestFace = null;

            foreach (PlanarFace face in faces)
            {
                // Strict > keeps the first face when areas are equal.
                if (largestFace == null || face.Area > largestFace.Area)
                {
                    largestFace = face;
                }
            }

            return largestFace;
        }

        private static PlanarFace GetLargestPerpendicularFace(
            List<PlanarFace> faces,
            PlanarFace referenceFace)
        {
            PlanarFace largestFace = null;

            foreach (PlanarFace face in faces)
            {
                // The reference face itself is skipped by reference identity; null is returned
                // when no other face passes.
                bool isPerpendicular = !ReferenceEquals(face, referenceFace)
                    && Math.Abs(Vector3.GetDotProduct(referenceFace.Normal, face.Normal)) <= PerpendicularDotLimit;
                if (!isPerpendicular)
                {
                    continue;
                }

                if (largestFace == null || face.Area > largestFace.Area)
                {
                    largestFace = face;
                }
            }

            return largestFace;
        }
    }

    internal struct Vector3
    {
        /// <summary>
        /// Vectors shorter than this cannot be normalised; TryGetNormalized then gives the zero
        /// vector and false.
        /// </summary>
        private const double MinimumLength = 0.0000000001;

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double GetLength()
        {
            return Math.Sqrt((X * X) + (Y * Y) + (Z * Z));
        }

        public bool TryGetNormalized(out Vector3 unitVector)
        {
            double length = GetLength();
            if (length < MinimumLength)
            {
                unitVector = default(Vector3);
                return false;
            }

            unitVector = new Vector3(X / length, Y / length, Z / length);
            return true;
        }

        public static Vector3 GetSum(Vector3 first, Vector3 second)
        {
            return new Vector3(first.X + second.X, first.Y + second.Y, first.Z + second.Z);
        }

        public static Vector3 GetDifference(Vector3 first, Vector3 second)
        {
            return new Vector3(first.X - second.X, first.Y - second.Y, first.Z - second.Z);
        }

        public static Vector3 GetScaled(Vector3 vector, double factor)
        {
            return new Vector3(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }

        public static double GetDotProduct(Vector3 first, Vector3 second)
        {
            return (first.X * second.X) + (first.Y * second.Y) + (first.Z * second.Z);
        }

        /// <summary>
        /// Right-handed cross product: (1,0,0) × (0,1,0) = (0,0,1). Its length is zero for parallel
        /// inputs.
        /// </summary>
        public static Vector3 GetCrossProduct(Vector3 first, Vector3 second)
        {
            return new Vector3(
                (first.Y * second.Z) - (first.Z * second.Y),
                (first.Z * second.X) - (first.X * second.Z),
                (first.X * second.Y) - (first.Y * second.X));
        }
    }
}
