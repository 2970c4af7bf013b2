/*
 * Stand-in for the front-panel framework: its dialogs, plain windows built in code.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Agilent.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.Models;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp;

namespace Agilent.ModularInstruments.Common.Sfp.Dialogs
{
	/// <summary>
	/// Asks for a logical name; OK closes it with DialogResult true.
	/// </summary>
	public abstract class LogicalNameDialog : Window
	{
		private readonly StackPanel mPanel = new StackPanel { Margin = new Thickness(10) };

		protected LogicalNameDialog(string title)
		{
			Title = title;
			SizeToContent = SizeToContent.WidthAndHeight;
			Content = mPanel;
		}

		public string LogicalName { get; protected set; }

		public string Description { get; protected set; }

		/// <summary>
		/// Shows <paramref name="input"/> under <paramref name="label"/>.
		/// </summary>
		protected void AddField(string label, Control input)
		{
			mPanel.Children.Add(new Label { Content = label });
			mPanel.Children.Add(input);
		}

		/// <summary>
		/// Adds the OK button; <paramref name="accept"/> reads the fields before the dialog closes.
		/// </summary>
		protected void AddOkButton(System.Action accept)
		{
			Button ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(0, 10, 0, 0) };
			ok.Click += (sender, e) =>
			{
				accept();
				DialogResult = true;
			};
			mPanel.Children.Add(ok);
		}
	}

	/// <summary>
	/// Asks for the name and description to save the connection under.
	/// </summary>
	public class SaveLogicalNameDialog : LogicalNameDialog
	{
		public SaveLogicalNameDialog(AgilentIviConfigStore configStore)
			: base("Save Connection")
		{
			ComboBox name = new ComboBox { IsEditable = true, ItemsSource = configStore.LogicalNames, MinWidth = 250 };
			TextBox description = new TextBox();
			AddField("Logical name", name);
			AddField("Description", description);
			AddOkButton(() =>
			{
				LogicalName = name.Text;
				Description = description.Text;
			});
		}
	}

	/// <summary>
	/// Asks which of the store's logical names to delete.
	/// </summary>
	public class DeleteLogicalNameDialog : LogicalNameDialog
	{
		public DeleteLogicalNameDialog(AgilentIviConfigStore configStore)
			: base("Delete Connection")
		{
			ListBox names = new ListBox { ItemsSource = configStore.LogicalNames, MinWidth = 250, MinHeight = 100 };
			AddField("Logical name", names);
			AddOkButton(() => LogicalName = (string)names.SelectedItem);
		}
	}

	public static class InfoMessage
	{
		public static void ShowError(string message, Window owner)
		{
			MessageBox.Show(owner, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}

namespace Agilent.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard
{
	/// <summary>
	/// Shows the modules a core replacement concerns.
	/// </summary>
	public class WizardWindow : Window
	{
		public WizardWindow(AbstractDriverWrapper driver, List<ModuleItemInfo> modules)
		{
			Title = "Core Replacement";
			Width = 640;
			Height = 240;
			Content = new DataGrid { ItemsSource = modules, IsReadOnly = true };
		}
	}
}

namespace Agilent.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.Models
{
	public class ModuleItemInfo
	{
		public string ModuleName { get; set; }
		public bool LicenseUpdate { get; set; }
		public string SerialNumber { get; set; }
		public string ManufacturingNumber { get; set; }
		public string HostIdentifier { get; set; }
		public string NewSerialNumber { get; set; }
	}
}
