/*
 * A user control holding a fixed set of diagnostic tabs declared in markup, with a method to drop
 * any of them at run time.
 */
using System.Windows;
using System.Windows.Controls;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.ModularInstruments.Core.SharedSfp.Panels;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Helpers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Models;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Panels
{
	/// <summary>
	/// Interaction logic for DiagnosticPanel.
	/// </summary>
	public partial class DiagnosticPanel
		: UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticPanel"/> class.
		/// </summary>
		public DiagnosticPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Remove a tab from this Diagnostics Panel
		/// </summary>
		/// <param name="item">The item.</param>
		public void Remove(object item)
		{
			// The tabs are declared directly in the markup, so Items holds the TabItem objects
			// themselves. Passing one of the named fields, such as mRFIOTab, takes that tab out of
			// the control.
			mDiagnosticTabs.Items.Remove(item);
		}
	}
}
