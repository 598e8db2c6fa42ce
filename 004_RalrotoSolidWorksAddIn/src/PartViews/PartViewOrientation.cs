/*
 * Finds the named model view to use as the front view by comparing rotations. The standard front
 * rotation is checked against each named view's rotation in the order GetModelViewNames returns
 * them, and the first match within the tolerance wins. When either lookup yields no array, or no
 * view matches, the built-in name "*Front" is returned.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    /// <summary>
    /// Finds the named model view whose rotation matches the standard front orientation.
    /// </summary>
    internal static class PartViewOrientation
    {
        public static string GetFrontViewName(ModelDoc2 model)
        {
            var standardFront = model.GetStandardViewRotation(
                (int)swStandardViews_e.swFrontView) as double[];
            if (standardFront == null || !(model.GetModelViewNames() is Array names))
            {
                return "*Front";
            }

            foreach (object item in names)
            {
                string name = Convert.ToString(item);
                // A view whose rotation is not a double array becomes null, and IsSameRotation
                // rejects it.
                var rotation = model.Extension.GetNamedViewRotation(name) as double[];
                if (IsSameRotation(standardFront, rotation))
                {
                    return name;
                }
            }

            return "*Front";
        }

        private static bool IsSameRotation(double[] first, double[] second)
        {
            // Only the first nine values (the 3x3 rotation) are compared, so longer arrays are
            // accepted and shorter ones never match.
            if (first == null || second == null || first.Length < 9 || second.Length < 9)
            {
                return false;
            }

            for (int index = 0; index < 9; index++)
            {
                // A NaN or infinite value counts as a mismatch. Otherwise values match within
                // 0.000001, so 0.7071068 and 0.7071064 (a difference of 0.0000004) are equal.
                if (!SheetRegion.IsFinite(first[index]) || !SheetRegion.IsFinite(second[index]) ||
                    Math.Abs(first[index] - second[index]) > 0.000001)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
