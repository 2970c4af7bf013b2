/*
 * Stand-in for the front-panel framework: the shared connection store, panel and model contracts,
 * and the licence upgrade dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

namespace Agilent.ModularInstruments.Core.SharedSfp.Ivi
{
	/// <summary>
	/// The connection store of one driver.
	/// </summary>
	public class SharedIviConfigStore : AgilentIviConfigStore
	{
		public SharedIviConfigStore(string driverName)
			: base(driverName)
		{
		}
	}
}

namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
	/// <summary>
	/// The model a panel's control panels act on.
	/// </summary>
	public abstract class AbstractInstrModel
	{
		public abstract bool OnAction(object action, object args);
	}
}

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
	/// <summary>
	/// A control inside an instrument panel that shows a model.
	/// </summary>
	public interface IControlPanel
	{
		void DoRefresh();

		void SetModuleContext(AbstractInstrModel context);
	}

	/// <summary>
	/// The instrument's main panel.
	/// </summary>
	public interface IInstrPanel
	{
		void DoRefresh();

		double GetStartingHeight();

		double GetStartingWidth();
	}
}

namespace Agilent.ModularInstruments.Core.SharedSfp.HardwareUpgradeOptions
{
	public class UpgradeOptionsInfo
	{
		public string ModuleName { get; set; }
		public string UpgradeOption { get; set; }
		public string SerialNumber { get; set; }
		public string Description { get; set; }
		public bool IsSelected { get; set; }
	}

	/// <summary>
	/// The upgrade options of the instrument and the removal of the selected ones.
	/// </summary>
	public class HardwareUpgradeViewModel : INotifyPropertyChanged
	{
		private readonly AbstractDriverWrapper mDriver;
		private ObservableCollection<UpgradeOptionsInfo> mHardwareList = new ObservableCollection<UpgradeOptionsInfo>();

		public HardwareUpgradeViewModel(AbstractDriverWrapper driver, string hostIdentifier)
		{
			mDriver = driver;
			HostIdentifier = hostIdentifier;
		}

		public string HostIdentifier { get; private set; }

		public ObservableCollection<UpgradeOptionsInfo> HardwareList
		{
			get { return mHardwareList; }
			set
			{
				mHardwareList = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("HardwareList"));
			}
		}

		public event EventHandler OptionsRemoved;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Removes the licences of the selected rows, then raises OptionsRemoved.
		/// </summary>
		internal void RemoveSelected()
		{
			foreach (UpgradeOptionsInfo option in HardwareList.Where(row => row.IsSelected).ToList())
				mDriver.RemoveOptionLicense(option.ModuleName, option.UpgradeOption, option.SerialNumber);
			if (OptionsRemoved != null)
				OptionsRemoved(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Lists the view model's HardwareList with a button that removes the selected options.
	/// </summary>
	public class HardwareUpgradeView : Window
	{
		public HardwareUpgradeView()
		{
			Title = "Upgrade Licenses";
			Width = 640;
			Height = 320;

			TextBlock host = new TextBlock { Margin = new Thickness(5) };
			host.SetBinding(TextBlock.TextProperty, new Binding("HostIdentifier") { StringFormat = "Host identifier: {0}" });
			DataGrid list = new DataGrid { Margin = new Thickness(5), CanUserAddRows = false };
			list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("HardwareList"));
			Button remove = new Button { Content = "Remove", Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
			remove.Click += (sender, e) => ((HardwareUpgradeViewModel)DataContext).RemoveSelected();

			DockPanel layout = new DockPanel();
			DockPanel.SetDock(host, Dock.Top);
			DockPanel.SetDock(remove, Dock.Bottom);
			layout.Children.Add(host);
			layout.Children.Add(remove);
			layout.Children.Add(list);
			Content = layout;
		}
	}
}
