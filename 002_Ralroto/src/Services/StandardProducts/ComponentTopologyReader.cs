using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Reads the face and edge order of a component's model, once per model file while the reader
    /// lives. Components whose model is not loaded (suppressed or lightweight) give null.
    /// </summary>
    internal sealed class ComponentTopologyReader : IDisposable
    {
        private readonly Dictionary<string, ModelTopologyIndex> indexes =
            new Dictionary<string, ModelTopologyIndex>(StringComparer.OrdinalIgnoreCase);

        public ModelTopologyIndex Read(Component2 component)
        {
            ModelDoc2 model = component == null ? null : component.GetModelDoc2() as ModelDoc2;
            if (model == null)
                return null;
            string path = component.GetPathName() ?? "";
            ModelTopologyIndex index;
            if (path.Length > 0 && indexes.TryGetValue(path, out index))
                return index;
            index = ModelTopologyIndex.Read(model);
            if (path.Length > 0)
                indexes[path] = index;
            return index;
        }

        public void Dispose()
        {
            indexes.Clear();
        }
    }

    /// <summary>The values a mate keeps when its references are edited.</summary>
    internal sealed class MateEditValues
    {
        public double Distance { get; private set; }
        public double Angle { get; private set; }
        public bool IsRotationLocked { get; private set; }

        /// <summary>A limit mate has a range between its minimum and maximum.</summary>
        public static bool IsLimitMate(Mate2 mate)
        {
            return Math.Abs(mate.MaximumVariation - mate.MinimumVariation) > 1e-12;
        }

        /// <summary>Distance and angle mates keep their driving value; a concentric mate keeps its rotation lock.</summary>
        public static MateEditValues Read(Feature feature, Mate2 mate)
        {
            Dimension dimension = feature.Parameter("D1") as Dimension;
            double value = dimension == null ? 0 : dimension.SystemValue;
            return new MateEditValues
            {
                Distance = mate.Type == (int)swMateType_e.swMateDISTANCE ? value : 0,
                Angle = mate.Type == (int)swMateType_e.swMateANGLE ? value : 0,
                IsRotationLocked = mate.Type == (int)swMateType_e.swMateCONCENTRIC && (bool)((dynamic)feature.GetDefinition()).LockRotation
            };
        }
    }
}
