namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// A dimension of a sketch: its name, the value in meters and whether that value is driven (measured) or driving (a parameter).
    /// </summary>
    internal sealed class PartSketchDimensionInfo
    {
        /// <summary>
        /// Every string starts empty rather than null, so a reader of the report can compare or
        /// print a field that the sketch query never filled.
        /// </summary>
        public PartSketchDimensionInfo()
        {
            Name = "";
            FullName = "";
            Type = "";
            Unit = "";
        }

        /// <summary>The short dimension name, such as "D1@Sketch1".</summary>
        public string Name { get; set; }

        /// <summary>The fully qualified dimension name, such as "D1@Sketch1@Part2.Part".</summary>
        public string FullName { get; set; }

        public string Type { get; set; }

        /// <summary>The dimension value: in meters for a length, in radians for an angle, dimensionless otherwise.</summary>
        public double Value { get; set; }

        public string Unit { get; set; }

        /// <summary>Whether the dimension is driven (a measurement): driven dimensions cannot be set.</summary>
        public bool IsDriven { get; set; }
    }

    /// <summary>
    /// A SketchRelation line: its type and the entities it applies to.
    /// </summary>
    internal sealed class PartSketchRelationInfo
    {
        /// <summary>
        /// Type starts empty and Entities starts as an empty list; the list has no public setter,
        /// so callers add to this one instance.
        /// </summary>
        public PartSketchRelationInfo()
        {
            Type = "";
            Entities = new System.Collections.Generic.List<string>();
        }

        /// <summary>Zero-based line number of the relation.</summary>
        public int Index { get; set; }

        public string Type { get; set; }

        /// <summary>The entities the relation applies to, such as "HORIZONTAL_POINT2D@P1@Sketch" or "LINESEGMENT2D@L2@Sketch".</summary>
        public System.Collections.Generic.List<string> Entities { get; private set; }
    }

    /// <summary>
    /// A sketch: its name, how it is constrained and its reference frame, its entities, its dimensions and its relations.
    /// </summary>
    internal sealed class PartSketchInfo
    {
        /// <summary>
        /// The three lists are created here and have private setters, so a report always carries a
        /// list (possibly empty) rather than null.
        /// </summary>
        public PartSketchInfo()
        {
            Name = "";
            Reference = "";
            ConstrainedStatus = "";
            Entities = new System.Collections.Generic.List<PartSketchEntityInfo>();
            Dimensions = new System.Collections.Generic.List<PartSketchDimensionInfo>();
            Relations = new System.Collections.Generic.List<PartSketchRelationInfo>();
        }

        /// <summary>The internal sketch name, such as "Sketch1": the name to use in a later modeling call.</summary>
        public string Name { get; set; }

        /// <summary>The reference plane the sketch lies on, such as "Front Plane".</summary>
        public string Reference { get; set; }

        /// <summary>Whether the sketch has no degree of freedom, has some or is unconstrained.</summary>
        public string ConstrainedStatus { get; set; }

        /// <summary>True when a feature of the part is built on the sketch (its body is hidden by that feature).</summary>
        public bool IsUsedByFeature { get; set; }

        /// <summary>The frame the entity coordinates and displacements are expressed in; absent when the sketch is empty.</summary>
        public PartSketchFrame Frame { get; set; }

        /// <summary>The number of entities in the sketch, which can exceed the number listed.</summary>
        public int EntityCount { get; set; }

        /// <summary>True when the entity list was cut off at the maximum number of entities listed.</summary>
        public bool IsTruncated { get; set; }

        /// <summary>
        /// Can hold fewer items than EntityCount when IsTruncated is true.
        /// </summary>
        public System.Collections.Generic.List<PartSketchEntityInfo> Entities { get; private set; }

        public System.Collections.Generic.List<PartSketchDimensionInfo> Dimensions { get; private set; }

        public System.Collections.Generic.List<PartSketchRelationInfo> Relations { get; private set; }
    }

    /// <summary>
    /// One sketch of the part, without its geometry: its name and how it is constrained.
    /// </summary>
    internal sealed class PartSketchListItem
    {
        public PartSketchListItem()
        {
            Name = "";
            ConstrainedStatus = "";
        }

        /// <summary>The internal sketch name, such as "Sketch1".</summary>
        public string Name { get; set; }

        /// <summary>Whether the sketch has no degree of freedom, has some or is unconstrained.</summary>
        public string ConstrainedStatus { get; set; }

        /// <summary>The number of entities the sketch holds.</summary>
        public int EntityCount { get; set; }

        /// <summary>True when a feature of the part is built on the sketch (its body is hidden by that feature).</summary>
        public bool IsUsedByFeature { get; set; }
    }

    /// <summary>
    /// The outcome of a sketch query or edit with the part model: the part, and either the sketches it has or one sketch.
    /// </summary>
    internal sealed class PartSketchReport
    {
        /// <summary>
        /// Sketches starts empty; a report that carries one Sketch leaves this list empty.
        /// </summary>
        public PartSketchReport()
        {
            FeatureReport = new ModelingFeatureReport();
            Sketches = new System.Collections.Generic.List<PartSketchListItem>();
        }

        public ModelingFeatureReport FeatureReport { get; private set; }

        /// <summary>One sketch with its geometry and its dimensions; absent when the report lists the part's sketches instead.</summary>
        public PartSketchInfo Sketch { get; set; }

        public System.Collections.Generic.List<PartSketchListItem> Sketches { get; private set; }

        /// <summary>True when the sketch list was cut off at the maximum number of sketches listed.</summary>
        public bool IsTruncated { get; set; }

        /// <summary>How many sketches an edit changed.</summary>
        public int ChangedCount { get; set; }

        /// <summary>
        /// Warnings are kept on the feature report, so a warning added through either property
        /// shows up in both.
        /// </summary>
        public System.Collections.Generic.List<string> Warnings { get { return FeatureReport.Warnings; } }
    }
}
