/*
 * Concrete panel for transceivers. It shows the instrument's startup text in a read-only box, and
 * its Upgrade button's Tag is routed through the base click handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Panels;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Instrument
{
	/// <summary>
	/// Transceiver Instrument panel.
	/// </summary>
	public partial class TransceiverInstrPanel
		: InstrPanel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TransceiverInstrPanel"/> class.
		/// </summary>
		/// <param name="instr">The instr.</param>
		public TransceiverInstrPanel(Instr instr)
			: base(instr)
		{
			// DataContext is set before InitializeComponent, so bindings in the markup resolve
			// against the Instr from the start.
			DataContext = instr;
			InitializeComponent();
			richTextBoxStatus.Text = instr.CurrentInfo();
		}

		/// <summary>
		/// Return Diagnostic Panel
		/// </summary>
		public override DiagnosticPanel DiagnosticPanel
		{
			// This panel has no diagnostic tabs, so callers get null.
			get { return null; }
		}
	}
}
