// Shared argument reading and report types of the modeling tools.

using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    // Reads SolidWorks JSON arguments the way the model writes them. A point
    // is an array of JSON numbers; every value is validated against the
    // documented range before it is used.
    //
    // SolidWorks works internally in meters and radians. Convert at the
    // boundary with ToMeters, ToRadians and their inverses.
    internal static class ModelingArgumentReader
    {
        // 100 m already exceeds any real milling part by three orders of
        // magnitude.
        public const double MillimetersPerMeter = 1000.0;
        /// <summary>
        /// Upper bound for every length and for each coordinate's absolute value, in millimeters:
        /// 100000 mm is 100 m.
        /// </summary>
        public const double MaximumLengthMm = 100000.0;

        // action is required by every tool and decides which arguments are read
        // afterwards. An unrecognized word returns its spelling because the
        // model picked it and may read its own error.
        public static bool TryGetAction<T>(
            Dictionary<string, object> data,
            IDictionary<string, T> names,
            out T action,
            out string error)
        {
            // Trimmed before lookup, so " create " matches. The lookup is exact otherwise, and
            // with an ordinal dictionary "Create" is refused.
            string name = JsonObjectReader.GetString(data, "action").Trim();
            if (names.TryGetValue(name, out action))
            {
                error = "";
                return true;
            }

            // The refused word and every supported word go back to the model, so it can correct
            // its own call.
            error = "Argument 'action' does not support value '" + name + "'."
                + " Supported values: " + string.Join(", ", GetKeys(names)) + ".";
            return false;
        }

        // The word that names an action, or "" when none does.
        public static string GetActionName<T>(IDictionary<string, T> names, T action)
        {
            foreach (KeyValuePair<string, T> pair in names)
            {
                // The first key that maps to the action wins. Two names for one action would
                // always report the earlier one in the dictionary's enumeration order.
                if (EqualityComparer<T>.Default.Equals(pair.Value, action))
                {
                    return pair.Key;
                }
            }
            return "";
        }

        // An optional choice word with a default.
        public static bool TryGetOption<T>(
            Dictionary<string, object> data,
            string key,
            IDictionary<string, T> names,
            T defaultValue,
            out T option,
            out string error)
        {
            error = "";
            option = defaultValue;

            string word = JsonObjectReader.GetString(data, key).Trim();
            // A blank or absent word keeps the default and succeeds. TryGetValue overwrites option
            // even when it fails, which is why the default is set again below.
            if (word.Length == 0 || names.TryGetValue(word, out option))
            {
                return true;
            }

            // Restores the default after the failed TryGetValue put default(T) into option.
            option = defaultValue;
            error = "Argument '" + key + "' does not support value '" + word + "'."
                + " Supported values: " + string.Join(", ", GetKeys(names)) + ".";
            return false;
        }

        private static string[] GetKeys<T>(IDictionary<string, T> names)
        {
            string[] keys = new string[names.Count];
            names.Keys.CopyTo(keys, 0);
            return keys;
        }

        // A strictly positive distance or thickness. Required argument is
        // checked first: extruding by "nothing" is not the same thing as a
        // wrong number of millimeters.
        public static bool TryGetPositiveLength(
            Dictionary<string, object> data,
            string key,
            bool isRequired,
            out double? lengthMm,
            out string error)
        {
            error = "";
            lengthMm = null;

            // An absent key is told apart from a present but bad value. A required argument that
            // is missing gets its own message instead of the range message.
            if (!JsonObjectReader.HasValue(data, key))
            {
                if (isRequired)
                {
                    error = "Argument '" + key + "' is required.";
                    return false;
                }
                return true;
            }

            double? value = JsonObjectReader.GetNullableDouble(data, key);
            // Zero and negative values are refused, as are non-numbers (no value) and anything
            // over 100000 mm. Exactly 100000 is accepted.
            if (value.HasValue && value.Value > 0.0 && value.Value <= MaximumLengthMm)
            {
                lengthMm = value;
                return true;
            }

            error = "Argument '" + key + "' must be a number of millimeters"
                + " greater than 0 and not greater than "
                + MaximumLengthMm.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        // A draft or revolve angle in degrees, absent if not sent.
        public static bool TryGetAngle(
            Dictionary<string, object> data,
            string key,
            double minimum,
            double maximum,
            out double? angleDegrees,
            out string error)
        {
            error = "";
            angleDegrees = null;

            // An absent angle succeeds with null. The caller supplies the default and the allowed
            // range per feature, and both bounds are inclusive.
            if (!JsonObjectReader.HasValue(data, key))
            {
                return true;
            }

            double? value = JsonObjectReader.GetNullableDouble(data, key);
            if (value.HasValue && value.Value >= minimum && value.Value <= maximum)
            {
                angleDegrees = value;
                return true;
            }

            error = "Argument '" + key + "' must be a number of degrees from "
                + FormatNumber(minimum) + " to " + FormatNumber(maximum) + ".";
            return false;
        }

        // "45", "2", "0.5": for error messages only, never for an identifier.
        public static string FormatNumber(double value)
        {
            // Up to four decimals with trailing zeros dropped, so 0.5 prints as "0.5" and 45.0 as
            // "45", always with a '.' separator.
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        // A point as the model writes it: [x, y, z] in millimeters. The length
        // must match `dimension` exactly, because a missing z silently becomes
        // the origin and a forgotten minus sign moves the whole feature.
        public static bool TryReadPoint(
            object value,
            int dimension,
            string name,
            out double[] point,
            out string error)
        {
            point = null;

            object[] items = value as object[];
            // A non-array, a missing z or an extra coordinate is refused here, before any
            // coordinate is read.
            if (items == null || items.Length != dimension)
            {
                error = "Argument '" + name + "' must be an array of " + dimension
                    + " numbers in millimeters.";
                return false;
            }

            double[] coordinates = new double[dimension];
            for (int index = 0; index < dimension; index++)
            {
                // The first bad coordinate ends the read, and point stays null.
                if (!TryReadCoordinate(items[index], out coordinates[index]))
                {
                    error = "Argument '" + name + "' must contain only finite numbers not"
                        + " greater than " + FormatNumber(MaximumLengthMm)
                        + " by absolute value.";
                    return false;
                }
            }

            error = "";
            point = coordinates;
            return true;
        }

        // A point argument that may be absent. Null with no error means absent,
        // which is the normal path for plane and face references.
        public static bool TryGetPoint(
            Dictionary<string, object> data,
            string key,
            int dimension,
            out double[] point,
            out string error)
        {
            // An absent key and a JSON null both count as "not given" and succeed with a null
            // point.
            if (data == null || !data.TryGetValue(key, out object value) || value == null)
            {
                point = null;
                error = "";
                return true;
            }

            return TryReadPoint(value, dimension, key, out point, out error);
        }

        // A list of points, each read with the same strict rules.
        public static bool TryGetPointList(
            Dictionary<string, object> data,
            string key,
            int dimension,
            out List<double[]> points,
            out string error)
        {
            // Never null on return. Absent or null input leaves it empty with success.
            points = new List<double[]>();
            error = "";

            if (data == null || !data.TryGetValue(key, out object value) || value == null)
            {
                return true;
            }

            object[] items = value as object[];
            if (items == null)
            {
                error = "Argument '" + key + "' must be an array of points.";
                return false;
            }

            for (int index = 0; index < items.Length; index++)
            {
                double[] point;
                // The index goes into the argument name, e.g. "points[2]", so the model's error
                // message points at the failing element.
                string path = key + "[" + index.ToString(CultureInfo.InvariantCulture) + "]";
                // A single bad point fails the whole list. The points added so far stay in the
                // list, but the call returns false.
                if (!TryReadPoint(items[index], dimension, path, out point, out error))
                {
                    return false;
                }
                points.Add(point);
            }

            return true;
        }

        // A JSON number, parsed invariantly. Strings and booleans are refused,
        // as are NaN, infinities and values beyond MaximumLengthMm.
        private static bool TryReadCoordinate(object value, out double coordinate)
        {
            coordinate = 0.0;
            // Strings are refused even when they look like numbers, so "5" in quotes is an error
            // rather than a coordinate. Booleans are refused as well.
            if (value == null || value is string || value is bool)
            {
                return false;
            }

            double number;
            // Converted through invariant text so that every numeric type the JSON reader may
            // produce is parsed the same way, regardless of the machine's culture.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number)
                || double.IsNaN(number) || double.IsInfinity(number)
                || Math.Abs(number) > MaximumLengthMm)
            {
                return false;
            }

            coordinate = number;
            return true;
        }

        // Part paths or feature names, in the model's order, without empty rows.
        public static List<string> GetNameList(Dictionary<string, object> data, string key)
        {
            List<string> names = new List<string>();
            foreach (string name in JsonObjectReader.GetStringList(data, key))
            {
                // Trimming happens before the duplicate check, so "Sketch1" and " Sketch1 " count
                // as one name. The first occurrence keeps its position.
                string trimmed = (name ?? "").Trim();
                if (trimmed.Length > 0 && !names.Contains(trimmed))
                {
                    names.Add(trimmed);
                }
            }
            return names;
        }

        // SolidWorks meters <-> the millimeters of arguments and reports.
        public static double ToMeters(double millimeters)
        {
            // 25 mm becomes 0.025 m. This is not rounded, so the full input precision reaches
            // SolidWorks.
            return millimeters / MillimetersPerMeter;
        }

        public static double[] ToMeters(double[] millimeters)
        {
            if (millimeters == null)
            {
                return null;
            }

            double[] result = new double[millimeters.Length];
            for (int i = 0; i < millimeters.Length; i++)
            {
                result[i] = ToMeters(millimeters[i]);
            }
            return result;
        }

        public static double ToMillimeters(double meters)
        {
            // Rounded to 4 decimals for reporting: 0.0250000001 m becomes 25 mm. This output is
            // not meant to be fed back through ToMeters as a precise value.
            return Math.Round(meters * MillimetersPerMeter, 4);
        }

        public static double[] ToMillimeters(double[] meters)
        {
            if (meters == null)
            {
                return null;
            }

            double[] result = new double[meters.Length];
            for (int i = 0; i < meters.Length; i++)
            {
                result[i] = ToMillimeters(meters[i]);
            }
            return result;
        }

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double ToDegrees(double radians)
        {
            // Also rounded to 4 decimals, so Math.PI / 4 reports as 45.
            return Math.Round(radians * 180.0 / Math.PI, 4);
        }
    }

    // Where a sketch or a drawing view starts: one of the three standard
    // planes or a reference plane the model names, or a point on a planar
    // face it already reported. At most one of the two ways may be given.
    internal sealed class PlanarReference
    {
        public const string PlaneArgument = "plane";
        public const string FacePointArgument = "face_point_mm";

        // Keywords for the three standard reference planes.
        public const string FrontPlaneKeyword = "front";
        public const string TopPlaneKeyword = "top";
        public const string RightPlaneKeyword = "right";

        private PlanarReference()
        {
            PlaneName = "";
        }

        // "" when the model gave a face point instead.
        public string PlaneName { get; private set; }

        // null when a standard or reference plane was named instead.
        public double[] FacePointMm { get; private set; }

        public bool IsFace
        {
            get { return FacePointMm != null; }
        }

        public int StandardPlaneIndex
        {
            get { return GetStandardPlaneIndex(PlaneName); }
        }

        public static string[] GetStandardPlaneKeywords()
        {
            return new string[]
            {
                FrontPlaneKeyword,
                TopPlaneKeyword,
                RightPlaneKeyword
            };
        }

        // Both arguments absent is an error only when isRequired is set;
        // otherwise it succeeds with no reference.
        public static bool TryCreate(
            Dictionary<string, object> data,
            bool isRequired,
            out PlanarReference reference,
            out string error)
        {
            reference = null;

            // Read before the mutual-exclusion check. A face point that fails to parse is reported
            // even when a plane was also given.
            string plane = JsonObjectReader.GetString(data, PlaneArgument).Trim();
            double[] point;
            if (!ModelingArgumentReader.TryGetPoint(
                data,
                FacePointArgument,
                3,
                out point,
                out error))
            {
                return false;
            }

            // Sending both is an error rather than a silent choice, because the two could name
            // different planes.
            if (plane.Length > 0 && point != null)
            {
                error = "Pass either 'plane' or 'face_point_mm', not both.";
                return false;
            }

            if (plane.Length == 0 && point == null)
            {
                // The error is empty when the reference is optional, so a false return here always
                // carries a message.
                error = isRequired ? GetMissingReferenceError() : "";
                return !isRequired;
            }

            // Exactly one of PlaneName and FacePointMm is set. IsFace and StandardPlaneIndex
            // depend on that.
            reference = new PlanarReference
            {
                PlaneName = plane,
                FacePointMm = point
            };
            return true;
        }

        private static string GetMissingReferenceError()
        {
            return "Pass 'plane' (" + FrontPlaneKeyword + ", " + TopPlaneKeyword + ", "
                + RightPlaneKeyword + " or the name of a reference plane) or 'face_point_mm'"
                + " (a point on a planar face of the part).";
        }

        private static int GetStandardPlaneIndex(string name)
        {
            string[] keywords = GetStandardPlaneKeywords();
            for (int index = 0; index < keywords.Length; index++)
            {
                // Case-insensitive, so "Front" is a standard plane. The index follows the order
                // front, top, right, and -1 means a reference plane name.
                if (string.Equals(keywords[index], name, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
            }
            return -1;
        }
    }

    internal sealed class ModelingFeatureInfo
    {
        public ModelingFeatureInfo()
        {
            Name = "";
            TypeName = "";
            ErrorName = "";
        }

        public string Name { get; set; }
        public string TypeName { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorName { get; set; }
        public bool IsWarning { get; set; }
        public bool IsSuppressed { get; set; }
    }

    // An axis-aligned box in millimeters. Sizes are derived, never stored,
    // so the three values cannot disagree with each other.
    internal sealed class ModelingBox
    {
        public ModelingBox(double[] minimumMm, double[] maximumMm)
        {
            MinimumMm = minimumMm;
            MaximumMm = maximumMm;
        }

        public double[] MinimumMm { get; private set; }
        public double[] MaximumMm { get; private set; }

        public double[] GetSizeMm()
        {
            double[] size = new double[3];
            for (int axis = 0; axis < 3; axis++)
            {
                // Size per axis is max minus min, rounded to 4 decimals: min 0 and max 12.5 give
                // 12.5. Both arrays must have at least three values.
                size[axis] = Math.Round(MaximumMm[axis] - MinimumMm[axis], 4);
            }
            return size;
        }
    }

    // What the model needs to know about a part to build on it: what is in
    // it and how much space it occupies.
    internal sealed class PartGeometrySummary
    {
        public PartGeometrySummary()
        {
            BodyNames = new List<string>();
        }

        public int SolidBodyCount { get; set; }
        public int SheetBodyCount { get; set; }

        public List<string> BodyNames { get; private set; }

        public ModelingBox BoundingBox { get; set; }
    }

    internal sealed class ModelingFeatureReport
    {
        public ModelingFeatureReport()
        {
            Action = "";
            DocumentName = "";
            DocumentPath = "";
            Warnings = new List<string>();
        }

        public string Action { get; set; }
        public string DocumentName { get; set; }
        public string DocumentPath { get; set; }
        public ModelingFeatureInfo Feature { get; set; }
        public PartGeometrySummary Geometry { get; set; }
        public List<string> Warnings { get; private set; }
    }
}
