/*
 * Entry point for the reference window. It checks that the active document is a drawing, keeps at
 * most one window open and brings that one forward on repeat requests. One GeometricTolerancePage
 * is created here and handed to each window it opens. Dispose closes any window still showing.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using System;

	using Ralroto.SolidWorksAddIn;

	internal sealed class GeometricToleranceCommand : IDisposable
	{
		private readonly SldWorks _application;

		private readonly GeometricTolerancePage _page;

		private GeometricToleranceReferenceWindow _window;

		public GeometricToleranceCommand(SldWorks application)
		{
			_application = application;
			_page = new GeometricTolerancePage(application);
		}

		public bool IsAvailable()
		{
			return _application.IActiveDoc2 is DrawingDoc;
		}

		public void ShowReference()
		{
			// Any exception is written to the diagnostics log in full and reported to the user
			// with only its message.
			try
			{
				if (!(_application.IActiveDoc2 is DrawingDoc))
				{
					ShowMessage("[GTCMD-001] Open a drawing before placing geometric tolerances.");
					return;
				}

				ShowWindow();
			}
			catch (Exception exception)
			{
				AddInDiagnosticsLog.WriteError("GTCMD-002", exception.ToString());
				ShowMessage("[GTCMD-002] The geometric tolerance reference was not opened. " + exception.Message);
			}
		}

		private void ShowWindow()
		{
			// A second request activates the open window instead of creating another.
			if (_window != null)
			{
				_window.Activate();
				return;
			}

			_window = new GeometricToleranceReferenceWindow(_page);
			_window.Closed += HandleWindowClosed;
			SolidWorksOwnerWindow.SetOwner(_window);
			_window.Show();
		}

		private void HandleWindowClosed(object sender, EventArgs e)
		{
			// Clearing the field lets the next ShowWindow build a new window; Close in Dispose
			// also ends here through the Closed event.
			_window.Closed -= HandleWindowClosed;
			_window = null;
		}

		public void Dispose()
		{
			if (_window != null)
			{
				_window.Close();
			}
		}

		private void ShowMessage(string message)
		{
			_application.SendMsgToUser2(message, (int)swMessageBoxIcon_e.swMbStop, (int)swMessageBoxBtn_e.swMbOk);
		}
	}
}
