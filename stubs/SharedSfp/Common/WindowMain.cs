/*
 * Stand-in for the front-panel framework: the main window. It opens the connection it is given (there
 * is no hardware search here), shows the instrument's menus and panel, and closes the instrument
 * with the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Agilent.ModularInstruments.Common.Sfp.Ivi;

namespace Agilent.ModularInstruments.Common.Sfp
{
	public class WindowMain : Window
	{
		/// <summary>
		/// Opened when no resource names are given: a receiver and a source, receiver first.
		/// </summary>
		private const string SimulatedResources = "PXI0::10-0.0::INSTR,PXI0::11-0.0::INSTR";

		private readonly IInstrumentFactory mFactory;
		private readonly Dictionary<string, string> mVidPidToModel;
		private readonly Menu mMenuBar = new Menu();
		private readonly DockPanel mLayout = new DockPanel();
		private CommonInstrument mInstrument;

		public WindowMain(Application application, IInstrumentFactory factory, AgilentIviConfigStore configStore,
			string resourceFilter, Dictionary<string, string> vidPidToModel, bool showAllModels)
		{
			mFactory = factory;
			mVidPidToModel = vidPidToModel;
			Width = 640;
			Height = 480;
			DockPanel.SetDock(mMenuBar, Dock.Top);
			mLayout.Children.Add(mMenuBar);
			Content = mLayout;
			Globals.mainWindow = this;
		}

		/// <summary>
		/// Opens <paramref name="resourceNames"/> (addresses joined by ',', receiver first) in
		/// simulation and shows the instrument; false when the connection fails.
		/// </summary>
		public bool DoStartup(string options, string resourceNames, bool ledActivation, bool startup)
		{
			string[] addresses = (string.IsNullOrEmpty(resourceNames) ? SimulatedResources : resourceNames).Split(',');
			string model = mVidPidToModel.Values.First();
			mInstrument = mFactory.CreateInstrument(new GenericInstrument(addresses, model));

			Exception error;
			if (!mInstrument.Open(addresses, true, new[] { model }, options, out error))
			{
				ErrorReporter.ReportError("Unable to open " + string.Join(",", addresses), error);
				return false;
			}

			foreach (MenuItem menu in mInstrument.mMenu.mMainMenu)
				mMenuBar.Items.Add(menu);
			Title = mInstrument.Description;
			return true;
		}

		/// <summary>
		/// Shows the instrument's panel below the menu bar.
		/// </summary>
		public void SetMainPanel(UserControl panel)
		{
			if (mLayout.Children.Count > 1)
				mLayout.Children.RemoveAt(1);
			mLayout.Children.Add(panel);
		}

		protected override void OnClosed(EventArgs e)
		{
			if (mInstrument != null)
				mInstrument.CloseInstr();
			base.OnClosed(e);
		}
	}
}
