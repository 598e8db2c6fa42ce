/*
 * Groups the data records used with SolidWorks assembly documents: an assembly reference with its
 * model paths and naming, a catalog query, mate entity links captured per component, mate repair
 * counts, and the target and outcome of a product replacement. Constructors that take arguments
 * turn null strings and lists into empty ones. Classes with collections create them up front, so
 * fresh objects can be counted and iterated without null checks.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Models.StandardProducts
{
    internal sealed class ExistingStandardProductModel
    {
        /// <summary>
        /// Assembly is stored as given and may be null. A null path list becomes an empty list, and
        /// null strings become empty.
        /// </summary>
        public ExistingStandardProductModel(ModelDoc2 assembly,
                                            IList<string> modelPaths,
                                            string relativeModelPath,
                                            string newBaseName)
        {
            Assembly = assembly;
            ModelPaths = modelPaths ?? new List<string>();
            RelativeModelPath = relativeModelPath ?? "";
            NewBaseName = newBaseName ?? "";
        }

        public ModelDoc2 Assembly { get; private set; }

        public IList<string> ModelPaths { get; private set; }

        /// <summary>
        /// The first entry of ModelPaths, or "" when the list is empty; with paths {"a.sldprt",
        /// "b.sldprt"} it gives "a.sldprt".
        /// </summary>
        public string ModelPath
        {
            get { return ModelPaths.Count > 0 ? ModelPaths[0] : ""; }
        }

        public string RelativeModelPath { get; private set; }

        public string NewBaseName { get; private set; }
    }

    /// <summary>
    /// Only FilterValues is initialized, with an ordinal, case-sensitive comparer. The strings
    /// start null, and Page and PerPage start at 0 until a caller sets them.
    /// </summary>
    internal sealed class StandardProductQuery
    {
        public StandardProductQuery()
        {
            FilterValues = new Dictionary<string, string>(System.StringComparer.Ordinal);
        }

        public string GroupCode { get; set; }

        public string QueryText { get; set; }

        public string FilterMode { get; set; }

        public string Sort { get; set; }

        public bool FreeOnly { get; set; }

        public int Page { get; set; }

        public int PerPage { get; set; }

        public Dictionary<string, string> FilterValues { get; private set; }
    }

    internal sealed class MateEntityLink
    {
        public string MateName { get; set; }

        public int EntityPosition { get; set; }

        public bool IsFace { get; set; }

        public int TopologyIndex { get; set; }

        /// <summary>
        /// Geometry type (planar, cylindrical, spherical, parametric).
        /// </summary>
        public int GeometryType { get; set; }
    }

    internal sealed class ComponentMateSnapshot
    {
        public ComponentMateSnapshot()
        {
            Links = new List<MateEntityLink>();
            MateNames = new List<string>();
        }

        public List<MateEntityLink> Links { get; private set; }

        public List<string> MateNames { get; private set; }
    }

    internal sealed class MateRepairResult
    {
        public MateRepairResult()
        {
            BrokenMateNames = new List<string>();
        }

        public int RepairedCount { get; set; }

        public List<string> BrokenMateNames { get; private set; }
    }

    /// <summary>
    /// Strings start empty and ComponentNames starts as an empty list. InstanceCount is a separate
    /// value and is not derived from ComponentNames.Count.
    /// </summary>
    internal sealed class StandardProductReplacementTarget
    {
        public StandardProductReplacementTarget()
        {
            AssemblyName = "";
            PartPath = "";
            ComponentNames = new List<string>();
        }

        public string AssemblyName { get; set; }

        public string PartPath { get; set; }

        public List<string> ComponentNames { get; private set; }

        public int InstanceCount { get; set; }

        public int StandardId { get; set; }
    }

    internal sealed class StandardProductReplacementResult
    {
        /// <summary>
        /// Status and DiagnosticMessage are fixed here, with a null message turned into "". The
        /// counts, new path and Mates stay settable afterwards, and Mates starts as an empty
        /// MateRepairResult with RepairedCount 0.
        /// </summary>
        public StandardProductReplacementResult(
            StandardProductReplacementStatus status,
            string diagnosticMessage = "")
        {
            Status = status;
            DiagnosticMessage = diagnosticMessage ?? "";
            NewPartPath = "";
            Mates = new MateRepairResult();
        }

        public StandardProductReplacementStatus Status { get; private set; }

        public string DiagnosticMessage { get; private set; }

        public int ReplacedCount { get; set; }

        public string NewPartPath { get; set; }

        public bool IsNewPartBuilt { get; set; }

        public MateRepairResult Mates { get; set; }
    }
}
