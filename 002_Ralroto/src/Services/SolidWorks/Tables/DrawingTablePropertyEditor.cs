/*
 * Applies optional table-level properties and deletes whole table annotations through the
 * SolidWorks interop API. Each setter returns null when its property was not requested, an empty
 * string when the change succeeded, or an error text when it failed. GetApplied turns that result
 * into a count of 1 or 0 and records failures in the shared warnings list, so one failed property
 * never stops the rest. Option-type properties are converted through DrawingTableOptionNames
 * before being written to the table.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using ralroto.Models.Drawings;
namespace ralroto.Services.SolidWorks.Tables
{
    internal static class DrawingTablePropertyEditor
    {
        /// <summary>
        /// Applies all provided table properties.
        /// </summary>
        public static int SetProperties(TableAnnotation table,
            DrawingTableProperties properties, List<string> warnings)
        {
            // The three groups run in this order and their counts are summed, so the result is the
            // number of properties actually changed. Failures appear only in warnings.
            return SetContentProperties(table, properties, warnings)
                + SetFormatProperties(table, properties, warnings)
                + SetPlacementProperties(table, properties, warnings);
        }

        private static int SetContentProperties(TableAnnotation table,
            DrawingTableProperties properties, List<string> warnings)
        {
            int applied = 0;
            applied += GetApplied(SetTitle(table, properties), "title", warnings);
            applied += GetApplied(
                SetToggle(properties.TitleVisible, value => table.TitleVisible = value),
                "title_visible", warnings);
            applied += GetApplied(SetHeader(table, properties), "header_position", warnings);
            return applied;
        }

        private static int SetFormatProperties(TableAnnotation table,
            DrawingTableProperties properties, List<string> warnings)
        {
            int applied = 0;
            applied += GetApplied(SetOption(
                "horizontal_justification", properties.HorizontalJustification,
                value => table.TextHorizontalJustification = value),
                "horizontal_justification", warnings);
            applied += GetApplied(SetOption(
                "vertical_justification", properties.VerticalJustification,
                value => table.TextVerticalJustification = value),
                "vertical_justification", warnings);
            // The API expects an integer flag here, so true is written as 1 and false as 0.
            applied += GetApplied(SetToggle(
                properties.UpperCase,
                value => table.UpperCase = value ? 1 : 0),
                "upper_case", warnings);
            applied += SetLineWeights(table, properties, warnings);
            return applied;
        }

        private static int SetLineWeights(TableAnnotation table,
            DrawingTableProperties properties, List<string> warnings)
        {
            int applied = 0;
            applied += GetApplied(SetOption(
                "border_line_weight", properties.BorderLineWeight,
                value => table.BorderLineWeight = value),
                "border_line_weight", warnings);
            applied += GetApplied(SetOption(
                "grid_line_weight", properties.GridLineWeight,
                value => table.GridLineWeight = value),
                "grid_line_weight", warnings);
            applied += GetApplied(
                SetToggle(properties.StopAutoSplitting, value => table.StopAutoSplitting = value),
                "stop_auto_splitting", warnings);
            return applied;
        }

        private static int SetPlacementProperties(TableAnnotation table,
            DrawingTableProperties properties, List<string> warnings)
        {
            // Anchor settings go on the table itself and are applied before the annotation is
            // read, so they still take effect when the annotation cannot be obtained.
            int applied = GetApplied(SetOption(
                "anchor_type", properties.AnchorType,
                value => table.AnchorType = value), "anchor_type", warnings);
            applied += GetApplied(SetToggle(
                properties.Anchored, value => table.Anchored = value),
                "anchored", warnings);
            Annotation annotation = DrawingTableComAccess.Read(table.GetAnnotation, null);
            // Without the annotation, visibility and position are skipped silently and only the
            // table-level count is returned.
            if (annotation == null) return applied;
            applied += GetApplied(SetOption(
                "visibility", properties.Visibility, value => annotation.Visible = value),
                "visibility", warnings);
            // One result covers both coordinates, so a failed move is always reported under the
            // name position_x_mm, even when only Y was given.
            applied += GetApplied(SetPosition(annotation, properties),
                "position_x_mm", warnings);
            return applied;
        }

        private static string SetPosition(Annotation annotation,
            DrawingTableProperties properties)
        {
            if (!properties.PositionXMm.HasValue && !properties.PositionYMm.HasValue)
                return null;
            // The current position is read only so that a coordinate the request leaves out keeps
            // its present value.
            double[] current = DrawingTableComAccess.Read(
                () => annotation.GetPosition() as double[], null);
            double x = GetCoordinate(properties.PositionXMm, current, 0);
            double y = GetCoordinate(properties.PositionYMm, current, 1);
            // Z is always passed as 0.
            return DrawingTableComAccess.ChangeChecked(
                () => annotation.SetPosition(x, y, 0),
                "SolidWorks refused to move the table.");
        }

        /// <summary>
        /// Example: with PositionXMm = 50, PositionYMm absent, and current = {0.1, 0.2, 0}, x comes
        /// from DrawingTableUnits.GetMeters(50) and y stays 0.2. If the current position could not
        /// be read or is too short, a missing coordinate becomes 0.
        /// </summary>
        private static double GetCoordinate(double? value, double[] current, int index)
        {
            if (value.HasValue) return DrawingTableUnits.GetMeters(value.Value);
            return current == null || current.Length <= index ? 0 : current[index];
        }

        private static string SetTitle(TableAnnotation table,
            DrawingTableProperties properties)
        {
            // Only null skips the change, so an empty title is written to the table.
            if (properties.Title == null) return null;
            return DrawingTableComAccess.Change(() => table.Title = properties.Title);
        }

        private static string SetHeader(TableAnnotation table,
            DrawingTableProperties properties)
        {
            // HeaderPosition is expected to be non-null here, because its length is read directly.
            // Giving either the position or the count is enough to call SetHeader.
            if (properties.HeaderPosition.Length == 0 && !properties.HeaderCount.HasValue)
                return null;
            // An empty or unknown position falls back to the top header style. Example:
            // HeaderCount = 2 with an empty HeaderPosition sets a top header with 2 rows.
            int style = DrawingTableOptionNames.GetValue(
                "header_position", properties.HeaderPosition,
                (int)swTableHeaderPosition_e.swTableHeader_Top);
            // A missing count keeps the table's current header count, or 1 if it cannot be read.
            int count = properties.HeaderCount
                ?? DrawingTableComAccess.Read(table.GetHeaderCount, 1);
            return DrawingTableComAccess.ChangeChecked(
                () => table.SetHeader(style, count),
                "SolidWorks refused to change the table header.");
        }

        /// <summary>
        /// Removes one existing table annotation from its drawing view.
        /// </summary>
        public static bool Delete(ModelDoc2 document, TableAnnotation table, out string error)
        {
            Annotation annotation = DrawingTableComAccess.Read(table.GetAnnotation, null);
            if (annotation == null)
            {
                error = "[DRAWTABPROP-001] The table annotation is not available.";
                return false;
            }
            // The returned text is empty on success, which is checked below.
            error = DrawingTableComAccess.ChangeChecked(
                () => SelectAndDelete(document, annotation),
                "SolidWorks refused to delete the table.");
            // The selection is cleared whether or not the delete succeeded, so the document is not
            // left with the table selected.
            DrawingTableComAccess.Change(() => document.ClearSelection2(true));
            if (error.Length == 0) return true;
            error = "[DRAWTABPROP-002] The table was not deleted: " + error;
            return false;
        }

        /// <summary>
        /// Clearing first and then selecting without appending ensures that only this table is
        /// selected when DeleteSelection2 runs. A failed selection returns false before anything is
        /// deleted.
        /// </summary>
        private static bool SelectAndDelete(ModelDoc2 document, Annotation annotation)
        {
            document.ClearSelection2(true);
            if (!annotation.Select3(false, null)) return false;
            int options = (int)swDeleteSelectionOptions_e.swDelete_Children;
            return document.Extension.DeleteSelection2(options);
        }

        private static string SetToggle(bool? value, Action<bool> change)
        {
            if (!value.HasValue) return null;
            bool applied = value.Value;
            return DrawingTableComAccess.Change(() => change(applied));
        }

        /// <summary>
        /// An empty or unrecognized option name is handled like an absent one: nothing changes and
        /// no warning is added.
        /// </summary>
        private static string SetOption(string argumentName, string value, Action<int> change)
        {
            int selected;
            if (string.IsNullOrEmpty(value) ||
                !DrawingTableOptionNames.TryGetValue(argumentName, value, out selected))
            {
                return null;
            }
            int applied = selected;
            return DrawingTableComAccess.Change(() => change(applied));
        }

        /// <summary>
        /// Maps the setter convention to a count: null (not requested) gives 0, empty (success)
        /// gives 1, and any other text adds a DRAWTABPROP-003 warning and gives 0.
        /// </summary>
        private static int GetApplied(string error, string argumentName, List<string> warnings)
        {
            if (error == null) return 0;
            if (error.Length == 0) return 1;
            warnings.Add(
                "[DRAWTABPROP-003] Argument '" + argumentName + "' was not applied: " + error);
            return 0;
        }
    }
}
