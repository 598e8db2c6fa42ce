/*
 * Pairs a selection hint's text Key with the characteristic Keys it recommends, in lookup order.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	internal sealed class ToleranceSelectionHint
	{
		public ToleranceSelectionHint(string key, params string[] characteristicKeys)
		{
			Key = key;
			CharacteristicKeys = characteristicKeys;
		}

		public string Key { get; }

		public string[] CharacteristicKeys { get; }
	}
}
