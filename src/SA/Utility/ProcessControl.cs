using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Agilent.SA.WindowsAPI;

namespace Agilent.SA.Utility
{
	/// <summary>
	/// Class to terminate a process on Vista 
	/// </summary>
	public class ProcessControl
	{
		private struct PROCESSENTRY32
		{
			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			public IntPtr th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public int pcPriClassBase;
			public uint dwFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szExeFile;
		};
			
		#region Win32 Interop
		private const int PROCESS_QUERY_INFORMATION = 1024;
		private const int PROCESS_SET_INFORMATION = 512;
		private const int PROCESS_SET_QUOTA = 256;
		private const int PROCESS_TERMINATE = 1;
		private const int PROCESS_ALL_ACCESS = 2035711;
		private const int PROCESS_CREATE_PROCESS = 128;
		private const int PROCESS_CREATE_THREAD = 2;
		private const int PROCESS_DUP_HANDLE = 64;
		private const int PROCESS_SUSPEND_RESUME = 32768;
		private const int PROCESS_VM_OPERATION = 8;
		private const int PROCESS_VM_READ = 16;
		private const int PROCESS_VM_WRITE = 32;
		private const UInt32 TH32CS_SNAPPROCESS = 0x00000002;

		[DllImport("kernel32.dll")]
		private static extern int Process32First(
			IntPtr hSnapshot,
			ref PROCESSENTRY32 lppe);

		[DllImport("kernel32.dll")]
		private static extern int Process32Next(
			IntPtr hSnapshot,
			ref PROCESSENTRY32 lppe);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr CreateToolhelp32Snapshot(
			UInt32 dwFlags,
			UInt32 th32ProcessID);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(
			IntPtr hSnapshot);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int GetCurrentProcess();

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int GetCurrentProcessId();

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr OpenProcess(
			int dwDesiredAccess,
			int bInheritHandle,
			int dwProcessId);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int SetPriorityClass(
			IntPtr hProcess,
			int dwPriorityClass);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int GetPriorityClass(
			IntPtr hProcess);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int TerminateProcess(
			IntPtr hProcess,
			int uExitCode);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int GetProcessWorkingSetSize(
			IntPtr hProcess,
			ref int lpMinimumWorkingSetSize,
			ref int lpMaximumWorkingSetSize);

		[DllImport("kernel32.dll")]
		private static extern int SetProcessWorkingSetSize(
			IntPtr proc,
			int min,
			int max);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int GetLastError();

		/// <summary>
		/// Send a Windows message to a handle (window)
		/// </summary>
		/// <param name="handleWnd">handle to the window to receive the message</param>
		/// <param name="Msg">The message to be sent</param>
		/// <param name="wParam">Message parameter</param>
		/// <param name="lParam">Message parameter</param>
		/// <returns>true if the message was posted.</returns>
		[DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true)]
		public static extern bool PostMessage(IntPtr handleWnd, uint Msg, IntPtr wParam, IntPtr lParam);
		#endregion

		/// <summary>
		/// Terminate a Process with partial name, regardless of the user account.
		/// Note, process executable MUST have administrator rights to access the process.
		/// This is a very aggressive and un-gentele way to terminate a process.
		/// </summary>
		/// <param name="partialProcName">Name of the process being terminated.</param>
		/// <returns>true if successful.</returns>
		public static bool TerminateProcessByPartialName(string partialProcName)
		{
			return TerminateProc(partialProcName.ToLower(), true, false);
		}
		/// <summary>
		/// Terminate a Process with its full name, regardless of the user account.
		/// Note, process executable MUST have administrator rights to access the process.
		/// This is a very aggressive and un-gentele way to terminate a process.
		/// </summary>
		/// <param name="applicationName">Name of the process being terminated.</param>
		/// <returns>true if successful.</returns>
		public static bool TerminateProcess(string applicationName)
		{
			return TerminateProc(applicationName.ToLower(), false, false);
		}

		/// <summary>
		/// Remove one or more extensions from filepath (i.e. Receiver.tdms.xml -> Receiver)
		/// Note, also removes trailing whitespace.
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns>Extensionless file path.</returns>
		private static string RemoveExtensionFromFilepath(string filepath)
		{
			filepath = filepath.Trim();
			int extensionStartIndex = filepath.LastIndexOf('.');
			if (extensionStartIndex > 0)
				filepath = filepath.Substring(0, extensionStartIndex); 
			return filepath.Trim(); 
		}

		/// <summary>
		/// Attempt to close the app in the most graceful manner possible.
		/// This sends a WM_CLOSE message to the app, giving it an opportunity to
		/// gracefully shut down.
		/// If this method fails, try SilentlyCloseXSA().
		/// </summary>
		/// <param name="appName"> gracefully close the named application</param>
		/// <param name="allInstances"> close all instances or just the first instance found?</param>
		/// <param name="verifyClosed">re-query for exit; false means app refused to exit</param>
		/// <returns>true if the close requests were posted and, when verifying, no instance is still running.</returns>
		public static bool PolitelyCloseApp(string appName, bool allInstances = true, bool verifyClosed = true)
		{
			IntPtr mainWindowHandle = IntPtr.Zero;
			try
			{
				appName = RemoveExtensionFromFilepath(appName);
				bool success = true;

				// Get all the processes of the target application. 
				var appList = Process.GetProcessesByName(appName);

				if (appList.Any())
				{
					foreach (Process process in appList.ToList())
					{
						// Iterate over the snapshot of processes taken above.
						mainWindowHandle = process.MainWindowHandle;

						success &= PostMessage(mainWindowHandle, SAWindowsMessages.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
						Thread.Sleep(100);
						if (!allInstances)
							break;
					}
					if (verifyClosed)
					{
						// Determine if app is still running; appList can take a second to update
						appList = Process.GetProcessesByName(appName);
						if (appList.Any())
							return false; // still running.
					}
					return success;
				}
			}
			finally
			{
				mainWindowHandle = IntPtr.Zero;
			}
			return false;
		}
		
		/// <summary>
		/// Ask running instances of the xSA application to close without showing any close confirmations.
		/// Each instance is sent a WM_CLOSE_QUIET message and a request to close its main window.
		/// 
		/// Note each message is sent asynchronously and may well not be acknowledged by the remote application. In general this isn't a problem as the method is intended to be used
		/// for application clean-up.
		/// 
		/// Note this method uses PostMessage (i.e. send a request asynchronously) instead of TerminateProcess.
		/// </summary>
		/// <param name="appName">appName an appName with or without a file type suffix, i.e. such as xsa.exe. See RemoveExtensionFromFilepath()</param>
		/// <param name="allInstances">allInstances all instances will be attempted for closure; false just closes the first instance, in the order returned.</param>
		/// <param name="verifyClosed">re-query for exit; false means app refused to exit</param>
		/// <returns>true if all the close requests were accepted and, when verifying, no instance is still running.</returns>
		public static bool SilentlyCloseXSA(string appName, bool allInstances = true, bool verifyClosed = true)
		{
			IntPtr mainWindowHandle = IntPtr.Zero;
			try
			{
				appName = RemoveExtensionFromFilepath(appName);
				bool success = true;

				// Get all the processes of the target application. 
				var appList = Process.GetProcessesByName(appName); 

				if (appList.Any())
				{
					foreach (Process process in appList.ToList())
					{
						// Iterate over the snapshot of processes taken above.
						mainWindowHandle = process.MainWindowHandle;

						success &= PostMessage(mainWindowHandle, SAWindowsMessages.WM_CLOSE_QUIET, IntPtr.Zero, IntPtr.Zero);
						success &= process.CloseMainWindow();
						Thread.Sleep(100);
						if (!allInstances)
							break;
					}
					if (verifyClosed)
					{
						// Determine if app is still running; appList can take a second to update
						appList = Process.GetProcessesByName(appName); 
						if (appList.Any())
							return false; // still running.
					}
					return success;
				}
			}
			finally
			{
				mainWindowHandle = IntPtr.Zero;
			}
			return false;
		}

		/// <summary>
		/// Terminate all Processes with a partial name, regardless of the user account.
		/// Note, process executable MUST have administrator rights to access the process.
		/// This is a very aggressive and un-gentele way to terminate a process.
		/// </summary>
		/// <param name="partialProcName">Name of the process being terminated.</param>
		/// <returns>true if successful.</returns>
		public static bool TerminateProcessByPartialNameAllInstances(string partialProcName)
		{
			return TerminateProc(partialProcName.ToLower(), true, true);
		}

		public static bool TerminateProcessAllInstances(string applicationName)
		{
			return TerminateProc(applicationName.ToLower(), false, true);
		}

		private static bool TerminateProc(string procname, bool partialName, bool allInstances)
		{
			IntPtr hSnapshot = IntPtr.Zero;
			try
			{
				hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
				PROCESSENTRY32 oProcessEntry = new PROCESSENTRY32
				{
					dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32))
				};

				// Get first
				int r = Process32First(hSnapshot, ref oProcessEntry);
				if (r == 0)
				{
					return false;
				}

				// Iterate through
				do
				{
					if (partialName)
					{
						if (oProcessEntry.szExeFile.ToLower().IndexOf(procname) !=  -1)
						{
							IntPtr iHandle = ProcessControl.OpenProcess(ProcessControl.PROCESS_TERMINATE, 0, (int)oProcessEntry.th32ProcessID);
							if (iHandle != IntPtr.Zero)
							{
								ProcessControl.TerminateProcess(iHandle, 10);
								ProcessControl.CloseHandle(iHandle);
								if (!allInstances)
									return true;

							}
						}
					}
					else // full name
					{
						if (oProcessEntry.szExeFile.ToLower() == procname)
						{
							IntPtr iHandle = ProcessControl.OpenProcess(ProcessControl.PROCESS_TERMINATE, 0, (int)oProcessEntry.th32ProcessID);

							if (iHandle != IntPtr.Zero)
							{
								ProcessControl.TerminateProcess(iHandle, 10);
								ProcessControl.CloseHandle(iHandle);
								if (!allInstances)
									return true;
							}
						}
					}
				}
				while (Process32Next(hSnapshot, ref oProcessEntry) != 0);
			}
			catch 
			{
				throw;
			}
			finally
			{
				ProcessControl.CloseHandle(hSnapshot);
				hSnapshot = IntPtr.Zero;
			}
			return false;
		}

		/// <summary>
		/// Return a list of handles for processes with a certain full name.
		/// </summary>
		/// <param name="applicationName">Name of the process being inquired.</param>
		/// <returns>list of IntPtrs(aka handles)</returns>
		public static ArrayList GetProcessByName(string applicationName)
		{
			ArrayList results = new ArrayList();


			IntPtr hSnapshot = IntPtr.Zero;
			try
			{
				hSnapshot = ProcessControl.CreateToolhelp32Snapshot(ProcessControl.TH32CS_SNAPPROCESS, 0);
				ProcessControl.PROCESSENTRY32 oProcessEntry = new ProcessControl.PROCESSENTRY32();
				oProcessEntry.dwSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(ProcessControl.PROCESSENTRY32));

				// Get first
				int r = ProcessControl.Process32First(hSnapshot, ref oProcessEntry);
				if (r == 0)
				{
					return results;
				}

				string procname = applicationName.ToLower();
				// Iterate through
				do
				{
					if (oProcessEntry.szExeFile.ToLower() == procname)
					{
						results.Add(ProcessControl.OpenProcess(ProcessControl.PROCESS_QUERY_INFORMATION, 0, (int)oProcessEntry.th32ProcessID));
					}
				}
				while (ProcessControl.Process32Next(hSnapshot,ref oProcessEntry) != 0);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				ProcessControl.CloseHandle(hSnapshot);
				hSnapshot = IntPtr.Zero;
			}
			return results;
		}


		/// <summary>
		/// Verify if a process is running with partial name match (e.g. foo-2342-47). partialName is NOT case sensitive.
		/// Note, Returns true regardless of the user account.
		/// </summary>
		/// <param name="partialProcName">Name of the process that the user is curious about.</param>
		/// <returns>true if process is running.</returns>
		public static bool IsProcessByPartialNameRunning(string partialProcName)
		{
			return IsProcRunning(partialProcName.ToLower(), true);
		}

		/// <summary>
		/// Verify if a process is running with matching full name. applicationName is NOT case sensitive.
		/// Note, Returns true regardless of the user account.
		/// </summary>
		/// <param name="applicationName">Name of the process that the user is curious about.</param>
		/// <returns>true if a process with the provided name is running.</returns>
		public static bool IsProcessRunning(string applicationName)
		{
			return IsProcRunning(applicationName.ToLower(), false);
		}

		private static bool IsProcRunning(string procname, bool partialName)
		{
			IntPtr hSnapshot = IntPtr.Zero;
			try
			{
				hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
				PROCESSENTRY32 oProcessEntry = new PROCESSENTRY32
				{
					dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32))
				};

                // Get first
                int r = Process32First(hSnapshot, ref oProcessEntry);
				if (r == 0)
				{
					return false;
				}

				// Iterate through
				do
				{
					if (partialName)
					{
						if (oProcessEntry.szExeFile.ToLower().IndexOf(procname) !=  -1)
							return true;
					}
					else // full name
					{
						if (oProcessEntry.szExeFile.ToLower() == procname.ToLower())
							return true;
					}
				}
				while (Process32Next(hSnapshot, ref oProcessEntry) != 0);
			}
			catch 
			{
				throw;
			}
			finally
			{
				CloseHandle(hSnapshot);
				hSnapshot = IntPtr.Zero;
			}
			return false;
		}
	}
}
