/*
 * Holds an example tolerance value and its datum letters, and turns them into the cells of the
 * example column.
 */
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using System.Collections.Generic;
	using System.Globalization;

	internal sealed class ToleranceExample
	{
		private const string DiameterSign = "⌀";

		public ToleranceExample(double value, bool isDiameterZone, params string[] datums)
		{
			Value = value;
			IsDiameterZone = isDiameterZone;
			Datums = datums;
		}

		public double Value { get; }

		public bool IsDiameterZone { get; }

		public string[] Datums { get; }

		public List<string> GetCells()
		{
			// Format 0.00# keeps two or three decimals: 0.05 gives 0.05, 0.1 gives 0.10 and 0.125
			// gives 0.125. The separator follows the current culture.
			string number = Value.ToString("0.00#", CultureInfo.CurrentCulture);
			List<string> cells = new List<string>
			{
				IsDiameterZone ? DiameterSign + number : number
			};
			cells.AddRange(Datums);
			return cells;
		}
	}
}
