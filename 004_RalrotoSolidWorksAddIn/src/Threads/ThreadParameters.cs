/*
 * Builds an immutable thread description from user inputs, or from a standard size's profile,
 * pitch and designation when one is given. From it the class derives the diameters, lengths and
 * contour used to create the thread. The constructor scales the profile and undercut diameter by
 * the shrinkage factor and adds the radial allowance into the reference diameter, which the other
 * diameters are measured from. The boolean properties decide which steps are needed: cutting the
 * blank, a chamfer, a start cut. IsValid checks inputs in a fixed order and reports only the first
 * failure.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Describes the thread to create on one body face.
    /// </summary>
    internal sealed class ThreadParameters
    {
        private const double MinimumValue = 0.000000001;

        public ThreadParameters(ThreadProfileKind profileKind, ThreadProfileGeometry profile, string designation,
                                double blankDiameter, double length, double chamferSize,
                                bool isInternal, bool isCut, bool isLeftHand,
                                bool isReversed, double shrinkagePercent,
                                ThreadSize standardSize = null, double radialAllowance = 0.0,
                                ThreadUndercut undercut = null, bool isFullLength = false)
        {
            // A standard size replaces the profile, kind and designation arguments, and the
            // profile argument is then ignored.
            var nominalProfile = GetNominalProfile(profile, standardSize, isInternal);
            var scaleFactor = ThreadShrinkage.GetScaleFactor(shrinkagePercent);
            ProfileKind = standardSize == null ? profileKind : standardSize.Profile;
            Profile = nominalProfile.GetScaled(scaleFactor);
            Designation = standardSize == null ? designation : standardSize.Designation;
            BlankDiameter = blankDiameter;
            ReferenceDiameter = ThreadDiameterCalculator.GetReferenceDiameter(blankDiameter, standardSize,
                                                                               isInternal, isCut, scaleFactor) +
                ThreadDiameterCalculator.GetDiameterAllowance(radialAllowance, isInternal, scaleFactor);
            Length = length;
            IsFullLength = isFullLength;
            ChamferSize = chamferSize;
            IsInternal = isInternal;
            IsCut = isCut;
            IsLeftHand = isLeftHand;
            IsReversed = isReversed;
            ShrinkagePercent = shrinkagePercent;
            // Keeps the raw allowance for validation, while ReferenceDiameter carries its diameter
            // form.
            RadialAllowance = radialAllowance;
            Undercut = undercut;
            UndercutDiameter = undercut == null ? 0.0 : undercut.Diameter * scaleFactor;
        }

        private static ThreadProfileGeometry GetNominalProfile(ThreadProfileGeometry profile, ThreadSize standardSize,
                                                               bool isInternal)
        {
            var nominalProfile = standardSize == null
                ? profile
                : ThreadProfileGeometryFactory.Create(standardSize.Profile, standardSize.Pitch, isInternal);

            if (nominalProfile != null)
                return nominalProfile;

            // Thrown when no profile is passed and no standard size supplies one, or when the
            // factory returns none for the size.
            throw new ArgumentNullException(nameof(profile),
                "[THREADPARAM-001] Thread profile is required.");
        }

        public ThreadProfileKind ProfileKind { get; }
        public ThreadProfileGeometry Profile { get; }
        public string Designation { get; }
        public double BlankDiameter { get; }
        public double ReferenceDiameter { get; }
        public double Length { get; }
        public bool IsFullLength { get; }
        public double ChamferSize { get; }
        public bool IsInternal { get; }
        public bool IsCut { get; }
        public bool IsLeftHand { get; }
        public bool IsReversed { get; }
        public double ShrinkagePercent { get; }
        public double RadialAllowance { get; }
        public ThreadUndercut Undercut { get; }
        public double UndercutDiameter { get; }

        public bool HasUndercut { get { return Undercut != null; } }

        public bool HasBlankCut
        {
            get
            {
                // True when the blank must first be brought to the reference diameter: a hole
                // smaller than it, or a shaft larger. Example: an external blank of 10 with
                // reference 9.8 gives true. The 1e-9 margin ignores rounding noise.
                return IsInternal
                    ? ReferenceDiameter > BlankDiameter + MinimumValue
                    : ReferenceDiameter < BlankDiameter - MinimumValue;
            }
        }

        public bool HasChamfer { get { return ChamferSize > MinimumValue; } }
        /// <summary>
        /// An edge chamfer is only used on a cut thread whose blank is left unchanged.
        /// </summary>
        public bool HasEdgeChamfer { get { return HasChamfer && IsCut && !HasBlankCut; } }

        /// <summary>
        /// An added thread, or a chamfered pre-cut blank, needs a start cut.
        /// </summary>
        public bool HasStartCut
        {
            get { return !IsCut || (HasBlankCut && HasChamfer); }
        }

        public double GetPreparedBlankDiameter() { return HasBlankCut ? ReferenceDiameter : BlankDiameter; }

        /// <summary>
        /// When material lies outward the reference is the root and the teeth stand out by the
        /// depth on each side; otherwise the reference is the crest. Example with reference 8 and
        /// depth 0.6: outward gives major 9.2 and minor 8, inward gives major 8 and minor 6.8.
        /// </summary>
        public double GetMajorDiameter()
        {
            return IsMaterialOutward()
                ? ReferenceDiameter + (2.0 * Profile.Depth)
                : ReferenceDiameter;
        }

        public double GetMinorDiameter()
        {
            return IsMaterialOutward()
                ? ReferenceDiameter
                : ReferenceDiameter - (2.0 * Profile.Depth);
        }

        /// <summary>
        /// Returns the principal helical surface: outside for bolts, inside for nuts.
        /// </summary>
        public double GetSurfaceDiameter() { return IsInternal ? GetMinorDiameter() : GetMajorDiameter(); }

        public double GetFullThreadLength()
        {
            // Example: length 20 and undercut width 4 give 16 here and 18 from GetSweptLength.
            return HasUndercut ? Length - Undercut.Width : Length;
        }

        /// <summary>
        /// Returns the length swept along the helix, running halfway into a
        /// configured undercut.
        /// </summary>
        public double GetSweptLength()
        {
            return HasUndercut ? Length - (Undercut.Width / 2.0) : Length;
        }

        /// <summary>
        /// Material lies outward for a cut internal thread and for an added
        /// external thread.
        /// </summary>
        public bool IsMaterialOutward() { return IsInternal == IsCut; }

        public bool IsStartCutOutward() { return !IsInternal; }

        public double GetProfileOffset()
        {
            // Example: an external cut thread with blank 10 and reference 9.8 gives a clearance of
            // -0.1. Material is not outward, so the offset is 0.1.
            var radialClearance = (ReferenceDiameter - BlankDiameter) / 2.0;
            return IsMaterialOutward() ? radialClearance : -radialClearance;
        }

        /// <summary>
        /// Returns the swept contour: a tooth when adding material, a groove
        /// profile when cutting.
        /// </summary>
        public List<ThreadContourSegment> CreateSweptContour()
        {
            if (!IsCut)
                return ThreadToothContour.Create(Profile, GetProfileOffset());

            return ThreadProfileContour.Create(Profile, GetProfileOffset());
        }

        /// <summary>
        ///     Checks the basic thread dimensions before asking SolidWorks
        /// </summary>
        public bool IsValid(out ThreadValidationError error)
        {
            // Checks stop at the first failure, so a later error only shows once the earlier
            // inputs pass.
            if (!ThreadShrinkage.IsValidPercent(ShrinkagePercent))
            {
                error = ThreadValidationError.ShrinkageOutOfRange;
                return false;
            }

            if (!ThreadFitAllowance.IsValid(RadialAllowance))
            {
                error = ThreadValidationError.AllowanceNotNonNegative;
                return false;
            }

            // A failing ReferenceDiameter is reported under the blank diameter error too.
            if (!IsPositiveDimension(BlankDiameter) || !IsPositiveDimension(ReferenceDiameter))
            {
                error = ThreadValidationError.BlankDiameterMissing;
                return false;
            }

            if (!IsPositiveDimension(Length))
            {
                error = ThreadValidationError.LengthNotPositive;
                return false;
            }

            // Twice the chamfer must stay below the prepared blank diameter, so a blank of 10
            // allows chamfers under 5.
            if (!ThreadFitAllowance.IsValid(ChamferSize) ||
                (2.0 * ChamferSize) >= GetPreparedBlankDiameter())
            {
                error = ThreadValidationError.ChamferTooLarge;
                return false;
            }

            if (!IsProfileAndBlankValid(out error)) return false;

            // The undercut check runs last and receives this whole description.
            return ThreadUndercutContour.IsValid(this, out error);
        }

        private static bool IsPositiveDimension(double value)
        {
            // Requires a finite value above 1e-9, so zero and tiny rounding remnants are rejected.
            return !double.IsNaN(value) && !double.IsInfinity(value) && value > MinimumValue;
        }

        private bool IsProfileAndBlankValid(out ThreadValidationError error)
        {
            if (!Profile.IsValid(out error)) return false;
            if (!IsDepthWithinReferenceRadius(out error)) return false;

            if (!IsCut)
                return true;

            // Only cut threads reach this check. The blank misses the profile when a hole is
            // already wider than the reference, or a shaft already thinner, so the cut could not
            // form full crests.
            var blankMissesProfile = IsInternal
                ? (BlankDiameter > ReferenceDiameter + MinimumValue)
                : (BlankDiameter < ReferenceDiameter - MinimumValue);

            if (!blankMissesProfile)
                return true;

            error = ThreadValidationError.BlankCannotFormFullProfile;
            return false;
        }

        private bool IsDepthWithinReferenceRadius(out ThreadValidationError error)
        {
            error = ThreadValidationError.None;
            if (IsMaterialOutward()) return true;
            // Only checked when the reference is the crest: the root diameter, reference minus
            // twice the depth, must stay above zero. Example: reference 1 with depth 0.5 fails.
            if (2.0 * Profile.Depth < ReferenceDiameter) return true;

            error = ThreadValidationError.DepthReachesAxis;
            return false;
        }
    }
}
