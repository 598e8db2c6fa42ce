using System.Collections.Generic;

namespace ralroto.Models.Windows
{
    /// <summary>A structural property formula: parts whose values are joined in order.</summary>
    public sealed class PropertyFormula
    {
        public List<PropertyFormulaPart> Parts { get; } = new List<PropertyFormulaPart>();
    }

    /// <summary>One source (text, ref, auto or field) and the text operations applied to its value.</summary>
    public sealed class PropertyFormulaPart
    {
        public string Source { get; set; } = "";
        public string Value { get; set; } = "";
        public List<PropertyFormulaStep> Steps { get; } = new List<PropertyFormulaStep>();
    }

    /// <summary>One text operation (prefix, replace, split, ...) with up to two arguments.</summary>
    public sealed class PropertyFormulaStep
    {
        public string Operation { get; set; } = "";
        public string First { get; set; } = "";
        public string Second { get; set; } = "";
    }
}
