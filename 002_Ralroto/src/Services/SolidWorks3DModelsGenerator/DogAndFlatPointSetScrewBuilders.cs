/*
 * Defines the half-profile sketches for dog-point and flat-point set screws, and the geometry of a
 * flat point. Each profile builder passes SetScrewSketchTools.CreateProfileSketch two callbacks:
 * one draws the outline and the other adds its dimensions. The outline starts from the shared
 * socket end. It then slopes from the major radius at PointStartX down to the point radius. For a
 * dog point it continues as a cylinder to the screw length. It then drops down the tip face to the
 * axis, runs back along the axis to x = 0, and ends with a revolution axis. The flat-point
 * geometry reads point_diameter and derives where the point starts from the 90-degree chamfer
 * angle.
 */
using System;
using System.Linq;
using ralroto.Models.StandardProducts;
using SolidWorks.Interop.sldworks;
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class DogPointSetScrewProfileBuilder
    {
        public static SetScrewProfile CreateProfileSketch(SldWorks application, ModelDoc2 model, DogPointSetScrewGeometry geometry)
        {
            return SetScrewSketchTools.CreateProfileSketch(application, model,
                sketchManager => CreateProfileGeometry(sketchManager, geometry),
                profile => AddProfileDimensions(model, profile, geometry));
        }

        private static SetScrewProfile CreateProfileGeometry(SketchManager sketchManager, DogPointSetScrewGeometry geometry)
        {
            double screwLength = geometry.ScrewLength;
            double pointRadius = geometry.PointRadius;
            SetScrewProfile profile = SetScrewSketchTools.CreateSocketEnd(sketchManager, geometry);

            // The chamfer runs from the major radius at PointStartX down to the point radius at
            // DogStartX.
            profile.PointCone = SetScrewSketchTools.CreateLine(
                sketchManager,
                geometry.PointStartX,
                geometry.Radius,
                geometry.DogStartX,
                pointRadius);

            // The dog is a constant-radius segment from DogStartX out to the full screw length.
            profile.DogCylinder = SetScrewSketchTools.CreateLine(
                sketchManager,
                geometry.DogStartX,
                pointRadius,
                screwLength,
                pointRadius);

            profile.TipFace = SetScrewSketchTools.CreateLine(
                sketchManager,
                screwLength,
                pointRadius,
                screwLength,
                0);

            // The base line runs along the axis (y = 0) from the tip back to x = 0, closing the
            // profile against the socket end.
            profile.BaseLine = SetScrewSketchTools.CreateLine(
                sketchManager,
                screwLength,
                0,
                0,
                0);

            profile.Axis = SetScrewSketchTools.CreateRevolutionAxis(sketchManager, geometry);
            return profile;
        }

        private static void AddProfileDimensions(ModelDoc2 model, SetScrewProfile profile, DogPointSetScrewGeometry geometry)
        {
            SetScrewSketchTools.AddScrewLengthDimension(model, profile, geometry);
            SetScrewSketchTools.AddSocketEndDimensions(model, profile, geometry);
            SetScrewSketchTools.AddPointConeAngleDimension(model, profile, geometry, 90);
            // The dog length is named "z" and placed above the profile, at 1.4 times the major
            // radius.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.DogCylinder,
                true,
                geometry.DogStartX + geometry.PointLength / 2,
                geometry.Radius * 1.4,
                "z");
            SetScrewSketchTools.AddTipFaceDimension(model, profile, geometry, geometry.PointRadius);
        }

        /// <summary>
        /// Extends the shared names with "z" and "dp", which the dimensions above add to the common
        /// ones.
        /// </summary>
        internal static readonly string[] DimensionNames = SetScrewSketchTools.CommonDimensionNames
            .Concat(new[] { "z", "dp" })
            .ToArray();
    }

    internal sealed class FlatPointSetScrewGeometry : SetScrewGeometry
    {
        /// <summary>
        /// Set only by Create.
        /// </summary>
        public double PointDiameter { get; private set; }

        public double PointRadius
        {
            get { return this.PointDiameter / 2; }
        }

        public double PointChamferLength
        {
            // The radial drop from the major radius to the point radius, divided by the half-angle
            // tangent of the 90-degree point. Example: Radius 4 and PointRadius 2.5 give 1.5
            // divided by that tangent.
            get { return (this.Radius - this.PointRadius) / SetScrewGeometry.GetHalfAngleTangent(90); }
        }

        public override double PointStartX
        {
            // Example: ScrewLength 10 and a chamfer length of 1.5 put the start of the point at x
            // = 8.5.
            get { return this.ScrewLength - this.PointChamferLength; }
        }

        public override double RootPointStartX
        {
            get
            {
                // Uses the same slope measured from the minor radius instead of the major radius.
                return this.ScrewLength - (this.MinorRadius - this.PointRadius) / SetScrewGeometry.GetHalfAngleTangent(90);
            }
        }

        public static FlatPointSetScrewGeometry Create(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[FPSSGEOM-001] Set screw parameters are not provided.");
            }

            string unit = SetScrewGeometry.GetUnit(parameters);
            // PointDiameter is read first, and Validate runs only after the common dimensions are
            // set, so every check sees complete values.
            FlatPointSetScrewGeometry geometry = new FlatPointSetScrewGeometry
            {
                PointDiameter = SetScrewGeometry.GetRequiredLength(parameters, "point_diameter", unit, "[FPSSGEOM-002] point_diameter is required for a flat point.")
            };

            geometry.SetCommonDimensions(parameters, unit, SetScrewGeometry.GetSocketChamferAngle(parameters));
            geometry.Validate();
            return geometry;
        }

        protected override void ValidatePointDimensions()
        {
            // Zero and negative diameters are rejected before the shared diameter check runs.
            if (this.PointDiameter <= 0)
            {
                throw new ArgumentException("[FPSSGEOM-003] point_diameter must be greater than zero.");
            }

            ValidatePointDiameter(this.PointDiameter);
        }
    }

    internal static class FlatPointSetScrewProfileBuilder
    {
        public static SetScrewProfile CreateProfileSketch(SldWorks application, ModelDoc2 model, FlatPointSetScrewGeometry geometry)
        {
            return SetScrewSketchTools.CreateProfileSketch(application, model,
                sketchManager => CreateProfileGeometry(sketchManager, geometry),
                profile => AddProfileDimensions(model, profile, geometry));
        }

        private static SetScrewProfile CreateProfileGeometry(SketchManager sketchManager, FlatPointSetScrewGeometry geometry)
        {
            double screwLength = geometry.ScrewLength;
            SetScrewProfile profile = SetScrewSketchTools.CreateSocketEnd(sketchManager, geometry);

            // Without a dog, one chamfer line reaches straight from the major radius to the point
            // radius at the screw length.
            profile.PointCone = SetScrewSketchTools.CreateLine(
                sketchManager,
                geometry.PointStartX,
                geometry.Radius,
                screwLength,
                geometry.PointRadius);

            profile.TipFace = SetScrewSketchTools.CreateLine(
                sketchManager,
                screwLength,
                geometry.PointRadius,
                screwLength,
                0);

            profile.BaseLine = SetScrewSketchTools.CreateLine(
                sketchManager,
                screwLength,
                0,
                0,
                0);

            profile.Axis = SetScrewSketchTools.CreateRevolutionAxis(sketchManager, geometry);
            return profile;
        }

        private static void AddProfileDimensions(ModelDoc2 model, SetScrewProfile profile, FlatPointSetScrewGeometry geometry)
        {
            SetScrewSketchTools.AddScrewLengthDimension(model, profile, geometry);
            SetScrewSketchTools.AddSocketEndDimensions(model, profile, geometry);
            SetScrewSketchTools.AddPointConeAngleDimension(model, profile, geometry, 90);
            SetScrewSketchTools.AddTipFaceDimension(model, profile, geometry, geometry.PointRadius);
        }

        /// <summary>
        /// Only "dp" is added, because the flat point has no dog length.
        /// </summary>
        internal static readonly string[] DimensionNames = SetScrewSketchTools.CommonDimensionNames
            .Concat(new[] { "dp" })
            .ToArray();
    }
}
