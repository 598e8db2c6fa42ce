/*
 * Loads the embedded picture for a characteristic by a resource name built from its Key.
 */
namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using System.Windows.Media;

	using Ralroto.SolidWorksAddIn;

	internal static class GeometricToleranceImageService
	{
		private const string ResourcePrefix = "Ralroto.SolidWorksAddIn.GeometricTolerance.";

		/// <summary>
		/// Example: key "Flatness" gives
		/// "Ralroto.SolidWorksAddIn.GeometricTolerance.Flatness.png".
		/// </summary>
		public static string GetResourceName(GeometricCharacteristic characteristic)
		{
			return ResourcePrefix + characteristic.Key + ".png";
		}

		public static ImageSource GetPicture(GeometricCharacteristic characteristic)
		{
			string resourceName = GetResourceName(characteristic);
			ImageSource picture = AddInPictureLoader.Load(resourceName);

			// A missing picture is only logged; null is still returned and stored in the row, so
			// the window opens without that image.
			if (picture == null)
			{
				AddInDiagnosticsLog.WriteWarning(
					"GTIMAGE-001",
					"The picture " + resourceName + " is not embedded in the add-in.");
			}

			return picture;
		}
	}
}
