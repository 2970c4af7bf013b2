using System.Runtime.InteropServices;

namespace Agilent.SA.WindowsAPI
{
	public class SAWindowsMessages
	{
		#region strings
		private static uint _modeSwitched = 0;
		private static uint _modePrevious = 0;
		private static uint _loadingApp   = 0;
		#endregion

		static SAWindowsMessages()
		{
			RegisterMessages();
		}

		/// <summary>
		/// WM_QUERYENDSESSION
		/// The WM_QUERYENDSESSION message is sent when the user chooses to end the session or when an application calls one of the system shutdown functions. If any application returns zero, the session is not ended. The system stops sending WM_QUERYENDSESSION messages as soon as one application returns zero.
		/// After processing this message, the system sends the WM_ENDSESSION message with the wParam parameter set to the results of the WM_QUERYENDSESSION message.
		/// </summary>
		public const uint WM_QUERYENDSESSION = 0x0011;

		/// <summary>
		/// WM_ENDSESSION
		/// The WM_ENDSESSION message is sent to an application after the system processes the results of the WM_QUERYENDSESSION message.
		/// The WM_ENDSESSION message informs the application whether the session is ending.
		/// </summary>
		public const uint WM_ENDSESSION = 0x0016;

		/// <summary>
		/// WM_CLOSE
		///	The WM_CLOSE message is sent as a signal that a window or an application should terminate.
		/// </summary>
		public const uint WM_CLOSE = 0x0010;

		/// <summary>
		/// ENDSESSION_LOGOFF
		/// The user is logging off when processing the WM_ENDSESSION message
		/// </summary>
		public const long ENDSESSION_LOGOFF = 0x80000000;

		/// <summary>
		/// ENDSESSION_CLOSEAPP
		/// The application is being shut down or updated using the Restart Manager.
		/// </summary>
		public const long  ENDSESSION_CLOSEAPP = 1;

		/// <summary>
		/// ENDSESSION_CRITICAL
		/// The application is forced to shut down.
		/// </summary>
		public const long ENDSESSION_CRITICAL = 0x40000000;

		/// <summary>
		/// WM_APP
		/// </summary>
		public const uint WM_APP = 0x8000;
		/// <summary>
		/// WM_USER
		/// </summary>
		public const uint WM_USER = 0x0400;

		/// <summary>
		/// WM_FIRST_CUSTOM_MSG
		/// </summary>
		public const uint WM_FIRST_CUSTOM_MSG = WM_USER;

		/// <summary>
		/// WM_CLOSE_QUIET
		/// Do not show any window close confirmations.
		/// </summary>
		public const uint WM_CLOSE_QUIET = (WM_APP + WM_CLOSE);

		#region DLL Imports

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll",CharSet=CharSet.Auto)]
		static extern int SendNotifyMessage(System.IntPtr hwnd,System.IntPtr wMsg,System.IntPtr wParam,System.IntPtr lParam);

		[DllImport("user32", EntryPoint = "PostMessage")]
		//	HWND_BROADCAST
		//	0xffff
		//	Broadcasts the message to all top-level windows in the system, including disabled or invisible unowned windows, overlapped windows, and pop-up windows. The message is not sent to child windows.
		// Note
		//	Message senders should use the RegisterWindowMessage function to obtain a unique message for inter-application communication.
		//	The system allows a maximum of 0xC000 message numbers for the RegisterWindowMessage function. Note that applications share these message numbers. If the number of messages currently being used by all applications on the system reaches 0xC000, all subsequent calls to the RegisterWindowMessage function fail.
		private static extern int PostMessageA(System.IntPtr hwnd,System.IntPtr wMsg,System.IntPtr wParam,System.IntPtr lParam);

		[DllImport("user32", EntryPoint = "SendMessage")]
		private static extern int SendMessageA(System.IntPtr hWnd,System.IntPtr wMsg,System.IntPtr wParam,System.IntPtr lParam);

		#endregion




		#region

		private static void RegisterMessages()
		{
			if (_modeSwitched == 0)
			{
				_modeSwitched = RegisterWindowMessage(WindowsMessages.WM_XSAMODESWITCHED.ToString());
			}

			if (_modePrevious == 0)
			{
				_modePrevious = RegisterWindowMessage(WindowsMessages.WM_XSAMODEPREVIOUS.ToString());
			}

			if (_loadingApp == 0)
			{
				_loadingApp = RegisterWindowMessage(WindowsMessages.WM_LOADINGAPP.ToString());
			}
		}

		public static bool IsMessageModeSwitched(int msg)
		{
			if (msg == _modeSwitched)
				return true;
			else
				return false;
		}

		public static bool IsMessageModePrevious(int msg)
		{
			if (msg == _modePrevious)
				return true;
			else
				return false;
		}

		public static void MessageModeSwitched()
		{
			// HWND_BROADCAST (0xFFFF)  This handle is a pseudo-handle that causes the message to be sent to all top-level windows in the system, including disabled or invisible unowned windows.
			// An application working with these messages should not use WM_USER + x and directly compute the message value, rather it should use the RegisterWindowMessage function
			// to obtain a unique message for inter-application communication.
			PostMessageA(new System.IntPtr(0xFFFF), new System.IntPtr(_modeSwitched), System.IntPtr.Zero, System.IntPtr.Zero);
		}

		public static void MessageModePrevious()
		{
			PostMessageA(new System.IntPtr(0xFFFF), new System.IntPtr(_modePrevious), System.IntPtr.Zero, System.IntPtr.Zero);

		}

		private static System.IntPtr _mainWindowHandle = System.IntPtr.Zero;
		public static System.IntPtr MainWindowHandle
		{
			set { _mainWindowHandle = value; }
		}


		public static void LoadingApplicationMessage()
		{
			if (_mainWindowHandle != System.IntPtr.Zero)
			{
				SendMessageA(_mainWindowHandle, new System.IntPtr(_loadingApp), System.IntPtr.Zero, System.IntPtr.Zero);
			}
		}

		public static bool IsMessageLoadingApp(int msg)
		{
			if (msg == _loadingApp)
				return true;
			else
				return false;
		}


		#endregion
	}
}
