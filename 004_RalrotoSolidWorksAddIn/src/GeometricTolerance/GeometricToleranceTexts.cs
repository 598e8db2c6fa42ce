/*
 * Resolves each visible text of the reference window through AddInText, using a dotted key built
 * from a section prefix. Window labels use the window prefix plus a fixed name. Row texts combine
 * a catalog, modifier or selection prefix with the row's Key and a column name. Nothing is cached,
 * so each property read or method call does a fresh lookup.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using Ralroto.SolidWorksAddIn.Localization;

	internal sealed class GeometricToleranceTexts
	{
		private const string WindowPrefix = "GeometricToleranceReferenceWindow.";

		private const string CharacteristicPrefix = "GeometricToleranceCatalog.";

		private const string ModifierPrefix = "GeometricToleranceModifiers.";

		private const string SelectionPrefix = "GeometricToleranceSelection.";

		public string WindowTitle => Get("WindowTitle");

		public string Heading => Get("Heading");

		public string Subtitle => Get("Subtitle");

		public string CharacteristicsTab => Get("CharacteristicsTab");

		public string ModifiersTab => Get("ModifiersTab");

		public string SelectionTab => Get("SelectionTab");

		public string CharacteristicColumn => Get("CharacteristicColumn");

		public string PictureColumn => Get("PictureColumn");

		public string ControlsColumn => Get("ControlsColumn");

		public string ApplicationsColumn => Get("ApplicationsColumn");

		public string TolerancesColumn => Get("TolerancesColumn");

		public string ExampleColumn => Get("ExampleColumn");

		public string DatumColumn => Get("DatumColumn");

		public string SymbolColumn => Get("SymbolColumn");

		public string NameColumn => Get("NameColumn");

		public string PlacementColumn => Get("PlacementColumn");

		public string PurposeColumn => Get("PurposeColumn");

		public string StandardColumn => Get("StandardColumn");

		public string RequirementColumn => Get("RequirementColumn");

		public string RecommendedColumn => Get("RecommendedColumn");

		public string TypicalCaseColumn => Get("TypicalCaseColumn");

		public string GuideValueColumn => Get("GuideValueColumn");

		public string NoteColumn => Get("NoteColumn");

		public string PlaceButton => Get("PlaceButton");

		public string ReadyHint => Get("ReadyHint");

		public string NoDrawingHint => Get("NoDrawingHint");

		/// <summary>
		/// Enum values are joined by name: ToleranceGroup.Form gives GroupForm and the key
		/// GeometricToleranceReferenceWindow.GroupForm.
		/// </summary>
		public string GetGroup(ToleranceGroup group)
		{
			return Get("Group" + group);
		}

		/// <summary>
		/// Looked up under the window prefix; the overload taking a selection hint reads a row text
		/// instead.
		/// </summary>
		public string GetDatum(DatumRequirement datum)
		{
			return Get("Datum" + datum);
		}

		private static string Get(string name)
		{
			// The full key is the window prefix plus the name, and the bare name is passed as the
			// second argument. For example, Heading looks up
			// GeometricToleranceReferenceWindow.Heading.
			return AddInText.Get(WindowPrefix + name, name);
		}

		/// <summary>
		/// Characteristic texts share CharacteristicPrefix and differ only by column name, so one
		/// Key yields four texts.
		/// </summary>
		public string GetName(GeometricCharacteristic characteristic)
		{
			return GetRowText(CharacteristicPrefix, characteristic.Key, "Name");
		}

		public string GetControls(GeometricCharacteristic characteristic)
		{
			return GetRowText(CharacteristicPrefix, characteristic.Key, "Controls");
		}

		public string GetApplications(GeometricCharacteristic characteristic)
		{
			return GetRowText(CharacteristicPrefix, characteristic.Key, "Applications");
		}

		public string GetTolerances(GeometricCharacteristic characteristic)
		{
			return GetRowText(CharacteristicPrefix, characteristic.Key, "Tolerances");
		}

		/// <summary>
		/// Uses ModifierPrefix, so a characteristic and a modifier with the same Key still read
		/// different texts.
		/// </summary>
		public string GetName(ToleranceModifier modifier)
		{
			return GetRowText(ModifierPrefix, modifier.Key, "Name");
		}

		public string GetPlacement(ToleranceModifier modifier)
		{
			return GetRowText(ModifierPrefix, modifier.Key, "Placement");
		}

		public string GetPurpose(ToleranceModifier modifier)
		{
			return GetRowText(ModifierPrefix, modifier.Key, "Purpose");
		}

		public string GetRequirement(ToleranceSelectionHint hint)
		{
			return GetRowText(SelectionPrefix, hint.Key, "Requirement");
		}

		public string GetDatum(ToleranceSelectionHint hint)
		{
			return GetRowText(SelectionPrefix, hint.Key, "Datum");
		}

		public string GetTypicalCase(ToleranceSelectionHint hint)
		{
			return GetRowText(SelectionPrefix, hint.Key, "TypicalCase");
		}

		public string GetGuideValue(ToleranceSelectionHint hint)
		{
			return GetRowText(SelectionPrefix, hint.Key, "GuideValue");
		}

		public string GetNote(ToleranceSelectionHint hint)
		{
			return GetRowText(SelectionPrefix, hint.Key, "Note");
		}

		private static string GetRowText(string prefix, string rowKey, string column)
		{
			// For example, prefix GeometricToleranceCatalog., row Flatness and column Name look up
			// GeometricToleranceCatalog.Flatness.Name and pass Flatness.Name as the second
			// argument.
			string key = rowKey + "." + column;
			return AddInText.Get(prefix + key, key);
		}
	}
}
