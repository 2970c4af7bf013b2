using Agilent.SA.WindowsAPI;
using System;
using System.Diagnostics;
using System.Threading;

namespace Agilent.SA.Utility
{
	public class Terminator
	{
		/**************************************************
		\brief	Terminate Xsa.exe and/or LaunchXsa.exe.
	
		Ensure that LaunchXsa.exe and/or Xsa.exe aren't running.
	
		\param	confirmXsaKill - send request then wait 60s; LaunchXsa is fast, xsa takes a while
		\return	true if successful
		**************************************************/
		public static bool TerminateXsaExe(bool confirmXsaKill = true)
		{
			try
			{
				bool launchSuccess = true;
				string process = "LaunchXSA.exe" ;
				if (ProcessControl.IsProcessRunning(process))
				{
					launchSuccess = ProcessControl.TerminateProcess(process);
					ReportResult(process, launchSuccess);
				}

				bool xsaSuccess = true;
				process = "Agilent.SA.xSA.exe" ;
				if (ProcessControl.IsProcessRunning(process))
				{
					var startTime = DateTime.Now;
					xsaSuccess = ProcessControl.SilentlyCloseXSA(process, true, true); 
					ReportResult(process, xsaSuccess);

					if (confirmXsaKill)
						xsaSuccess = ConfirmTermination(process, xsaSuccess, 60);
				}

				return launchSuccess && xsaSuccess;
			}
			catch (Exception exception)
			{
				Trace.WriteLine("Error Attempting to shut down Xsa: " + exception.Message);
			}
			return false;
		}

		private static bool ConfirmTermination(string process, bool success, int waitForNormalExitSeconds)
		{
			// After issuing a termination instruction, wait an adequate period of time for the process to exit normally.
			for (int i = 0; i < waitForNormalExitSeconds; ++i)
			{
				if (!ProcessControl.IsProcessRunning(process))
				{
					success = true;
					break;
				}
						
				Thread.Sleep(1000);
			}

			// In the event that the process did not terminate normally it must be forced shut-down.
			// Caveat- In the event that the process is currently terminating normally this can cause an exception when it later tries to access the control wrapper.
			if (ProcessControl.IsProcessRunning(process))
			{
				if (ProcessControl.IsProcessRunning(process)) //  sometimes there is a race condition between the above check.
				{
					success = ProcessControl.TerminateProcessAllInstances(process);
					ReportResult(process, success);
				}
			}
			return success;
		}

		private static void ReportResult(string process, bool success)
		{
			Trace.WriteLine(string.Format("{0} to terminate {1}.", success ? "succeeded" : "FAILED (or is in the middle of shutting down)", process));
		}

	}
}
