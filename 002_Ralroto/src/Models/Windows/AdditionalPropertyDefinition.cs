namespace ralroto.Models.Windows
{
    /// <summary>
    /// One custom property the main table shows as a column, with its automatic fill rule and
    /// the switches the column menu sets. LegacyKey ties it to a built-in field of older settings.
    /// </summary>
    public sealed class AdditionalPropertyDefinition
    {
        public AdditionalPropertyDefinition()
        {
        }

        public AdditionalPropertyDefinition(string name, bool isVisible)
        {
            Name = name ?? "";
            IsVisible = isVisible;
        }

        public string Name { get; set; } = "";
        public bool IsVisible { get; set; } = true;
        public string AutomaticFillRule { get; set; } = "";
        public string Comment { get; set; } = "";
        public string LegacyKey { get; set; } = "";
        public bool IsCalculationEnabled { get; set; } = true;
        public bool OverwriteExisting { get; set; } = true;
        public bool IsWrittenToSolidWorks { get; set; } = true;
        public bool ShowEvaluatedValue { get; set; }
    }

    /// <summary>An automatic fill rule offered in a list: the rule, its label and the property name it suggests.</summary>
    public sealed class AutomaticFillOption
    {
        public AutomaticFillOption(string expression, string label, string propertyName)
        {
            Expression = expression ?? "";
            Label = label ?? "";
            PropertyName = propertyName ?? "";
        }

        public string Expression { get; }
        public string Label { get; }
        public string PropertyName { get; }

        public override string ToString()
        {
            return Label;
        }
    }
}
