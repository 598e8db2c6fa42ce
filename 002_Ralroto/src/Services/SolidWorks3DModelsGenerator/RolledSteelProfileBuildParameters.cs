/*
 * Turns catalog profile parameters plus user options into the parameter set used to build a rolled
 * steel CAD profile. Create copies every source value into a new StandardProductParameters, so
 * later changes land only on the copy. It then applies an optional flange slope and root radius,
 * validates each, and fills missing corner radii. A catalog value that is already present cannot
 * be replaced: an option that differs from it throws. The public helpers let callers test and
 * describe the same rules before building.
 */
using System;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RolledSteelProfileBuildParameters
    {
        public static StandardProductParameters Create(StandardProductParameters source,
            StandardProductModelGenerationOptions options)
        {
            if (source == null)
                throw new ArgumentNullException("source",
                    "[STEELBUILD-001] Profile parameters are required.");

            var buildParameters = new StandardProductParameters { Unit = source.Unit };
            foreach (var item in source.Values)
                buildParameters.SetValue(item.Key, item.Value);

            // Each selected value is written before its validation runs, so the check covers the
            // value actually used. Root and toe radii are filled last, and only when they are
            // still blank after that.
            if (options != null && options.ProfileFlangeSlopePercent.HasValue)
                SetSelectedSlope(buildParameters, options.ProfileFlangeSlopePercent.Value);
            // This check runs even with no options. A profile with no parsable
            // flange_slope_percent fails here with STEELBUILD-003, so parallel flanges still need
            // an explicit "0".
            ValidateSlope(buildParameters);
            if (options != null && options.ProfileRootRadius.HasValue)
                SetSelectedRootRadius(buildParameters, options.ProfileRootRadius.Value);
            ValidateRootRadius(buildParameters);
            // A blank root radius on a cold-formed profile throws STEELBUILD-007 even when sharp
            // corners are allowed. A blank toe radius becomes "0" only under
            // AllowSharpProfileCorners.
            SetMissingRadius(buildParameters, "root_radius", options);
            SetMissingRadius(buildParameters, "toe_radius", options);
            return buildParameters;
        }

        /// <summary>
        /// Numeric comparison lets an equal option pass: catalog "8" and option 8.0 are equal
        /// decimals. A catalog slope that does not parse also throws, so an option can never
        /// replace it.
        /// </summary>
        private static void SetSelectedSlope(StandardProductParameters parameters, decimal selectedSlope)
        {
            if (!IsMissing(parameters, "flange_slope_percent"))
            {
                decimal current;
                if (!decimal.TryParse(parameters.GetValue("flange_slope_percent"),
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out current) ||
                    current != selectedSlope)
                    throw new ArgumentException(
                        "[STEELBUILD-006] An exact catalog flange slope cannot be overridden.");
                return;
            }

            parameters.SetValue("flange_slope_percent",
                selectedSlope.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The checks run in order: present values are kept, a cold-formed root radius throws, then
        /// sharp corners must be allowed. Only after all three is the value set to "0".
        /// </summary>
        private static void SetMissingRadius(StandardProductParameters parameters,
            string key, StandardProductModelGenerationOptions options)
        {
            if (!IsMissing(parameters, key))
            {
                return;
            }

            if (key == "root_radius" &&
                RolledSteelProfileGeometry.GetProfileForm(parameters) == RolledSteelProfileForm.ColdFormed)
            {
                throw new ArgumentException("[STEELBUILD-007] Choose an exact inside bend radius for the cold-formed CAD profile.");
            }

            if (options == null || !options.AllowSharpProfileCorners)
            {
                throw new ArgumentException("[STEELBUILD-002] Corner radii are not specified. Provide them or explicitly allow sharp CAD corners.");
            }

            parameters.SetValue(key, "0");
        }

        /// <summary>
        /// Same rule as the slope: an existing catalog radius must parse and equal the chosen one,
        /// otherwise STEELBUILD-009. A blank one takes the option as an invariant-culture string.
        /// </summary>
        private static void SetSelectedRootRadius(StandardProductParameters parameters, decimal radius)
        {
            if (!IsMissing(parameters, "root_radius"))
            {
                decimal current;
                if (!decimal.TryParse(parameters.GetValue("root_radius"),
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out current) ||
                    current != radius)
                    throw new ArgumentException(
                        "[STEELBUILD-009] An exact catalog inside bend radius cannot be overridden.");
                return;
            }

            parameters.SetValue("root_radius",
                radius.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A null parameter set counts as not missing, and a whitespace-only value counts as
        /// missing.
        /// </summary>
        public static bool IsMissing(StandardProductParameters parameters, string key)
        {
            return parameters != null && string.IsNullOrWhiteSpace(parameters.GetValue(key));
        }

        /// <summary>
        /// True only for a cold-formed profile whose catalog gives a maximum radius but no exact
        /// one. This is the case where a user must pick a radius before Create can succeed.
        /// </summary>
        public static bool RequiresRootRadiusSelection(StandardProductParameters parameters)
        {
            return parameters != null &&
                RolledSteelProfileGeometry.GetProfileForm(parameters) == RolledSteelProfileForm.ColdFormed &&
                IsMissing(parameters, "root_radius") && !IsMissing(parameters, "root_radius_max");
        }

        /// <summary>
        /// The maximum is parsed with the invariant culture but shown in millimetres in the current
        /// culture, because the text is for display. The result is empty when there is no parsable
        /// maximum.
        /// </summary>
        public static string GetRootRadiusRangeText(StandardProductParameters parameters)
        {
            decimal maximum;
            if (parameters == null || !decimal.TryParse(parameters.GetValue("root_radius_max"),
                    System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out maximum))
                return "";
            return "Maximum from the standard: " +
                ProductLengthUnits.GetMillimeters(maximum, parameters.Unit)
                    .ToString(System.Globalization.CultureInfo.CurrentCulture) +
                " mm. Choose the radius for this CAD model.";
        }

        /// <summary>
        /// Zero is always accepted once a maximum exists. Example: with root_radius_max "4", a
        /// root_radius of "4" passes, "4.5" or "-1" throws STEELBUILD-010. A blank root_radius is
        /// accepted here and handled later by SetMissingRadius.
        /// </summary>
        public static void ValidateRootRadius(StandardProductParameters parameters)
        {
            if (parameters == null || IsMissing(parameters, "root_radius_max"))
            {
                return;
            }

            decimal maximum;
            if (!decimal.TryParse(parameters.GetValue("root_radius_max"),
                    System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out maximum) || maximum < 0)
                throw new ArgumentException("[STEELBUILD-008] Catalog maximum inside bend radius must be non-negative and numeric.");

            if (IsMissing(parameters, "root_radius"))
                return;

            decimal radius;
            if (!decimal.TryParse(parameters.GetValue("root_radius"),
                    System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out radius) ||
                radius < 0 || radius > maximum)
                throw new ArgumentException("[STEELBUILD-010] Inside bend radius must be between zero and the catalog maximum.");
        }

        /// <summary>
        /// Missing limits are shown with the defaults ValidateSlope applies. Example: min blank and
        /// max "14" give "Permitted range: 0 to 14%.", and a blank max shows "&lt; 100".
        /// </summary>
        public static string GetSlopeRangeText(StandardProductParameters parameters)
        {
            if (parameters == null)
                return "";
            var minimum = parameters.GetValue("flange_slope_min_percent");
            var maximum = parameters.GetValue("flange_slope_max_percent");
            if (string.IsNullOrWhiteSpace(minimum) && string.IsNullOrWhiteSpace(maximum))
                return "";
            return "Permitted range: " + (string.IsNullOrWhiteSpace(minimum) ? "0" : minimum) +
                " to " + (string.IsNullOrWhiteSpace(maximum) ? "< 100" : maximum) + "%.";
        }

        /// <summary>
        /// Parameters must not be null here, unlike the other public helpers. Limits are inclusive,
        /// but 100 % is always rejected. With no max set, the fallback 100 passes the max test, so
        /// slope &gt;= 100m is what stops 100 itself.
        /// </summary>
        public static void ValidateSlope(StandardProductParameters parameters)
        {
            decimal slope;
            if (!decimal.TryParse(parameters.GetValue("flange_slope_percent"),
                    System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out slope))
                throw new ArgumentException("[STEELBUILD-003] Choose an exact flange slope for the CAD profile.");
            var minimum = GetSlopeLimit(parameters, "flange_slope_min_percent", 0m);
            var maximum = GetSlopeLimit(parameters, "flange_slope_max_percent", 100m);
            if (slope < minimum || slope > maximum || slope >= 100m)
                throw new ArgumentException("[STEELBUILD-004] Flange slope is outside the permitted range. " +
                    GetSlopeRangeText(parameters));
        }

        /// <summary>
        /// A blank limit falls back to the given default, while a non-numeric one throws
        /// STEELBUILD-005 instead of being ignored.
        /// </summary>
        private static decimal GetSlopeLimit(StandardProductParameters parameters, string key, decimal fallback)
        {
            var value = parameters.GetValue(key);
            if (string.IsNullOrWhiteSpace(value))
                return fallback;
            decimal number;
            if (!decimal.TryParse(value, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out number))
                throw new ArgumentException("[STEELBUILD-005] Catalog flange slope limit is invalid.");
            return number;
        }
    }
}
