using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ralroto.Models.Tables;

namespace ralroto.Models
{
    /// <summary>
    /// One SolidWorks model (file plus configuration) as a row of the main table: its file fields,
    /// its custom properties (Parameters), the marks put on its cells and the copy taken at load
    /// (OriginalSnapshot) that tells which values changed.
    /// </summary>
    public sealed partial class SWModelsData
    {
        private Dictionary<int, CellMark> marks = new Dictionary<int, CellMark>();

        public string path { get; set; } = "";
        public string file_name { get; set; } = "";
        public string file_name_first_load { get; set; } = "";
        public string name_config { get; set; } = "";
        public int file_number { get; set; }
        public string description { get; set; } = "";
        public string nomination { get; set; } = "";
        public string project { get; set; } = "";
        public string position { get; set; } = "";
        public string thickness { get; set; } = "";
        public string width { get; set; } = "";
        public string length { get; set; } = "";
        public string autor { get; set; } = "";
        public string checker { get; set; } = "";
        public string approver { get; set; } = "";
        public string date { get; set; } = "";
        public string material { get; set; } = "";
        public string weight { get; set; } = "";
        /// <summary>Instances of the model in the loaded assembly; null when not loaded from one.</summary>
        public int? AssemblyQuantity { get; set; }
        public bool HasDrawing { get; set; }
        public List<SolidWorksFileParameter> Parameters { get; set; } = new List<SolidWorksFileParameter>();
        public SWModelsData OriginalSnapshot { get; set; }

        public static string BuildKey(string path, string fileNameFirstLoad, string configuration)
        {
            return (path ?? "") + "\\" + (fileNameFirstLoad ?? "") + "|" + (configuration ?? "");
        }

        public string GetKey()
        {
            return BuildKey(path, file_name_first_load, name_config);
        }

        public bool IsAssembly()
        {
            return string.Equals(Path.GetExtension(file_name_first_load ?? ""), ".SLDASM", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The drawing with the model's file name in the model's folder.</summary>
        public string GetDrawingPath()
        {
            string name = Path.GetFileNameWithoutExtension(file_name_first_load ?? "");
            return name.Length == 0 ? "" : Path.Combine(path ?? "", name + ".SLDDRW");
        }

        /// <summary>
        /// Fixed columns by position: path, file name, configuration, original file name and file
        /// number. The drawing and preview columns show images, not text.
        /// </summary>
        public string GetField(int columnIndex)
        {
            switch (columnIndex)
            {
                case 0: return path ?? "";
                case 1: return file_name ?? "";
                case 2: return name_config ?? "";
                case 3: return file_name_first_load ?? "";
                case 4: return file_number.ToString();
                default: return "";
            }
        }

        public void SetField(int columnIndex, string value)
        {
            switch (columnIndex)
            {
                case 0: path = value ?? ""; break;
                case 1: file_name = value ?? ""; break;
                case 2: name_config = value ?? ""; break;
                case 3: file_name_first_load = value ?? ""; break;
                case 4:
                    int number;
                    if (int.TryParse(value, out number)) file_number = number;
                    break;
            }
        }

        public bool HasParameter(string name)
        {
            return FindParameter(name) != null;
        }

        public string GetParameterValue(string name)
        {
            return FindParameter(name)?.Value ?? "";
        }

        /// <summary>The value SolidWorks evaluated for the property, or the typed value while none is current.</summary>
        public string GetResolvedParameterValue(string name)
        {
            SolidWorksFileParameter parameter = FindParameter(name);
            if (parameter == null) return "";
            return parameter.IsResolvedValueCurrent ? parameter.ResolvedValue ?? "" : parameter.Value ?? "";
        }

        /// <summary>
        /// A new value makes the evaluated one stale until the properties are read again.
        /// </summary>
        public void SetParameterValue(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) return;
            SolidWorksFileParameter parameter = FindParameter(name);
            if (parameter == null)
            {
                Parameters.Add(new SolidWorksFileParameter { Name = name, Value = value ?? "", IsVisible = true });
                return;
            }
            if (parameter.Value == (value ?? "")) return;
            parameter.Value = value ?? "";
            parameter.IsResolvedValueCurrent = false;
        }

        public void AddCustomParameter(string name, string value, string resolvedValue, bool isVisible)
        {
            if (string.IsNullOrEmpty(name) || HasParameter(name)) return;
            Parameters.Add(new SolidWorksFileParameter
            {
                Name = name,
                Value = value ?? "",
                ResolvedValue = resolvedValue ?? "",
                IsResolvedValueCurrent = true,
                IsVisible = isVisible
            });
        }

        public void RenameParameter(string oldName, string newName)
        {
            SolidWorksFileParameter parameter = FindParameter(oldName);
            if (parameter == null || string.IsNullOrEmpty(newName) || HasParameter(newName)) return;
            parameter.Name = newName;
        }

        /// <summary>
        /// Puts the named fields (description, material, ...) into Parameters under the property
        /// names the settings give them.
        /// </summary>
        public void RebuildParameters()
        {
            var fields = new Dictionary<string, string>
            {
                { "description", description }, { "name", nomination }, { "project", project },
                { "position", position }, { "height", thickness }, { "width", width },
                { "length", length }, { "author", autor }, { "checked_by", checker },
                { "approved_by", approver }, { "date", date }, { "material", material }, { "weight", weight }
            };
            foreach (KeyValuePair<string, string> field in fields)
            {
                string name = Services.Windows.AdditionalPropertySettingsService.GetOriginalPropertyName(field.Key);
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(field.Value)) SetParameterValue(name, field.Value);
            }
        }

        public CellMark GetMark(int columnIndex)
        {
            CellMark mark;
            return marks.TryGetValue(columnIndex, out mark) ? mark : null;
        }

        public void SetMark(int columnIndex, CellMark mark)
        {
            if (mark == null) marks.Remove(columnIndex);
            else marks[columnIndex] = mark;
        }

        public void SetMark(int columnIndex, Color backColor, string toolTip)
        {
            SetMark(columnIndex, new CellMark(backColor, toolTip, GetMark(columnIndex)?.CornerColor ?? Color.Empty));
        }

        public void ClearMark(int columnIndex)
        {
            marks.Remove(columnIndex);
        }

        public void ClearMarks()
        {
            marks.Clear();
        }

        /// <summary>A copy of the values, without marks or snapshot.</summary>
        public SWModelsData Clone()
        {
            SWModelsData copy = (SWModelsData)MemberwiseClone();
            copy.Parameters = Parameters.Select(item => item.Clone()).ToList();
            copy.OriginalSnapshot = null;
            copy.marks = new Dictionary<int, CellMark>();
            return copy;
        }

        private SolidWorksFileParameter FindParameter(string name)
        {
            return string.IsNullOrEmpty(name) ? null : Parameters.FirstOrDefault(item =>
                string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>One custom property of a model: the typed value and the value SolidWorks evaluated.</summary>
    public sealed class SolidWorksFileParameter
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public string ResolvedValue { get; set; } = "";
        public bool IsResolvedValueCurrent { get; set; }
        /// <summary>A row the settings add to every model, not a property the file holds.</summary>
        public bool IsDefault { get; set; }
        public bool IsVisible { get; set; } = true;

        public SolidWorksFileParameter Clone()
        {
            return (SolidWorksFileParameter)MemberwiseClone();
        }
    }
}
