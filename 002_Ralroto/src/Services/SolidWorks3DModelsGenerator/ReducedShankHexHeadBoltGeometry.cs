/*
 * Derives the axial layout of a reduced-shank hex head bolt from a catalogue row and rejects rows
 * whose numbers cannot form one. Create accepts only rows whose shank_form value reads reduced,
 * builds the shared hex fastener geometry and validates it, so every instance it returns has
 * passed those checks. Thread start, shank end, run-out and point chamfer are computed on demand
 * from the fastener values.
 */
using System;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ReducedShankHexHeadBoltGeometry
    {
        internal const string ShankFormKey = "shank_form";
        internal const string ReducedShankForm = "reduced";
        /// <summary>
        /// Run-out length, in thread pitches, between the end of the reduced shank and the start of
        /// the thread.
        /// </summary>
        private const double RunOutPitches = 2.5;

        private ReducedShankHexHeadBoltGeometry(HexHeadFastenerGeometry fastener)
        {
            Fastener = fastener;
        }

        public HexHeadFastenerGeometry Fastener { get; private set; }
        public double ThreadRadius { get { return Fastener.ThreadDiameter / 2.0; } }
        public double RunOutLength { get { return RunOutPitches * Fastener.ThreadPitch; } }
        /// <summary>
        /// Example: total length 60 and thread length 26 put the thread start at 34. With pitch 1.5
        /// the run-out is 3.75, so the shank ends at 30.25.
        /// </summary>
        public double ThreadStart { get { return Fastener.TotalLength - Fastener.ThreadLength; } }
        public double ShankEnd { get { return ThreadStart - RunOutLength; } }
        /// <summary>
        /// Half the gap between thread and minor diameter. Example: (10 - 8.4) / 2 = 0.8.
        /// </summary>
        public double PointChamfer { get { return (Fastener.ThreadDiameter - Fastener.MinorDiameter) / 2.0; } }

        public static bool IsReducedShankRow(StandardProductParameters parameters)
        {
            // A null row becomes an empty string and fails the test. Spaces and case are ignored,
            // so " Reduced " qualifies.
            string value = parameters == null ? null : parameters.GetValue(ShankFormKey);
            return string.Equals((value ?? "").Trim(), ReducedShankForm, StringComparison.OrdinalIgnoreCase);
        }

        public static ReducedShankHexHeadBoltGeometry Create(StandardProductParameters parameters)
        {
            if (!IsReducedShankRow(parameters))
            {
                throw new ArgumentException("[RSHANKGEOM-001] The catalogue row is not a reduced shank bolt.");
            }
            var geometry = new ReducedShankHexHeadBoltGeometry(HexHeadFastenerGeometry.CreateBolt(parameters));
            geometry.Validate();
            return geometry;
        }

        /// <summary>
        /// Checks in order that the shank is thinner than the thread, that the shank ends after it
        /// starts, and that the chamfer is shorter than the thread. The first failure throws.
        /// </summary>
        private void Validate()
        {
            if (Fastener.ShankDiameter >= Fastener.ThreadDiameter)
            {
                throw new ArgumentException("[RSHANKGEOM-002] A reduced shank must be thinner than the thread diameter.");
            }
            if (ShankEnd <= Fastener.ShankStart)
            {
                throw new ArgumentException("[RSHANKGEOM-003] Thread length and run-out leave no reduced shank under the head.");
            }
            if (PointChamfer >= Fastener.ThreadLength)
            {
                throw new ArgumentException("[RSHANKGEOM-004] Point chamfer does not fit the thread length.");
            }
        }
    }
}
