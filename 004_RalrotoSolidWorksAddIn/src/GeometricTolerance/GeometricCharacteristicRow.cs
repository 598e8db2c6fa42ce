/*
 * Display row for one characteristic. The constructor resolves each localized text through
 * GeometricToleranceTexts, and builds the example cells, once, so the grid binds to stored values.
 * Picture may be null when no image is embedded.
 */
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using System.Collections.Generic;
	using System.Windows.Media;

	internal sealed class GeometricCharacteristicRow
	{
		public GeometricCharacteristicRow(GeometricCharacteristic characteristic, GeometricToleranceTexts texts, ImageSource picture)
		{
			Characteristic = characteristic;
			Name = texts.GetName(characteristic);
			GroupText = texts.GetGroup(characteristic.Group);
			DatumText = texts.GetDatum(characteristic.Datum);
			Controls = texts.GetControls(characteristic);
			Applications = texts.GetApplications(characteristic);
			Tolerances = texts.GetTolerances(characteristic);
			ExampleCells = characteristic.Example.GetCells();
			Picture = picture;
		}

		public GeometricCharacteristic Characteristic { get; }

		/// <summary>
		/// Read through to the characteristic rather than stored, so it always matches the catalog
		/// entry.
		/// </summary>
		public string GlyphData => Characteristic.GlyphData;

		public string Name { get; }

		public string GroupText { get; }

		public string DatumText { get; }

		public string Controls { get; }

		public string Applications { get; }

		public string Tolerances { get; }

		public List<string> ExampleCells { get; }

		public ImageSource Picture { get; }
	}
}
