/*
 * Base for instrument panels. It holds the Instr that owns it and walks the WPF logical tree to
 * reach every IControlPanel inside. Refreshing stops descending at the first IControlPanel on each
 * branch, but setting the module context keeps going into that panel's children, so nested control
 * panels get the context too. Button clicks bubble up to OnButtonClick, which forwards the clicked
 * button's Tag to Instr.OnAction.
 */
using System.Windows;
using System.Windows.Controls;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.ModularInstruments.Core.SharedSfp.Panels;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Panels;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Instrument
{
	/// <summary>
	/// Base class for Instrument Panels
	/// </summary>
	public abstract class InstrPanel
		: UserControl, IInstrPanel
	{
		/// <summary>
		/// The instr
		/// </summary>
		protected readonly Instr mInstr;

		/// <summary>
		/// Gets the diagnostic panel.
		/// </summary>
		public abstract DiagnosticPanel DiagnosticPanel { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="InstrPanel"/> class.
		/// </summary>
		/// <param name="instr">The instr.</param>
		protected InstrPanel(Instr instr)
		{
			mInstr = instr;
		}

		/// <summary>
		/// Perform refresh of ui controls
		/// </summary>
		public void DoRefresh()
		{
			DoRefresh(this);
		}

		/// <summary>
		/// A child that implements IControlPanel refreshes itself, and the walk does not visit
		/// panels nested inside it.
		/// </summary>
		private static void DoRefresh(DependencyObject root)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(root))
			{
				if (child is IControlPanel)
				{
					((IControlPanel) child).DoRefresh();
				}
				else if (child is DependencyObject)
				{
					DoRefresh((DependencyObject) child);
				}
			}
		}

		/// <summary>
		/// returns starting height
		/// </summary>
		/// <returns>returns starting height</returns>
		public double GetStartingHeight()
		{
			// Returns the Height property, which WPF leaves as NaN unless a height was set.
			return Height;
		}

		/// <summary>
		/// Get starting width
		/// </summary>
		/// <returns>returns starting width</returns>
		public double GetStartingWidth()
		{
			return Width;
		}

		/// <summary>
		/// Add a plugin module to this instrument
		/// </summary>
		/// <param name="context">The context.</param>
		public void AddModuleContext(AbstractInstrModel context)
		{
			SetModuleContext(this, context);
		}

		private static void SetModuleContext(DependencyObject root, AbstractInstrModel context)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(root))
			{
				if (child is IControlPanel)
				{
					((IControlPanel) child).SetModuleContext(context);
				}
				// This is a plain if, not else-if. After an IControlPanel gets the context, its
				// own children are searched as well.
				if (child is DependencyObject)
				{
					SetModuleContext((DependencyObject) child, context);
				}
			}
		}

		/// <summary>
		/// Handle button clicks.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		public void OnButtonClick(object source, RoutedEventArgs args)
		{
			// Only buttons that carry a Tag reach the instrument. OriginalSource is the element
			// actually clicked, so a click bubbled up from the Upgrade button in
			// TransceiverInstrPanel passes HardwareUpgradeOption to OnAction.
			if (mInstr != null && args.OriginalSource is Button && ((Button) args.OriginalSource).Tag != null)
			{
				mInstr.OnAction(((Button) args.OriginalSource).Tag, args);
			}
		}
	}
}
