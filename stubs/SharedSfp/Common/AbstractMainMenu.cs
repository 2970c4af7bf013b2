/*
 * Stand-in for the front-panel framework: the menus of the main window. Each item's Tag is its
 * action; a click on the View menu's Refresh refreshes the instrument, Exit closes the window, Help
 * and About show the instrument's help and about text, and every other click goes to the
 * instrument's MenuHandler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.ModularInstruments.Common.Sfp
{
	/// <summary>
	/// Actions of the framework's own menu items.
	/// </summary>
	public enum ActionCommonItemTags
	{
		SaveInstrumentState,
		RecallInstrumentState,
		Save,
		Refresh,
		refreshInstrumentConfiguration,
		LiveMode,
		OpenFirmareToolBox,
		SaveConnection,
		DeleteConnection,
		AboutRefresh
	}

	public abstract class AbstractMainMenu
	{
		public const bool ELIPSIS = true;
		public const bool NO_ELIPSIS = false;

		/// <summary>
		/// The top-level menus, in the order the menu bar shows them.
		/// </summary>
		protected internal readonly List<MenuItem> mMainMenu = new List<MenuItem>();
		private readonly CommonInstrument mInstrument;

		protected AbstractMainMenu(GenericInstrument theGenericInstrument, CommonInstrument theInstrument)
		{
			mInstrument = theInstrument;
		}

		public MenuItem CreateFileMenu()
		{
			MenuItem file = AddMenu("File");
			file.Items.Add(GetNewMenuItem("Save Connection", ELIPSIS, ActionCommonItemTags.SaveConnection));
			file.Items.Add(GetNewMenuItem("Delete Connection", ELIPSIS, ActionCommonItemTags.DeleteConnection));
			file.Items.Add(GetNewMenuItem("Refresh Configuration", NO_ELIPSIS, ActionCommonItemTags.refreshInstrumentConfiguration));
			file.Items.Add(GetNewMenuItem("Save Instrument State", ELIPSIS, ActionCommonItemTags.SaveInstrumentState));
			file.Items.Add(GetNewMenuItem("Recall Instrument State", ELIPSIS, ActionCommonItemTags.RecallInstrumentState));
			file.Items.Add(GetNewMenuItem("Save", NO_ELIPSIS, ActionCommonItemTags.Save));
			file.Items.Add(NewItem("Exit", null, (sender, e) => Globals.mainWindow.Close()));
			return file;
		}

		public MenuItem CreateViewMenu()
		{
			return AddMenu("View");
		}

		public void CreateHelpMenu()
		{
			MenuItem help = AddMenu("Help");
			help.Items.Add(NewItem("Help", null, (sender, e) =>
				Process.Start(new ProcessStartInfo(Path.Combine(mInstrument.HelpDirectory, mInstrument.HelpFile)) { UseShellExecute = true })));
			help.Items.Add(NewItem("About", null, (sender, e) =>
			{
				mInstrument.MenuHandler(NewItem("About", ActionCommonItemTags.AboutRefresh, null));
				MessageBox.Show(mInstrument.Description + Environment.NewLine + mInstrument.Copyright + Environment.NewLine + mInstrument.OtherAboutInfo, "About");
			}));
		}

		/// <summary>
		/// Removes the child of <paramref name="menu"/> whose Tag is <paramref name="tag"/>.
		/// </summary>
		public void RemoveMenuItem(MenuItem menu, object tag)
		{
			foreach (MenuItem item in menu.Items)
			{
				if (Equals(item.Tag, tag))
				{
					menu.Items.Remove(item);
					return;
				}
			}
		}

		/// <summary>
		/// An item whose click performs <paramref name="tag"/>.
		/// </summary>
		public MenuItem GetNewMenuItem(string header, bool elipsis, object tag)
		{
			return NewItem(elipsis ? header + "..." : header, tag, OnMenuClick);
		}

		private void OnMenuClick(object sender, RoutedEventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			if (ActionCommonItemTags.Refresh.Equals(item.Tag))
				mInstrument.Refresh();
			else
				mInstrument.MenuHandler(item);
			e.Handled = true;
		}

		private MenuItem AddMenu(string header)
		{
			MenuItem menu = new MenuItem { Header = header };
			mMainMenu.Add(menu);
			return menu;
		}

		private static MenuItem NewItem(string header, object tag, RoutedEventHandler click)
		{
			MenuItem item = new MenuItem { Header = header, Tag = tag };
			if (click != null)
				item.Click += click;
			return item;
		}
	}
}
