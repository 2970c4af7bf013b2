namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Helpers
{
	/// <summary>
	/// Delegate types shared by the instrument code.
	/// </summary>
	public static class GenericDelegates
	{
		/// <summary>
		/// A method that takes nothing and returns nothing.
		/// </summary>
		public delegate void NoOutputNoInput();
	}
}
