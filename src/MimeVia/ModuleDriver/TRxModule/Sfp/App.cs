/*
 * Starts the WPF driver application by reading up to three command-line arguments, creating a
 * shared IVI configuration store and showing the main window. Before startup runs, any running xSA
 * processes are closed. The window is closed if DoStartup fails. The class is its own instrument
 * factory: CreateInstrument passes the config store to each MainInstrument, so it only gets a
 * store between its creation and the clearing of the field after DoStartup returns. Unhandled
 * dispatcher exceptions are reported.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp.Ivi;
using Agilent.SA.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application, IInstrumentFactory
	{
		private WindowMain mMainWindow;
		private AgilentIviConfigStore mConfigStore;


		public void AppStartup(object sender, StartupEventArgs e)
		{
			string lOptions = "";
			string lResourceNamesFilter = "";
			bool ledactivationOptions = false;


			if (e.Args.Length > 0)
			{
				// The "showallmodels" check ignores case; any other first argument is kept with
				// its original casing.
				var lArg1 = e.Args[0].ToLower();
				if (lArg1 != "showallmodels")
					lOptions = e.Args[0];
			}

			if (e.Args.Length > 1)
			{
				lResourceNamesFilter = e.Args[1];
			}

			if (e.Args.Length > 2)
			{
				// Boolean.Parse accepts only "true" or "false" (any case) and throws on other
				// text.
				ledactivationOptions = Boolean.Parse(e.Args[2]);
			}

			Debug.SetLogFilePath("TRxModule");

			mConfigStore = new SharedIviConfigStore("AgTRxModule");
			// Handle change in DriverWrapper's SoftwareModuleName in mapping from 506 to 504.0+ 
			mConfigStore.RequiredSoftwareModule = DriverWrapper.SoftwareModuleName;


			mMainWindow = new WindowMain(this, this, mConfigStore, "PXI?*INSTR", DriverWrapper.VidPidToModelMap, false);
			mMainWindow.Show();

			// This can block for about a minute while xSA is asked to close and then forcibly
			// ended.
			Terminator.TerminateXsaExe();
			if (!mMainWindow.DoStartup(lOptions, lResourceNamesFilter, ledactivationOptions, true))
				mMainWindow.Close();
			mMainWindow  = null;
			mConfigStore = null;
		}

		private void ApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			ErrorReporter.ReportError(e.Exception);

		    e.Handled = true; // means application wont crash
		}

		#region IInstrumentFactory Members
		public CommonInstrument CreateInstrument(GenericInstrument gInstr)
		{
			return new MainInstrument(gInstr, mConfigStore);
		}
		#endregion
	}
}
