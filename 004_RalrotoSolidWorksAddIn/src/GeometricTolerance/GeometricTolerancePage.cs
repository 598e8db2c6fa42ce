/*
 * Starts the native tolerance command in the active drawing and reports whether it started. False
 * means either that no drawing is active or that RunCommand returned false; only the latter is
 * logged.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using Ralroto.SolidWorksAddIn;

	internal sealed class GeometricTolerancePage
	{
		private const int GeometricToleranceCommandId = 58;

		private readonly SldWorks _application;

		public GeometricTolerancePage(SldWorks application)
		{
			_application = application;
		}

		public bool Open()
		{
			if (!(_application.IActiveDoc2 is DrawingDoc))
			{
				return false;
			}

			if (_application.RunCommand(GeometricToleranceCommandId, string.Empty))
			{
				return true;
			}

			AddInDiagnosticsLog.WriteWarning("GTPAGE-001", "The native Geometric Tolerance command did not start.");
			return false;
		}
	}
}
