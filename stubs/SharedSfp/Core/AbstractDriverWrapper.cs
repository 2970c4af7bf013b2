/*
 * Stand-in for the front-panel framework: the base of a module's driver wrapper, through which the
 * framework opens the driver and reaches its registers, recording, events, logging, service values
 * and licensing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Agilent.ModularInstruments.Common.Sfp;

namespace Agilent.ModularInstruments.Core.SharedSfp
{
	/// <summary>
	/// Actions of the shared panels and menus. The values differ from every ActionCommonItemTags
	/// value; the Utility menu's tags are the actions they start.
	/// </summary>
	public enum ActionItemTags
	{
		HardwareUpgradeOption = 100,
		ActionOpenCalibrationFiles,
		CoreHardwareServiceWizard,
		FirmwareUpdate,
		DeleteAllOptions,
		Refresh,
		MenuUtilityUpgradeOptions = HardwareUpgradeOption,
		MenuUtilityChangeCoreModule = CoreHardwareServiceWizard,
		MenuUtilityOptionReset = DeleteAllOptions
	}

	/// <summary>
	/// Module events, numbered as the driver numbers them.
	/// </summary>
	public enum ModuleEvent
	{
		None,
		Trigger,
		Unlocked,
		Overload,
		Unleveled
	}

	public enum LogLevel
	{
		None,
		Error,
		Warning,
		Info,
		Debug
	}

	public enum PlaybackStatus
	{
		Playing,
		Callback,
		Stalled,
		Stopped,
		Saving,
		Loading,
		Error
	}

	public interface IDriverWrapper
	{
		/// <summary>
		/// The value of <paramref name="name"/>=value in the connection's options, else <paramref name="defaultValue"/>.
		/// </summary>
		string GetAdvancedOption(string name, string defaultValue);
	}

	/// <summary>
	/// Base of a module's driver wrapper.
	/// </summary>
	public abstract class AbstractDriverWrapper : IInstr, IDriverWrapper
	{
		protected readonly List<string> mModuleNames = new List<string>();
		protected readonly CommandHistory mCommandLog;
		private string mOptions = string.Empty;

		protected AbstractDriverWrapper(CommandHistory theCommandLog)
		{
			mCommandLog = theCommandLog;
		}

		/// <summary>
		/// Raised by NotifyApplyListeners before the driver applies its settings.
		/// </summary>
		public event EventHandler Applied;

		public string ResourceDescriptor { get; private set; }

		public void Start()
		{
		}

		/// <summary>
		/// Opens the driver at <paramref name="resource"/> (addresses joined by ',').
		/// </summary>
		public void Initialize(string resource, string model, bool simulate, string options)
		{
			ResourceDescriptor = resource;
			mOptions = options ?? string.Empty;
			CreateDriver(resource, model, simulate, mOptions);
			PostInitialize();
		}

		public string GetAdvancedOption(string name, string defaultValue)
		{
			foreach (string entry in mOptions.Split(','))
			{
				string[] pair = entry.Split(new[] { '=' }, 2);
				if (pair.Length == 2 && string.Equals(pair[0].Trim(), name, StringComparison.OrdinalIgnoreCase))
					return pair[1].Trim();
			}
			return defaultValue;
		}

		/// <summary>
		/// True for "1" and for "true" in any case.
		/// </summary>
		public static bool ParseBoolean(string value)
		{
			return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
		}

		protected void NotifyApplyListeners()
		{
			EventHandler handler = Applied;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// The names of the opened modules, joined by ','.
		/// </summary>
		public virtual string SupportedModels
		{
			get { return string.Join(",", mModuleNames); }
		}

		protected abstract void CreateDriver(string visaAddress, string model, bool simulate, string options);
		public abstract void PostInitialize();
		public abstract IInstrument IviDriver { get; }
		public abstract string SerialNumber { get; }
		public abstract XmlDocument InstrumentCapability { get; }
		public abstract string OtherAboutInfo { get; }

		public abstract void SetServiceFlag(string model, string name, string value);
		public abstract string GetServiceFlag(string model, string name);
		public abstract void SetServiceFlag(string name, string value);
		public abstract string GetServiceFlag(string name);
		public abstract bool LoggingEnabled { get; set; }
		public abstract LogLevel LoggingLevel { get; set; }
		public abstract void LoggingPrint(string baseFilename);

		public abstract void SetForceWriteRegister(string model, bool value);
		public abstract bool GetForceWriteRegister(string model);
		public abstract long ReadRegisterLockMask(string model, string groupName, string registerName);
		public abstract void WriteRegisterLockMask(string model, string groupName, string registerName, long value);
		public abstract long ReadRegister(string model, string groupName, string registerName);
		public abstract void WriteRegister(string model, string groupName, string registerName, long value);
		public abstract long ReadField(string model, string groupName, string registerName, string fieldName);
		public abstract void WriteField(string model, string groupName, string registerName, string fieldName, long value);
		public abstract string GetRegisterGroups(string model);
		public abstract string GetRegisterNames(string model, string groupName);
		public abstract List<string> GetFieldList(string model, string groupName, string registerName);
		public abstract string GetRegisterDefinition(string model, string groupName, string registerName);

		public abstract bool GetRegisterRecordingEnabled(string model);
		public abstract void SetRegisterRecordingEnabled(string model, bool state);
		public abstract void RegisterRecordingStall(string model, double delay);
		public abstract void RegisterRecordingWaitForEvent(string model, ModuleEvent which, int timeout);
		public abstract string RegisterRecordingContents(string model);
		public abstract void RegisterRecordingClear(string model);
		public abstract void RegisterRecordingPrint(string model, string path);
		public abstract void RegisterRecordingSave(string model, string path);
		public abstract void RegisterRecordingLoad(string model, string path);
		public abstract void RegisterRecordingStart(string model, int iterations, int timeout);
		public abstract void RegisterRecordingStop(string model);
		public abstract PlaybackStatus RegisterRecordingWait(string model, int timeout, out int currentIteration);
		public abstract void RegisterRecordingSynchronize(string model);

		public abstract Type ModuleEventType(string model);
		public abstract List<ModuleEvent> GetSupportedEvents(string model);
		public abstract void GenerateEvent(string model, ModuleEvent which, double delay);
		public abstract void ClearEvent(string model, ModuleEvent which);
		public abstract bool GetEventEnabled(string model, ModuleEvent which);
		public abstract void SetEventEnabled(string model, ModuleEvent which, bool enabled);
		public abstract bool GetEventStatus(string model, ModuleEvent which);
		public abstract bool WaitForEvent(string model, ModuleEvent which, int timeoutMillisec);

		public abstract string HostIdentifier { get; }
		public abstract string CoreReplacementLicenses(string model);
		public abstract string UpgradeLicenses(string model);
		public abstract string ModuleAssignments(string model);
		public abstract void RestartLicensingService(string model);
		public abstract string InstalledLicenses { get; }
		public abstract void WriteSerialNumberToFlash(string model, string serialNumber);
		public abstract string ReadSerialNumberFromFlash(string model);
		public abstract bool ValidateCoreReplacementLicense(string feature, string serialNumber, string replacementId);
		public abstract string ReadManufacturingNumberFromFlash(string model);
		public abstract bool RemoveSerialNumberFromFlash(string model, string serialNumber, string oldSerialNumber);
		public abstract void AddOption(string model, string options);
		public abstract string GetSeed(string model);
		protected abstract void ClearFlash(string model);
		protected abstract void WriteFlash(string model, string authorization);
		public abstract string ReadOption(string model);
		public abstract bool RemoveOptionLicense(string moduleName, string feature, string serialNum);
		public abstract bool VerifyOptionLicense(string moduleName, string feature);

		public abstract void SetValue(string model, string key, string value);
		public abstract string GetValue(string model, string key);
		public abstract void SetValue(string key, string value);
		public abstract string GetValue(string key);
	}
}
