/*
 * Builds the main table's tree rows by handing loaded models to the generic TreeLayoutService. It
 * passes a stateless adapter that supplies file keys, assembly checks, item keys and row creation.
 * When no sibling order is given, assemblies sort before other models, then by first-load file
 * name using the current culture.
 */
using System;
using System.Collections.Generic;
using ralroto.Models;

namespace ralroto.Services.Tables
{
    internal static class MainTableTreeLayoutService
    {
        public static List<MainTableTreeRow> Build(IReadOnlyList<SWModelsData> models, AssemblyStructure structure, Comparison<SWModelsData> siblingOrder)
        {
            return TreeLayoutService.Build(models, structure, ModelAdapter.Instance, siblingOrder ?? CompareByDefaultOrder);
        }

        internal static int CompareByDefaultOrder(SWModelsData first, SWModelsData second)
        {
            // Example: an assembly named "Z" sorts before a part named "A". Two parts are compared
            // by file name, with null names treated as empty.
            var firstIsAssembly = first.IsAssembly();
            var secondIsAssembly = second.IsAssembly();
            if (firstIsAssembly != secondIsAssembly)
            {
                return firstIsAssembly ? -1 : 1;
            }

            return string.Compare(first.file_name_first_load ?? "", second.file_name_first_load ?? "", StringComparison.CurrentCulture);
        }

        internal static string GetFileKey(SWModelsData model)
        {
            // Null path or file name parts become empty before combining, and the combined path
            // goes through AssemblyStructure.NormalizePath to form the key.
            return AssemblyStructure.NormalizePath(System.IO.Path.Combine(model.path ?? "", model.file_name_first_load ?? ""));
        }

        private sealed class ModelAdapter : ITreeItemAdapter<SWModelsData, MainTableTreeRow>
        {
            /// <summary>
            /// The adapter holds no state, so one shared instance serves every Build call.
            /// </summary>
            public static readonly ModelAdapter Instance = new ModelAdapter();

            public string GetFileKey(SWModelsData item) => MainTableTreeLayoutService.GetFileKey(item);
            public bool IsAssembly(SWModelsData item) => item.IsAssembly();
            public string GetItemKey(SWModelsData item) => item.GetKey();
            public MainTableTreeRow CreateRow(SWModelsData item, int level, bool isRepeated) => new MainTableTreeRow(item, level, isRepeated);
        }
    }
}
