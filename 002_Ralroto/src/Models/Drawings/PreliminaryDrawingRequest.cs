namespace ralroto.Models.Drawings
{
    /// <summary>
    /// Internal request object for one preliminary drawing operation.
    /// </summary>
    internal sealed class PreliminaryDrawingRequest
    {
        /// <summary>
        /// Defaults apply when the caller sets nothing: front main view, isometric pictorial,
        /// baseline dimensions and an indented parts list.
        /// </summary>
        public PreliminaryDrawingRequest()
        {
            MainView = DrawingViewOrientation.Front;
            PictorialView = DrawingPictorialView.Isometric;
            DimensionStrategy = DrawingDimensionStrategy.Baseline;
            BomType = DrawingBomType.Indented;
        }

        public string ModelPath { get; set; }

        /// <summary>
        /// View drawn as the main/base view.
        /// </summary>
        public DrawingViewOrientation MainView { get; set; }

        /// <summary>
        /// No range check is made here, so any integer is accepted.
        /// </summary>
        public int RotationDegrees { get; set; }

        /// <summary>
        /// When true, an additional projected view to the left of the main view is added.
        /// </summary>
        public bool IncludeProjectedLeft { get; set; }

        /// <summary>
        /// When true, an additional projected view below the main view is added.
        /// </summary>
        public bool IncludeProjectedDown { get; set; }

        public DrawingPictorialView PictorialView { get; set; }
        public DrawingDimensionStrategy DimensionStrategy { get; set; }
        public DrawingBomType BomType { get; set; }

        /// <summary>
        /// Optional explicit sheet format override.
        /// </summary>
        public DrawingSheetFormat? RequestedFormat { get; set; }

        /// <summary>
        /// Counts only views this request asks for; a request with both projections set gives 4,
        /// with neither gives 2.
        /// </summary>
        public int GetViewCount()
        {
            int count = 2; // Main view + pictorial view
            if (IncludeProjectedLeft) count++;
            if (IncludeProjectedDown) count++;
            return count;
        }
    }
}
