namespace ralroto.Services.SolidWorks3DModelsGenerator;

using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.StandardProducts;

/// <summary>
/// Shared dimension parsing for the standard part generators. Converts the
/// submitted parameter values into SI meters using the parameter unit, so
/// the geometry generators work in one consistent unit system.
/// </summary>
internal static class StandardPartDimensions
{
    /// <summary>
    /// Reads the named dimensions and converts them to meters. Throws, with
    /// a clear message, when a dimension is missing, not a number, or not
    /// positive.
    /// </summary>
    internal static Dictionary<string, double> Read(
        StandardProductParameters parameters,
        params string[] fields)
    {
        if (parameters == null)
        {
            throw new System.ArgumentNullException(
                "parameters",
                "[PARTDIMS-001] Parameters are required.");
        }

        // An empty unit defaults to millimetres, in the same way as StudGeometry.Create.
        string unit =
            string.IsNullOrWhiteSpace(parameters.Unit)
                ? "mm"
                : parameters.Unit;

        // The unit is validated before any field, so a bad unit is reported even when every value
        // is valid.
        ValidateUnit(unit);

        Dictionary<string, double> values =
            new Dictionary<string, double>();

        foreach (string field in fields)
        {
            decimal value;

            // Invariant culture makes "1.5" parse the same on every machine; zero, negative and
            // unparsable values all give the same error.
            if (!decimal.TryParse(
                    parameters.GetValue(field),
                    NumberStyles.Number & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out value) || value <= 0)
            {
                throw new System.ArgumentException(
                    "[PARTDIMS-002] " + field + " must be a positive number.");
            }

            // Add throws on a duplicate field name, so each field may be requested only once.
            values.Add(field, ProductLengthUnits.GetLengthInMeters(value, unit));
        }

        return values;
    }

    /// <summary>
    /// Reads a dimension that may be left empty. Returns null when absent;
    /// otherwise it is read like a required dimension.
    /// </summary>
    internal static double? GetOptional(
        StandardProductParameters parameters,
        string field)
    {
        // A whitespace-only value counts as absent, not as invalid.
        if (string.IsNullOrWhiteSpace(parameters.GetValue(field)))
        {
            return null;
        }

        return Read(parameters, field)[field];
    }

    internal static void ValidateUnit(string unit)
    {
        string value = unit.Trim().ToLowerInvariant();

        if (value != "mm" && value != "cm" && value != "m" &&
            value != "in" && value != "inch")
        {
            throw new System.ArgumentException(
                "[PARTDIMS-003] Supported units are mm, cm, m and in.");
        }
    }

    internal static void Require(bool condition, string message)
    {
        if (!condition)
        {
            throw new System.ArgumentException("[PARTDIMS-004] " + message);
        }
    }

    /// <summary>
    /// Core diameter of the external thread profile: the nominal diameter
    /// less 1.082532 times the pitch.
    /// </summary>
    internal static double GetThreadCore(double diameter, double pitch)
    {
        // Example: M10 with a 1.5 pitch gives 10 - 1.623798 = 8.376202.
        double core = diameter - 1.082532 * pitch;

        Require(core > 0, "Thread diameter and pitch produce an invalid core diameter.");

        return core;
    }
}
