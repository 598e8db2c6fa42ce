/*
 * Extends a series from a range of sample rows into the rows between those samples and a target
 * row, for each requested property. DrawingSeriesFillRequest describes the sample range and the
 * target. Fill collects the usable sample and target rows, and FillProperty gets a
 * position-to-value function from MainTableSeriesFillService.CreateSeries and writes the values.
 * Hidden, not-ready and repeated rows are skipped both as samples and as targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Forms.Drawings;
using ralroto.Services.Tables;

namespace ralroto.Services.Drawings
{
    internal sealed class DrawingSeriesFillRequest
    {
        public DrawingSeriesFillRequest(IReadOnlyList<string> propertyNames, int firstSampleRow, int lastSampleRow, int targetRow, bool isAlternateMode)
        {
            PropertyNames = propertyNames ?? new List<string>();
            FirstSampleRow = firstSampleRow;
            LastSampleRow = lastSampleRow;
            TargetRow = targetRow;
            IsAlternateMode = isAlternateMode;
        }

        public IReadOnlyList<string> PropertyNames { get; }
        public int FirstSampleRow { get; }
        public int LastSampleRow { get; }
        public int TargetRow { get; }
        public bool IsAlternateMode { get; }
        public bool IsUpward => TargetRow < FirstSampleRow;
        /// <summary>
        /// A target inside the sample range leaves nothing to fill, so Fill returns zero.
        /// </summary>
        public bool IsEmpty => TargetRow >= FirstSampleRow && TargetRow <= LastSampleRow;
        public int FirstRow => Math.Min(FirstSampleRow, TargetRow);
        public int LastRow => Math.Max(LastSampleRow, TargetRow);
    }

    internal static class DrawingTableSeriesFillService
    {
        internal static int Fill(IReadOnlyList<DrawingProcessingTableItem> rows, DrawingSeriesFillRequest request)
        {
            // A null table, a null request, or no usable sample or target rows all return zero
            // changes.
            if (rows == null || request == null || request.IsEmpty) return 0;
            var sampleRows = GetFillableRows(rows, request.FirstSampleRow, request.LastSampleRow);
            var targetRows = GetTargetRows(rows, request);
            if (sampleRows.Count == 0 || targetRows.Count == 0) return 0;
            int changed = 0;
            foreach (string name in request.PropertyNames) changed += FillProperty(rows, name, sampleRows, targetRows, request);
            return changed;
        }

        internal static List<int> GetTargetRows(IReadOnlyList<DrawingProcessingTableItem> rows, DrawingSeriesFillRequest request)
        {
            List<int> result = request.IsUpward ? GetFillableRows(rows, request.TargetRow, request.FirstSampleRow - 1) : GetFillableRows(rows, request.LastSampleRow + 1, request.TargetRow);
            // Upward targets are ordered nearest-first, so index 0 is the row just above the
            // samples.
            if (request.IsUpward) result.Reverse();
            return result;
        }

        internal static List<int> GetFillableRows(IReadOnlyList<DrawingProcessingTableItem> rows, int firstRow, int lastRow)
        {
            var result = new List<int>();
            // The range is clamped to the table, so out-of-range bounds shrink it, and a first row
            // past the last yields an empty list.
            for (int index = Math.Max(0, firstRow); index <= Math.Min(lastRow, rows.Count - 1); index++)
            {
                DrawingProcessingTableItem row = rows[index];
                if (row.IsHidden || !row.IsReady || row.IsRepeated) continue;
                result.Add(index);
            }
            return result;
        }

        private static int GetSeriesPosition(bool isUpward, int sampleCount, int targetIndex)
        {
            // Positions continue the sample indexes. With 3 samples, downward targets get 3, 4, 5,
            // and upward targets get -1, -2, -3 moving away from the samples.
            return isUpward ? -1 - targetIndex : sampleCount + targetIndex;
        }

        private static int FillProperty(IReadOnlyList<DrawingProcessingTableItem> rows, string name, List<int> sampleRows, List<int> targetRows, DrawingSeriesFillRequest request)
        {
            var values = sampleRows.Select(row => rows[row].GetPropertyCell(name).Value).ToList();
            Func<int, string> series = MainTableSeriesFillService.CreateSeries(values, request.IsAlternateMode);
            int changed = 0;
            for (int index = 0; index < targetRows.Count; index++)
            {
                DrawingPropertyCell cell = rows[targetRows[index]].GetPropertyCell(name);
                string value = series(GetSeriesPosition(request.IsUpward, values.Count, index));
                // Cells that already hold the exact value are not counted, so the return value is
                // the number of cells actually changed.
                if (string.Equals(cell.Value, value, StringComparison.Ordinal)) continue;
                cell.Value = value;
                changed++;
            }
            return changed;
        }
    }
}
