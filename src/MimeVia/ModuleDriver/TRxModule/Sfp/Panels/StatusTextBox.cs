/*
 * The read-only status box of the transceiver panel. As an IControlPanel it is reached by the
 * panel's refresh walk, and each refresh reads the startup information again from the Instr that
 * is its DataContext.
 */
using System.Windows.Controls;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.ModularInstruments.Core.SharedSfp.Panels;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Instrument;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Panels
{
	/// <summary>
	/// Text box showing the instrument's startup information.
	/// </summary>
	public class StatusTextBox
		: TextBox, IControlPanel
	{
		/// <summary>
		/// Read the startup information from the Instr again.
		/// </summary>
		public void DoRefresh()
		{
			Text = ((Instr) DataContext).CurrentInfo();
		}

		/// <summary>
		/// Sets the module context.
		/// </summary>
		/// <param name="context">The context.</param>
		public void SetModuleContext(AbstractInstrModel context)
		{
			// The box takes no action on the model, so it keeps nothing.
		}
	}
}
