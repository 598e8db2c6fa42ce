/*
 * Holds one thread's axial positions along X and its radii, derives its lengths, per-start angles
 * and per-start trapezoid profile, and rejects inconsistent values in Validate, which the builder
 * calls before making any geometry.
 */
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Holds and validates the geometric thread coordinates.
    /// </summary>
    internal sealed class ScrewThreadDefinition
    {
        public double MajorRadius { get; set; }
        public double RootRadius { get; set; }
        public double Lead { get; set; }
        public int Starts { get; set; }
        public double StartX { get; set; }
        public double CylinderEndX { get; set; }
        public double FullEndX { get; set; }
        public double CrestFlat { get; set; }
        public double BaseWidth { get; set; }
        public double RootEmbed { get; set; }
        /// <summary>Note text of the cosmetic thread designation.</summary>
        public string Callout { get; set; }

        /// <summary>
        /// Measured from StartX; for example, StartX 0.002 and CylinderEndX 0.022 give 0.02.
        /// FullLength does the same with FullEndX.
        /// </summary>
        public double CylinderLength
        {
            get { return CylinderEndX - StartX; }
        }

        public double FullLength
        {
            get { return FullEndX - StartX; }
        }

        /// <summary>
        /// Computes the start angle from the equally spaced starts.
        /// </summary>
        public double GetStartAngle(int startIndex)
        {
            // Starts are spread evenly: with two starts, index 0 gives 0 and index 1 gives π.
            // Validate keeps Starts at 1 or 2.
            return ((2 * Math.PI) * startIndex) / Starts;
        }

        /// <summary>
        /// Returns +1 when the start angle has a cosine of at least 0 and -1 otherwise, so with two
        /// starts the second profile lies below the axis.
        /// </summary>
        public double GetStartSide(int startIndex)
        {
            double angle = GetStartAngle(startIndex);
            return Math.Cos(angle) >= 0.0 ? 1.0 : -1.0;
        }

        /// <summary>
        /// Returns the flat trapezoid profile on the side of the given start.
        /// </summary>
        public double[][] GetProfile(int startIndex)
        {
            // Base Y is the root radius reduced by RootEmbed and crest Y is the major radius, both
            // multiplied by side. The points run base-left, base-right, crest-right, crest-left
            // around StartX. Example: StartX 0, BaseWidth 0.002, CrestFlat 0.001, RootRadius
            // 0.004, RootEmbed 0.0002 and MajorRadius 0.005 give (-0.001, 0.0038), (0.001,
            // 0.0038), (0.0005, 0.005), (-0.0005, 0.005).
            double side = GetStartSide(startIndex);
            double rootRadius = side * (RootRadius - RootEmbed);
            double crestRadius = side * MajorRadius;
            return new double[][]
            {
                new double[] { StartX - (BaseWidth / 2.0), rootRadius },
                new double[] { StartX + (BaseWidth / 2.0), rootRadius },
                new double[] { StartX + (CrestFlat / 2.0), crestRadius },
                new double[] { StartX - (CrestFlat / 2.0), crestRadius }
            };
        }

        public void Validate()
        {
            // RootEmbed may be zero; every other size must be positive.
            if (MajorRadius <= 0.0 ||
                RootRadius <= 0.0 ||
                Lead <= 0.0 ||
                CrestFlat <= 0.0 ||
                BaseWidth <= 0.0 ||
                RootEmbed < 0.0)
                throw new ArgumentException(
                    "[THREADDEF-001] Thread dimensions must be greater than zero.");

            if (RootRadius >= MajorRadius)
                throw new ArgumentException(
                    "[THREADDEF-002] Thread root radius must be less than the major radius.");

            if (Starts != 1 && Starts != 2)
                throw new ArgumentException(
                    "[THREADDEF-003] A thread is built with one or two starts.");

            if (CylinderLength <= 0.0 || FullLength <= 0.0)
                throw new ArgumentException(
                    "[THREADDEF-004] Thread length must be greater than zero.");
        }
    }
}
