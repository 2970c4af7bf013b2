/*
 * Drives the transceiver control panel. The constructor checks the driver's capability document
 * for the ITransceiver interface; if it is present, it builds the panel and model and hands the
 * model to every control panel inside. Buttons and menu items route their Tag values into
 * OnAction, which dispatches to handlers for connections, option upgrades, the service wizard,
 * option reset, configuration reload and refresh. All handlers share the driver wrapper, config
 * store and main instrument given to the constructor, and the dialogs they open are modal and
 * owned by the application's main window. Handler failures are reported through ErrorReporter
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Dialogs;
using Agilent.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard;
using Agilent.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.Models;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp;
using Agilent.ModularInstruments.Core.SharedSfp.HardwareUpgradeOptions;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.ModularInstruments.Core.SharedSfp.Panels;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Helpers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Models;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Panels;
using Microsoft.Win32;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Instrument
{
	/// <summary>
	/// Instrument for Transceiver Model
	/// </summary>
	public class Instr
		: INotifyPropertyChanged
	{
		/// <summary>
		/// Stays null when the capability check in the constructor fails; GetMainPanel then returns
		/// null.
		/// </summary>
		private readonly InstrPanel mMainPanel;
		private readonly TransceiverInstrPanel mTransceiverPanel;
		private readonly DriverWrapper mDriver;
		private readonly CommonInstrument mInstr;
		private readonly AgilentIviConfigStore mConfigStore;
		private readonly TransceiverModel mTransceiverModel;

		/// <summary>
		/// Initializes a new instance of the <see cref="Instr"/> class.
		/// </summary>
		/// <param name="theMainInstrument">The main instrument.</param>
		/// <param name="driver">The driver.</param>
		/// <param name="configStore">The configuration store.</param>
		public Instr(CommonInstrument theMainInstrument, DriverWrapper driver, AgilentIviConfigStore configStore)
		{
			mDriver = driver;
			mInstr = theMainInstrument;
			mConfigStore = configStore;

			// IsInterfaceSupported needs exactly one matching Interface node, so the panel and
			// model are built only when ITransceiver is listed once.
			if (IsInterfaceSupported(mDriver.InstrumentCapability, "ITransceiver"))
			{
				// mDriver is already assigned above. The panel's constructor needs it because it
				// calls CurrentInfo on this instance.
				mTransceiverPanel = new TransceiverInstrPanel(this);
				mTransceiverModel = new TransceiverModel(mDriver);
				mTransceiverPanel.AddModuleContext(mTransceiverModel);
				
				mMainPanel = mTransceiverPanel;
			}

			mInstr.ErrorStatus = false;
			mInstr.InstrumentStatus = string.Empty;

			RegisterSequence = "# Resync\r\n105, 0x00000\r\n101, 0x00018\r\n64, 0x00004\r\n99, 0x00000";

			try
			{
				// Opens the key read-only. A missing key leaves key null and the check is skipped,
				// and any exception from the registry read is swallowed, so construction always
				// completes.
				using RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent\\M9305", false);
				if (key != null)
				{
					string installLocation = key.GetValue("InstallLocation", string.Empty) as string;
					// ToUpper makes the match case-insensitive. For example, an InstallLocation of
					// c:\windows\temp is reported, while an empty or missing value is not.
					if (!string.IsNullOrEmpty(installLocation) && installLocation.ToUpper().Contains("WINDOWS"))
					{
						ErrorReporter.ReportError(string.Format(
							"Damaged installation detected.\nPlease notify Sam Doe. Please provide recent activities (uninstall, reboot, update, etc.).\nInstallLocation={0}\nTo eliminate this message, set correct install location in registry key:\n[HKLM\\SOFTWARE\\Wow6432\\Agilent\\M9305] InstallLocation (for 64 bit Windows)\n[HKLM\\SOFTWARE\\Agilent\\M9305] InstallLocation (for 32 bit Windows)\n(this does not fix the problem - just gets rid of this message, sorry!)",
							installLocation));
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Gets the main panel.
		/// </summary>
		/// <returns></returns>
		public UserControl GetMainPanel()
		{
			return mMainPanel;
		}

		/// <summary>
		/// Closes this instance.
		/// </summary>
		public void Close()
		{
		}

		/// <summary>
		/// Menu Handler
		/// </summary>
		/// <param name="selectedItem">The selected item.</param>
		/// <returns>return false to indicate not passed to disabled</returns>
		public bool MenuHandler(MenuItem selectedItem)
		{
			// Menu items carry their action in Tag, so the menu and button paths both end in
			// OnAction, with the MenuItem itself passed as args.
			return OnAction(selectedItem.Tag, selectedItem);
		}

		/// <summary>
		/// Actions for this instrument
		/// The handler returns true to indicate this is to be passed to disables, or false to inhibit further processing.
		/// If all handlers return true, the control is disabled.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="args">The args.</param>
		/// <returns>return false to indicate not passed to disabled</returns>
		public bool OnAction(object action, object args)
		{
			try
			{
				// The common tag set is tried first. An action matching none of its cases falls
				// through to the instrument-specific set, and one matching neither ends at the
				// final return false.
				switch ((ActionCommonItemTags) action)
				{
					case ActionCommonItemTags.refreshInstrumentConfiguration:
						// Reloads the store with RequiredSoftwareModule set to this driver's
						// module name. The case returns false, so the action is not passed on.
						mConfigStore.RequiredSoftwareModule = DriverWrapper.SoftwareModuleName;
						mConfigStore.Load(mConfigStore.PreferredLocation);
						return false;
					// LiveMode, the firmware toolbox and calibration files have no work here and
					// only return true.
					case ActionCommonItemTags.LiveMode:
						return true;
					case ActionCommonItemTags.OpenFirmareToolBox:
						return true;
					case ActionCommonItemTags.SaveConnection:
						DoSaveConnection();
						return true;
					case ActionCommonItemTags.DeleteConnection:
						DoDeleteConnection();
						return true;
					case ActionCommonItemTags.AboutRefresh:
						RefreshAboutInformation();
						return false;
				}

				switch ((ActionItemTags) action)
				{
					case ActionItemTags.ActionOpenCalibrationFiles:
						return true;
					case ActionItemTags.CoreHardwareServiceWizard:
						DoCoreReplacementWizard();
						return true;
					case ActionItemTags.HardwareUpgradeOption:
						DoHardwareUpgradeOption();
						return true;
					case ActionItemTags.FirmwareUpdate:
						DoFirmwareUpdate();
						return true;
					case ActionItemTags.DeleteAllOptions:
						DoOptionReset();
						return true;
					case ActionItemTags.Refresh:
						Refresh();
						return true;
				}
			}
			catch (Exception e)
			{
				// Any failure from the casts or from a handler is reported together with the
				// action's value, and the method then returns false.
				ErrorReporter.ReportError(string.Format("Error handling action: {0}", action), e);
			}

			return false;
		}

		private void DoSaveConnection()
		{
			try
			{
				// Reloads the store with RequiredSoftwareModule emptied, unlike the refresh
				// action, which sets it to the driver's module name.
				mConfigStore.RequiredSoftwareModule = string.Empty;
				mConfigStore.Load(mConfigStore.PreferredLocation);

				LogicalNameDialog dlg = new SaveLogicalNameDialog(mConfigStore)
				{
					Owner = System.Windows.Application.Current.MainWindow,
				};

				// ShowDialog returns true only when the user confirms; otherwise nothing is
				// written.
				if (dlg.ShowDialog() == true)
				{
					// Stores this driver's module name, resource descriptor and current
					// configuration under the chosen name, replacing any entry that already has
					// that name.
					mConfigStore.CreateOrReplaceLogicalInstrument(
						dlg.LogicalName,
						dlg.Description,
						DriverWrapper.SoftwareModuleName,
						mDriver.ResourceDescriptor,
						mDriver.InstrumentConfiguration);
				}
			}
			catch (Exception e)
			{
				// Errors are reported and also shown to the user. They never leave this method, so
				// OnAction still returns true.
				ErrorReporter.ReportError(e);
				InfoMessage.ShowError(
					"Error during save connection:\n" + e.Message,
					System.Windows.Application.Current.MainWindow);
			}
		}

		private void DoDeleteConnection()
		{
			try
			{
				mConfigStore.RequiredSoftwareModule = string.Empty;
				mConfigStore.Load(mConfigStore.PreferredLocation);

				LogicalNameDialog dlg = new DeleteLogicalNameDialog(mConfigStore)
				{
					Owner = System.Windows.Application.Current.MainWindow,
				};

				if (dlg.ShowDialog() == true)
				{
					// The store is changed only after the user confirms the name to delete.
					mConfigStore.DeleteLogicalInstrument(dlg.LogicalName);
				}
			}
			catch (Exception e)
			{
				ErrorReporter.ReportError(e);
				InfoMessage.ShowError(
					"Error during delete:\n" + e.Message,
					System.Windows.Application.Current.MainWindow);
			}
		}

		/// <summary>
		/// Refresh the panel and all of its children from the driver.
		/// </summary>
		public void Refresh()
		{
			// WPF controls may only be touched on their dispatcher thread. From any other thread,
			// Invoke runs this same method there synchronously, where CheckAccess is then true.
			if (mMainPanel.Dispatcher.CheckAccess())
			{
				try
				{
					mMainPanel.DoRefresh();
				}
				catch (Exception e)
				{
					ErrorReporter.ReportError("Error performing refresh: " + e.Message, e);
				}
			}
			else
			{
				GenericDelegates.NoOutputNoInput refresh = Refresh;
				mMainPanel.Dispatcher.Invoke(refresh);
			}
		}

		private IEnumerable<UpgradeOptionsInfo> GetModules(string lics, string serial)
		{
			List<UpgradeOptionsInfo> modules = new List<UpgradeOptionsInfo>();

			// Parses lics as entries separated by ';', each of the form module_option,serial. For
			// example, with lics "M1_OPT1,S100;M1_OPT2,S200;junk" and serial "S100": the first
			// entry is kept unless VerifyOptionLicense says OPT1 is already licensed, the second
			// is dropped because S200 differs, and junk has no '_' and is skipped, as is an entry with no ','.
			foreach (string info in lics.Split(new []{ ';' }))
			{
				string[] pairs = info.Split(new[] { '_' });
				if (pairs == null || pairs.Length <= 1)
				{
					continue;
				}
				string moduleName = pairs[0];
				string[] upgradeOptionSerialNumber = pairs[1].Split(new[] { ',' });
				if (upgradeOptionSerialNumber.Length <= 1)
				{
					continue;
				}
				string upgradeOption = upgradeOptionSerialNumber[0];
				string serialNumber = upgradeOptionSerialNumber[1];
				try
				{
					if (mDriver.VerifyOptionLicense(moduleName, upgradeOption))
					{
						continue;
					}

					if (serialNumber.Equals(serial))
					{
						UpgradeOptionsInfo info1 = new UpgradeOptionsInfo()
						{
							ModuleName = moduleName,
							UpgradeOption = upgradeOption,
							SerialNumber = serialNumber,
							Description = string.Empty,
							IsSelected = false
						};
						modules.Add(info1);
					}
				}
				catch (Exception e)
				{
					// A failing check skips only that entry, and the remaining entries are still
					// parsed.
					ErrorReporter.ReportError(string.Format("Error with option {0} on module {1}: ", upgradeOption, moduleName) + e.Message, e);
				}
			}
			return modules;
		}

		/// <summary>
		/// Gets current instrument info.
		/// </summary>
		/// <returns></returns>
		public string CurrentInfo()
		{
			string statusString = "Trx startup information:\n";
			// SerialNumberValid decides whether the real number or a warning line is shown. The
			// result is three newline-terminated lines: the header, the serial and the model.
			if ((mDriver.mDriver as Transceiver).SerialNumberValid)
			{
				statusString = statusString + "Serial Number: "+mDriver.SerialNumber+"\n";
			}
			else
			{
				statusString = statusString + "Serial Number: IS NOT VALID!!!\n";
			}

			statusString = statusString + "Instrument Model: " + mDriver.LicenseModelName + "\n";
			return statusString;
		}

		/// <summary>
		/// Services visibility.
		/// </summary>
		/// <value>
		/// The service visibility.
		/// </value>
		public Visibility ServiceVisibility
		{
			get
			{
				// Reads the Service advanced option with "0" as its default, so the service UI
				// stays collapsed unless that option parses as true.
				return !AbstractDriverWrapper.ParseBoolean(mDriver.GetAdvancedOption("Service", "0"))
							? Visibility.Collapsed
							: Visibility.Visible;
			}
		}

		/// <summary>
		/// Gets or sets the register sequence.
		/// </summary>
		/// <value>
		/// The register sequence.
		/// </value>
		public string RegisterSequence { get; set; }

		/// <summary>
		/// Occurs when a property changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// Copying the handler to a local keeps a concurrent unsubscribe between the null check
			// and the call from leaving it null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void DoOptionReset()
		{
			// Not wrapped in try, so an exception from OptionReset reaches OnAction's catch
			// instead.
			if (!mDriver.OptionReset())
			{
				ErrorReporter.ReportError("Unable to reset options");
				MessageBox.Show("Unable to reset options", "Option Reset", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			
			MessageBox.Show("Option reset successful", "Option Reset", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void DoHardwareUpgradeOption()
		{	
			try
			{
				var viewModel = new HardwareUpgradeViewModel(mDriver, mDriver.HostIdentifier)
				{
					HardwareList = GetUpgradableModules()
				};
				// Subscribed before the modal dialog opens, so removals made during the session
				// rebuild the list.
				viewModel.OptionsRemoved += OptionsRemoved;
				var dialog = new HardwareUpgradeView
				{
					Owner = System.Windows.Application.Current.MainWindow,
					DataContext = viewModel
				};
				dialog.ShowDialog();
			}
			catch (Exception e)
			{
				ErrorReporter.ReportError(e);
			}
		}

		private void OptionsRemoved(object sender, EventArgs e)
		{
			var model = sender as HardwareUpgradeViewModel;
			if (model != null)
			{
				// Rebuilds the list, so it reflects the driver's license state after the removal.
				model.HardwareList = GetUpgradableModules();
			}
		}

		private ObservableCollection<UpgradeOptionsInfo> GetUpgradableModules()
		{
			ObservableCollection<UpgradeOptionsInfo> hardwareModules = new ObservableCollection<UpgradeOptionsInfo>();
			string checkSumStatus = string.Empty;
			string serial = mDriver.ReadSerialNumberFromFlash(checkSumStatus);
			string lics = mDriver.UpgradeLicenses(checkSumStatus);
			if (!String.IsNullOrEmpty(lics))
			{
				foreach (var u in GetModules(lics, serial))
				{
					hardwareModules.Add(u);
				}
			}
			// When nothing survives GetModules, a single entry with an empty UpgradeOption is
			// added, so the dialog always gets at least one row for this module.
			if (hardwareModules.Count == 0)
			{
				var module = mDriver.mDriver as Transceiver;
				// Falls back to Transceiver.TrxGenericName as the module name when the wrapped
				// driver is not a Transceiver.
				string moduleName = module != null ? module.LicenseModelName : Transceiver.TrxGenericName;
				hardwareModules.Add(new UpgradeOptionsInfo(){ ModuleName = moduleName, UpgradeOption = string.Empty, SerialNumber = mDriver.ReadSerialNumberFromFlash(Transceiver.TrxGenericName)});
			}
			return hardwareModules;
		}

		private void DoCoreReplacementWizard()
		{
			try
			{
				List<ModuleItemInfo> modules = new List<ModuleItemInfo>();
				string checkSumStatus = string.Empty;
				string serialNumber = mDriver.ReadSerialNumberFromFlash(checkSumStatus);
				string hostIdentifier = mDriver.HostIdentifier;
				string manufacturingNumber = mDriver.ReadManufacturingNumberFromFlash(checkSumStatus);
				bool licenseUpdate = false;
				// LicenseUpdate is true only when the flash serial equals the manufacturing
				// number. For example, S100 and S100 gives true, while S100 and M200 gives false.
				if (serialNumber == manufacturingNumber)
				{
					licenseUpdate = true;
				}
				var module = mDriver.mDriver as Transceiver;
				string moduleName = module != null ? module.LicenseModelName : Transceiver.TrxGenericName;
				ModuleItemInfo info = new ModuleItemInfo()
				{
					ModuleName = moduleName,
					LicenseUpdate = licenseUpdate,
					SerialNumber = serialNumber,
					ManufacturingNumber = manufacturingNumber,
					HostIdentifier = hostIdentifier,
					NewSerialNumber = string.Empty
				};
				modules.Add(info);
				// The wizard always receives a one-element list describing this module, with
				// NewSerialNumber left empty.
				var wizard = new WizardWindow(mDriver, modules) { Owner = System.Windows.Application.Current.MainWindow };
				wizard.ShowDialog();
			}
			catch (Exception e)
			{
				ErrorReporter.ReportError(e);
			}
		}

		private void DoFirmwareUpdate()
		{
		}

		private static bool IsInterfaceSupported(XmlDocument capability, string name)
		{
			const string format = "//InstrumentCapability/General/Supported/Interface[. = '{0}']";
			string xpath = string.Format(format, name);
			XmlNodeList nodes = capability.SelectNodes(xpath);
			// Exactly one match counts. Zero matches, or the same interface listed twice, both
			// give false.
			return nodes.Count == 1;
		}

		private void RefreshAboutInformation()
		{
			// Copies the driver's about text onto the main instrument; OnAction returns false
			// afterwards.
			mInstr.OtherAboutInfo = mDriver.OtherAboutInfo;
		}
	}
}
