/*
 * Geometry for a socket set screw with a dog point. A cylindrical tip of PointDiameter and
 * PointLength ends at the screw end, and the thread is chamfered down to it at 90° just before
 * DogStartX. Both values are required, must be positive, and are then passed through the shared
 * diameter check.
 */
using System;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Half-profile dimensions for a dog point.
    /// </summary>
    internal sealed class DogPointSetScrewGeometry : SetScrewGeometry
    {
        public double PointDiameter { get; private set; }
        public double PointLength { get; private set; }

        public double PointRadius
        {
            get { return PointDiameter / 2d; }
        }

        public double PointChamferLength
        {
            get { return (Radius - PointRadius) / GetHalfAngleTangent(90d); }
        }

        /// <summary>
        /// Where the dog cylinder begins. For example, ScrewLength 10 and PointLength 3 give 7.
        /// </summary>
        public double DogStartX
        {
            get { return ScrewLength - PointLength; }
        }

        /// <summary>
        /// The chamfer ends at DogStartX. With Radius 4, PointRadius 2.5 and a tangent term of 1,
        /// the chamfer length is 1.5, so with DogStartX 7 the chamfer starts at 5.5.
        /// </summary>
        public override double PointStartX
        {
            get { return DogStartX - PointChamferLength; }
        }

        public override double RootPointStartX
        {
            // Same as PointStartX, but measured from MinorRadius, so the root chamfer is shorter
            // and starts closer to DogStartX.
            get { return DogStartX - (MinorRadius - PointRadius) / GetHalfAngleTangent(90d); }
        }

        public static DogPointSetScrewGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[DPSSGEOM-001] Set screw parameters are not provided.");

            string unit = GetUnit(parameters);
            var geometry = new DogPointSetScrewGeometry
            {
                PointDiameter = GetRequiredLength(parameters, "point_diameter", unit,
                    "[DPSSGEOM-002] point_diameter is required for a dog point."),
                PointLength = GetRequiredLength(parameters, "point_length", unit,
                    "[DPSSGEOM-003] point_length is required for a dog point.")
            };
            geometry.SetCommonDimensions(parameters, unit, GetSocketChamferAngle(parameters));
            geometry.Validate();
            return geometry;
        }

        /// <summary>
        /// The two positivity checks come first, so a non-positive value fails with its own message
        /// before the shared diameter check runs.
        /// </summary>
        protected override void ValidatePointDimensions()
        {
            if (PointDiameter <= 0d)
                throw new ArgumentException("[DPSSGEOM-004] point_diameter must be greater than zero.");
            if (PointLength <= 0d)
                throw new ArgumentException("[DPSSGEOM-005] point_length must be greater than zero.");
            ValidatePointDiameter(PointDiameter);
        }
    }
}
