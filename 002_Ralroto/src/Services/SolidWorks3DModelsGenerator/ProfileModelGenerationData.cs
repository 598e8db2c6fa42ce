/*
 * Plain holders shared by the generators and the workflow: a result recording the model and
 * whether it is a new part and was extruded, plus dimension sets for rectangular and round hollow
 * sections. Each dimension set derives its inner size from the outer size minus two wall
 * thicknesses. Nothing here validates values; the generators check for positive sizes and a
 * remaining hollow after parsing.
 */
using System.Collections.Generic;
using sl = SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Setters are private, so the three values are fixed once the workflow constructs the result.
    /// </summary>
    internal sealed class ProfileModelGenerationData
    {
        public ProfileModelGenerationData(sl.ModelDoc2 model, bool isNewPart, bool isExtruded)
        {
            Model = model;
            IsNewPart = isNewPart;
            IsExtruded = isExtruded;
        }

        public sl.ModelDoc2 Model { get; private set; }

        public bool IsNewPart { get; private set; }

        public bool IsExtruded { get; private set; }
    }

    internal sealed class RectangularHollowProfileDimensions
    {
        public double Height { get; set; }

        public double Width { get; set; }

        public double WallThickness { get; set; }

        public double OuterRadius { get; set; }

        public double InnerRadius { get; set; }

        public double InnerHeight { get; private set; }

        public double InnerWidth { get; private set; }

        /// <summary>
        /// Must run after Height, Width and WallThickness are set. The inner sizes are stored, not
        /// recomputed, so later changes leave them stale until this is called again. Example: 50 x
        /// 30 with a 3 wall gives an inner 44 x 24.
        /// </summary>
        public void SetInnerDimensions()
        {
            InnerHeight = Height - 2d * WallThickness;
            InnerWidth = Width - 2d * WallThickness;
        }
    }

    internal sealed class RoundHollowProfileDimensions
    {
        public double OuterDiameter { get; set; }

        public double WallThickness { get; set; }

        /// <summary>
        /// Computed on every read, unlike the stored rectangular inner sizes: a 60 outer diameter
        /// with a 4 wall gives 52.
        /// </summary>
        public double InnerDiameter
        {
            get { return OuterDiameter - 2d * WallThickness; }
        }

        /// <summary>
        /// Lists only D and T as driving dimensions; the inner diameter is not among them.
        /// </summary>
        public IList<ProfileSketchDimension> GetSketchDimensions()
        {
            return new[]
            {
                ProfileSketchDimension.CreateDriving("D", OuterDiameter),
                ProfileSketchDimension.CreateDriving("T", WallThickness),
            };
        }
    }
}
