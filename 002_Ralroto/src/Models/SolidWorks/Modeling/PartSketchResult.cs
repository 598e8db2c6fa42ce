// What a part-sketch action reports about the sketch.


namespace ralroto.Models.SolidWorks.Modeling
{
    // Where the sketch's own x and y run in three-dimensional space, and
    // which way its plane faces.
    internal sealed class PartSketchFrame
    {
        // The sketch's origin in space, in millimeters.
        public double[] OriginMm { get; set; }

        // Where the sketch's x points, in space.
        public double[] XDirection { get; set; }

        // Where the sketch's y points, in space.
        public double[] YDirection { get; set; }

        // The sketch's z, where the plane faces.
        public double[] Normal { get; set; }
    }

    // One sketch entity as SolidWorks reports it; the fields its type does
    // not read stay null.
    internal sealed class PartSketchEntityInfo
    {
        public PartSketchEntityInfo()
        {
            Name = "";
            Id = "";
            Type = "";
            // Empty strings rather than null for the text fields, so the report always carries
            // them; the unused geometry fields stay null.
            Direction = "";
        }

        // What the geometry is called when the model references it afterwards.
        public string Name { get; set; }

        // The id the model gave the entity, "" when it has none.
        public string Id { get; set; }

        // The entity's kind, such as line, circle or arc.
        public string Type { get; set; }

        // True for construction geometry.
        public bool IsConstruction { get; set; }

        // line, arc
        public double[] StartMm { get; set; }

        // line, arc
        public double[] EndMm { get; set; }

        // circle, arc
        public double[] CenterMm { get; set; }

        // point
        public double[] AtMm { get; set; }

        // circle, arc
        public double? RadiusMm { get; set; }

        // line
        public double? LengthMm { get; set; }

        // arc: "clockwise" or "counterclockwise"
        public string Direction { get; set; }
    }
}
