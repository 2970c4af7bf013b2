namespace Agilent.SA.WindowsAPI
{
	/// <summary>
	/// This enum defines a list of windows messages that are rewritten by Mode
	/// </summary>
	public enum WindowsMessages : int
	{
		/// <summary>
		/// This message is the enter/exit Mode message
		/// </summary>
		WM_XSAMODESWITCHED,
		/// <summary>
		/// This message is for toggling between the current and previous modes.  Implemented to support external apps that need to toggle.
		/// </summary>
		WM_XSAMODEPREVIOUS,
		/// <summary>
		/// This message is sent when the Mode application is initialized
		/// </summary>
		WM_LOADINGAPP
	}
}
