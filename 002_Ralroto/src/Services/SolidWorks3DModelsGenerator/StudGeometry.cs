namespace ralroto.Services.SolidWorks3DModelsGenerator;

using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.StandardProducts;

/// <summary>
/// Validated stud dimensions for the fastener models. A "full" stud is
/// threaded over its whole length (DIN 976-1); a "double_ended" stud keeps a
/// plain unthreaded shank between two threaded ends of lengths b1 and b2
/// (DIN 6379). Dimensions are converted to SI meters.
/// </summary>
internal sealed class StudGeometry
{
    /// <summary>
    /// Lengths are in metres, so this allows a 1 nm mismatch for unit-conversion rounding when
    /// lengths are compared for equality.
    /// </summary>
    private const double LengthTolerance = 0.000000001;
    // End-face chamfer angle: 45 degrees.
    internal const double EndChamferAngleDegrees = 45.0;

    internal const string FullThreadType = "full";
    internal const string DoubleEndedThreadType = "double_ended";
    // End finish per the DIN 976-1 / DIN 6379 designations: "RL" as-rolled
    // (square) ends, "CH" chamfered ends. Empty defaults to chamfered ends.
    internal const string RolledEndType = "RL";
    internal const string ChamferedEndType = "CH";

    public double ThreadDiameter
    {
        get;
        private set;
    }

    public double ThreadPitch
    {
        get;
        private set;
    }

    public double Length
    {
        get;
        private set;
    }

    public bool IsFullyThreaded
    {
        get;
        private set;
    }

    public bool HasChamferedEnds
    {
        get;
        private set;
    }

    public double FirstThreadLength
    {
        get;
        private set;
    }

    public double SecondThreadLength
    {
        get;
        private set;
    }

    public string ThreadCallout
    {
        get;
        private set;
    }

    public double Radius
    {
        get
        {
            return ThreadDiameter / 2.0;
        }
    }

    /// <summary>Thread minor (root) diameter.</summary>
    public double MinorDiameter
    {
        get
        {
            return MetricThread.GetRootDiameter(ThreadDiameter, ThreadPitch);
        }
    }

    /// <summary>
    /// Radius of the end face at both ends: half the thread minor diameter
    /// while the end chamfers exist, the full radius otherwise.
    /// </summary>
    public double EndFaceRadius
    {
        get
        {
            // With a 1.5 pitch on M10 the end face takes half the minor diameter; rolled ends keep
            // the full radius, which makes ChamferLength zero.
            return HasChamferedEnds ? MinorDiameter / 2.0 : Radius;
        }
    }

    /// <summary>Axial extent of one end chamfer, where it meets the end face.</summary>
    public double ChamferLength
    {
        get
        {
            // At 45 degrees tan = 1, so the axial length equals the radial depth: (Radius -
            // EndFaceRadius).
            return (Radius - EndFaceRadius) /
                Math.Tan(EndChamferAngleDegrees * Math.PI / 180.0);
        }
    }

    /// <summary>
    /// The points run start face, cylinder, end face and then back along the axis; StudProfile
    /// depends on this side order.
    /// </summary>
    public double[][] GetProfilePoints()
    {
        double half = Length / 2.0;

        return new double[][]
        {
            new double[] { -half, 0.0 },
            new double[] { -half, Radius },
            new double[] { half, Radius },
            new double[] { half, 0.0 }
        };
    }

    /// <summary>
    /// Axial extents that are cosmetically threaded: the whole length for a
    /// fully threaded stud, otherwise the two end regions of lengths b1 and
    /// b2.
    /// </summary>
    public IList<StudThreadRegion> GetThreadRegions()
    {
        if (IsFullyThreaded)
        {
            return new StudThreadRegion[]
            {
                new StudThreadRegion(false, Length, "ThreadCosmetic")
            };
        }

        // b1 starts at the negative end and b2 at the positive end.
        return new StudThreadRegion[]
        {
            new StudThreadRegion(true, FirstThreadLength, "Thread1Cosmetic"),
            new StudThreadRegion(false, SecondThreadLength, "Thread2Cosmetic")
        };
    }

    // Three points of one end triangle (cylinder side, end-face side and the
    // chamfer slope between them), all with y >= 0 for the front-plane
    // revolve cut.
    public double[][] GetEndChamferPoints(bool atNegativeEnd)
    {
        double sign = atNegativeEnd ? -1.0 : 1.0;
        double half = Length / 2.0;

        // Example: Length 0.1, ChamferLength 0.001 and atNegativeEnd give x = -0.049 and -0.05.
        return new double[][]
        {
            new double[] { sign * (half - ChamferLength), Radius },
            new double[] { sign * half, Radius },
            new double[] { sign * half, EndFaceRadius }
        };
    }

    public static StudGeometry Create(StandardProductParameters parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(
                "parameters",
                "[STUDGEOM-001] Stud parameters are not provided.");
        }

        string unit = string.IsNullOrWhiteSpace(parameters.Unit)
            ? "mm"
            : parameters.Unit;

        StudGeometry geometry = new StudGeometry();
        geometry.ThreadDiameter = GetRequiredLength(
            parameters, "thread_diameter", unit, 2);
        geometry.ThreadPitch = GetRequiredLength(
            parameters, "thread_pitch", unit, 3);
        geometry.Length = GetRequiredLength(
            parameters, "stud_length", unit, 4);
        // Both type fields are parsed before the lengths because SetThreadLengths and Validate
        // depend on IsFullyThreaded and HasChamferedEnds.
        geometry.IsFullyThreaded = IsFullThreadType(parameters.GetValue("thread_type"));
        geometry.HasChamferedEnds = IsChamferedEndType(parameters.GetValue("stud_end_type"));
        geometry.ThreadCallout = MetricThread.GetCalloutText(parameters, unit);
        geometry.SetThreadLengths(
            GetOptionalLength(parameters, "thread_length_1", unit),
            GetOptionalLength(parameters, "thread_length_2", unit));
        // The shank check needs ThreadDiameter, so it runs after the required lengths are read.
        geometry.ValidateShankDiameter(GetOptionalLength(parameters, "shank_diameter", unit));
        // Validate runs last because ChamferLength and the thread-region checks use every field
        // set above.
        geometry.Validate();

        return geometry;
    }

    private static bool IsFullThreadType(string threadType)
    {
        string normalized = (threadType ?? "").Trim();

        if (string.Equals(normalized, FullThreadType, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(normalized, DoubleEndedThreadType, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        throw new ArgumentException(
            "[STUDGEOM-005] thread_type must be full (thread over the whole length, DIN 976-1) or double_ended (two threaded ends, DIN 6379).");
    }

    // End finish designation: RL = as-rolled, CH = chamfered. Empty defaults
    // to chamfered, the common case for studs.
    private static bool IsChamferedEndType(string endType)
    {
        string normalized = (endType ?? "").Trim();

        if (normalized.Length == 0 ||
            string.Equals(normalized, ChamferedEndType, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(normalized, RolledEndType, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        throw new ArgumentException(
            "[STUDGEOM-006] stud_end_type must be RL (flat as-rolled ends) or CH (chamfered ends); leave it empty for chamfered ends.");
    }

    private static double GetRequiredLength(
        StandardProductParameters parameters,
        string key,
        string unit,
        int errorNumber)
    {
        string errorCode = "[STUDGEOM-" +
            errorNumber.ToString("000", CultureInfo.InvariantCulture) +
            "]";

        return ProductLengthUnits.GetRequiredLength(
            parameters,
            key,
            unit,
            errorCode + " " + key + " is required.");
    }

    // Optional lengths: empty means absent; otherwise a number converted
    // like every other dimension.
    private static double? GetOptionalLength(
        StandardProductParameters parameters,
        string key,
        string unit)
    {
        // GetValue is dereferenced directly here, so it must return a non-null string for absent
        // keys.
        string raw = parameters.GetValue(key).Trim();

        if (raw.Length == 0)
        {
            return null;
        }

        decimal value;

        // NumberStyles.Any also accepts signs and exponents; zero and negative values are not
        // rejected here, although Validate later rejects thread lengths shorter than the chamfer.
        if (!decimal.TryParse(
                raw,
                NumberStyles.Any & ~NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out value))
        {
            throw new ArgumentException("[STUDGEOM-007] " + key + " must be a number.");
        }

        return ProductLengthUnits.GetLengthInMeters(value, unit);
    }

    private void SetThreadLengths(double? first, double? second)
    {
        if (IsFullyThreaded)
        {
            // For a full stud, b1 may only repeat stud_length; it is not stored, because the
            // region uses Length.
            if (first.HasValue && Math.Abs(first.Value - Length) > LengthTolerance)
            {
                throw new ArgumentException(
                    "[STUDGEOM-008] A fully threaded stud is threaded over its whole length: leave thread_length_1 empty or equal to stud_length.");
            }

            if (second.HasValue)
            {
                throw new ArgumentException(
                    "[STUDGEOM-009] A fully threaded stud has no second thread length: leave thread_length_2 empty.");
            }

            return;
        }

        if (!first.HasValue || !second.HasValue)
        {
            throw new ArgumentException(
                "[STUDGEOM-010] A double_ended stud needs both thread lengths: thread_length_1 (b1) and thread_length_2 (b2).");
        }

        FirstThreadLength = first.Value;
        SecondThreadLength = second.Value;
    }

    private void ValidateShankDiameter(double? shankDiameter)
    {
        // Reduced-shank studs are not modelled: everything that is not thread
        // runs at the full nominal diameter, so an explicit shank_diameter may
        // only confirm that. Leave the field empty for such studs.
        if (shankDiameter.HasValue && Math.Abs(shankDiameter.Value - ThreadDiameter) > LengthTolerance)
        {
            throw new ArgumentException(
                "[STUDGEOM-011] Studs with a reduced shank are not supported: the plain shank is modelled with the nominal thread diameter, so leave shank_diameter empty or equal to thread_diameter.");
        }
    }

    private void Validate()
    {
        if (ThreadDiameter <= 0.0 || ThreadPitch <= 0.0 || Length <= 0.0)
        {
            throw new ArgumentException(
                "[STUDGEOM-012] Thread diameter, thread pitch and stud length must be greater than zero.");
        }

        if (MinorDiameter <= 0.0)
        {
            throw new ArgumentException(
                "[STUDGEOM-013] The thread pitch is too large for the thread diameter: no thread minor diameter remains.");
        }

        // Two chamfers taking up the whole length would leave no cylinder between them for the end
        // triangles.
        if (2.0 * ChamferLength >= Length)
        {
            throw new ArgumentException(
                "[STUDGEOM-014] The stud is too short for its two end chamfers.");
        }

        if (!IsFullyThreaded)
        {
            ValidateThreadLengths();
        }
    }

    private void ValidateThreadLengths()
    {
        // A thread region shorter than the chamfer would lie entirely inside the cut end.
        if (FirstThreadLength <= ChamferLength || SecondThreadLength <= ChamferLength)
        {
            throw new ArgumentException(
                "[STUDGEOM-015] Thread lengths b1 and b2 must be longer than the end chamfer.");
        }

        // The two threaded ends must fit within the stud length.
        if (FirstThreadLength + SecondThreadLength > Length + LengthTolerance)
        {
            throw new ArgumentException(
                "[STUDGEOM-016] Thread lengths b1 and b2 together must not exceed the stud length.");
        }
    }
}

/// <summary>
/// An axial stretch of a stud that is cosmetically threaded.
/// </summary>
internal sealed class StudThreadRegion
{
    public StudThreadRegion(bool startsAtNegativeEnd, double length, string featureName)
    {
        StartsAtNegativeEnd = startsAtNegativeEnd;
        Length = length;
        FeatureName = featureName;
    }

    public bool StartsAtNegativeEnd
    {
        get;
        private set;
    }

    public double Length
    {
        get;
        private set;
    }

    public string FeatureName
    {
        get;
        private set;
    }
}
