/*
 * Object model of the web material catalogue: a material with its group, standards, purposes,
 * heat-treatment states and analogues, and a catalogue holding lists of materials, groups and
 * purposes. Text for display comes from FirstText, which picks the first candidate that is not
 * blank and trims it. This lets the material fall back from Name to DefaultName, Designation and
 * Code; the state falls back from Condition to DefaultCondition and ConditionCode; and the purpose
 * falls back from Name to Code. Each property value pairs a nullable number with a unit string, so
 * a missing value stays null instead of becoming zero.
 */
using System.Collections.Generic;
using System.Linq;

namespace ralroto.Models.Materials
{
    /// <summary>A material of the web material catalogue (see SolidWorksMaterialApiParser).</summary>
    internal sealed class SolidWorksMaterial
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public SolidWorksMaterialGroup Group { get; set; }
        public string Name { get; set; }
        public string DefaultName { get; set; }
        public string Designation { get; set; }
        public List<string> Standards { get; set; }
        public string DesignationKey { get; set; }
        public List<string> AlternativeDesignations { get; set; }
        public string Description { get; set; }
        public string DefaultDescription { get; set; }
        public string Condition { get; set; }
        public string ConditionKey { get; set; }
        public string DefaultCondition { get; set; }
        public string Hardness { get; set; }
        public List<SolidWorksMaterialPurpose> Purposes { get; set; }
        public string MaterialModel { get; set; }
        public string Units { get; set; }
        public SolidWorksMaterialProperties Properties { get; set; }
        public SolidWorksMaterialSource Source { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Has no initializer; it is null until assigned.
        /// </summary>
        public List<SolidWorksMaterialState> HeatTreatmentStates { get; set; }
        /// <summary>Null when the catalogue sent none or locked them.</summary>
        public List<SolidWorksMaterialAnalogue> Analogues { get; set; }

        /// <summary>
        /// For example, with Name "  ", DefaultName null and Designation " AB 1 ", the result is
        /// "AB 1". When all four are blank, the result is "".
        /// </summary>
        public string DisplayName => FirstText(Name, DefaultName, Designation, Code);

        /// <summary>
        /// Whitespace-only strings count as blank, and the result is never null. It is internal
        /// static so the state and purpose classes below reuse the same order-based rule.
        /// </summary>
        internal static string FirstText(params string[] texts)
        {
            return (texts.FirstOrDefault(text => !string.IsNullOrWhiteSpace(text)) ?? "").Trim();
        }
    }

    /// <summary>A heat-treatment state with its own properties.</summary>
    internal sealed class SolidWorksMaterialState
    {
        public string ConditionKey { get; set; }
        public string ConditionCode { get; set; }
        public string Condition { get; set; }
        public string DefaultCondition { get; set; }
        public string Hardness { get; set; }
        public SolidWorksMaterialProperties Properties { get; set; }

        /// <summary>
        /// ConditionKey is not one of the fallbacks; only Condition, DefaultCondition and
        /// ConditionCode are tried, in that order.
        /// </summary>
        public string GetConditionText()
        {
            return SolidWorksMaterial.FirstText(Condition, DefaultCondition, ConditionCode);
        }

        /// <summary>
        /// Returns the condition text, so wherever the platform displays an item through ToString,
        /// a state shows as its condition.
        /// </summary>
        public override string ToString()
        {
            return GetConditionText();
        }
    }

    internal sealed class SolidWorksMaterialPurpose
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Falls back from Name to Code; it is "" when both are blank.
        /// </summary>
        public string DisplayName => SolidWorksMaterial.FirstText(Name, Code);
    }

    internal sealed class SolidWorksMaterialGroup
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string DefaultName { get; set; }
    }

    internal sealed class SolidWorksMaterialAnalogue
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string DefaultName { get; set; }
        public string Designation { get; set; }
        public List<string> Standards { get; set; }
        public string EquivalenceCode { get; set; }
        public string EquivalenceName { get; set; }
        public string Notes { get; set; }
    }

    internal sealed class SolidWorksMaterialProperties
    {
        public SolidWorksMaterialPropertyValue ElasticModulus { get; set; }
        public SolidWorksMaterialPropertyValue PoissonsRatio { get; set; }
        public SolidWorksMaterialPropertyValue ShearModulus { get; set; }
        public SolidWorksMaterialPropertyValue MassDensity { get; set; }
        public SolidWorksMaterialPropertyValue TensileStrength { get; set; }
        public SolidWorksMaterialPropertyValue CompressiveStrength { get; set; }
        public SolidWorksMaterialPropertyValue YieldStrength { get; set; }
        public SolidWorksMaterialPropertyValue ThermalExpansionCoefficient { get; set; }
        public SolidWorksMaterialPropertyValue ThermalConductivity { get; set; }
        public SolidWorksMaterialPropertyValue SpecificHeat { get; set; }
        public SolidWorksMaterialPropertyValue Damping { get; set; }
        public SolidWorksMaterialPropertyValue Elongation { get; set; }
    }

    internal sealed class SolidWorksMaterialPropertyValue
    {
        /// <summary>
        /// Null means no value was given; the unit is kept as text and nothing converts it.
        /// </summary>
        public double? Value { get; set; }
        public string Unit { get; set; }
    }

    internal sealed class SolidWorksMaterialCatalog
    {
        /// <summary>
        /// The three lists start empty; Pagination has no initializer and stays null until set.
        /// </summary>
        public List<SolidWorksMaterial> Materials { get; set; } = new List<SolidWorksMaterial>();
        public List<SolidWorksMaterialGroup> Groups { get; set; } = new List<SolidWorksMaterialGroup>();
        public List<SolidWorksMaterialPurpose> Purposes { get; set; } = new List<SolidWorksMaterialPurpose>();
        public SolidWorksMaterialPagination Pagination { get; set; }
    }
}
