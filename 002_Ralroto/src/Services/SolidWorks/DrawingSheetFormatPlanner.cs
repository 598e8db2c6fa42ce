/*
 * Chooses a sheet size from a model's size and view count. Parts are graded by an operation count
 * and assemblies by a component count. Four or more views move the result up one size.
 */
#nullable enable

using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingSheetFormatPlanner
    {
        /// <summary>
        /// Example: a part with 45 operations maps to A3, and with 4 views it becomes A2. An
        /// assembly with 15 components and 2 views stays A4. Zero or negative counts fall into the
        /// smallest band.
        /// </summary>
        public static DrawingSheetFormat GetFormat(bool isAssembly, int complexity, int viewCount)
        {
            DrawingSheetFormat format = isAssembly
                ? GetAssemblyFormat(complexity)
                : GetPartFormat(complexity);

            // Four drawing views plus title-block space should not become crowded.
            return viewCount < 4 ? format : GetNextLarger(format);
        }

        public static DrawingSheetFormat GetNextLarger(DrawingSheetFormat format)
        {
            // A1 and any other value map to A0, so A0 is the ceiling and stays A0.
            return format switch
            {
                DrawingSheetFormat.A4 => DrawingSheetFormat.A3,
                DrawingSheetFormat.A3 => DrawingSheetFormat.A2,
                DrawingSheetFormat.A2 => DrawingSheetFormat.A1,
                _ => DrawingSheetFormat.A0
            };
        }

        private static DrawingSheetFormat GetPartFormat(int operationCount)
        {
            if (operationCount <= 20) return DrawingSheetFormat.A4;
            if (operationCount <= 60) return DrawingSheetFormat.A3;
            if (operationCount <= 120) return DrawingSheetFormat.A2;
            if (operationCount <= 250) return DrawingSheetFormat.A1;
            return DrawingSheetFormat.A0;
        }

        private static DrawingSheetFormat GetAssemblyFormat(int componentCount)
        {
            if (componentCount <= 15) return DrawingSheetFormat.A4;
            if (componentCount <= 50) return DrawingSheetFormat.A3;
            if (componentCount <= 150) return DrawingSheetFormat.A2;
            if (componentCount <= 400) return DrawingSheetFormat.A1;
            return DrawingSheetFormat.A0;
        }
    }
}
