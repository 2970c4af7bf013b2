/*
 * Stand-in for the module driver: the simulated receiver and source modules, the transceiver that
 * pairs them, and the factory that opens either.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
	/// <summary>
	/// A driver session of the transceiver.
	/// </summary>
	public interface ITRxModule
	{
	}

	/// <summary>
	/// Opens a single module or a transceiver pair.
	/// </summary>
	public interface ITRxModuleFactory
	{
		IInstrument CreateModule(string address, string model, string options, bool simulate);

		ITRxModule CreateTransceiver(string receiverAddress, string sourceAddress, string options, bool simulate);
	}

	/// <summary>
	/// Opens simulated modules; <c>simulate</c> is not read, since there is no hardware to open, and
	/// the simulation reads no option.
	/// </summary>
	public class TRxModuleFactory : ITRxModuleFactory
	{
		public IInstrument CreateModule(string address, string model, string options, bool simulate)
		{
			if (model == Transceiver.ReceiverGenericName)
				return new ReceiverModule(address);
			if (model == Transceiver.SourceGenericName)
				return new SourceModule(address);
			throw new ArgumentException("Unknown module model " + model);
		}

		public ITRxModule CreateTransceiver(string receiverAddress, string sourceAddress, string options, bool simulate)
		{
			return new Transceiver(new ReceiverModule(receiverAddress), new SourceModule(sourceAddress));
		}
	}

	/// <summary>
	/// A receiver module and a source module driven as one instrument.
	/// </summary>
	public class Transceiver : IInstrument, ITRxModule
	{
		public const string ReceiverGenericName = "Receiver";
		public const string SourceGenericName = "Source";
		public const string TrxGenericName = "Transceiver";

		public static List<string> SupportedSourceGenericName
		{
			get { return new List<string> { SourceGenericName }; }
		}

		public static List<string> SupportedReceiverGenericName
		{
			get { return new List<string> { ReceiverGenericName }; }
		}

		public Transceiver(ReceiverModule receiver, SourceModule source)
		{
			ReceiverModule = receiver;
			SourceModule = source;
		}

		public ReceiverModule ReceiverModule { get; private set; }

		public SourceModule SourceModule { get; private set; }

		public string LicenseModelName
		{
			get { return TrxGenericName; }
		}

		/// <summary>The options held in flash.</summary>
		public string Options
		{
			get { return SecureSettings.OptionSummary; }
		}

		/// <summary>The licence server stand-in holds no licence.</summary>
		public string InstalledLicenses
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// True when the serial number in flash is set and is the receiver's own.
		/// </summary>
		public bool SerialNumberValid
		{
			get { return !string.IsNullOrEmpty(SecureSettings.SerialNumber) && SecureSettings.SerialNumber == ReceiverModule.SerialNumber; }
		}

		public SecureSettings SecureSettings
		{
			get { return ReceiverModule.SecureSettings; }
		}

		/// <summary>The licence server stand-in refuses every licence.</summary>
		public bool ValidateCoreReplacementLicense(string feature, string serialNumber, string replacementId)
		{
			return false;
		}

		/// <summary>
		/// Puts the manufacturing number back in flash when <paramref name="serialNumber"/> is the one there.
		/// </summary>
		public bool RemoveSerialNumberFromFlash(string model, string serialNumber, string manufacturingNumber)
		{
			if (SecureSettings.SerialNumber != serialNumber)
				return false;
			SecureSettings.SerialNumber = manufacturingNumber;
			return true;
		}

		/// <summary>
		/// Clears the options held in flash; the simulated flash holds none.
		/// </summary>
		public bool OptionReset()
		{
			return true;
		}

		public string GetModules()
		{
			return ReceiverGenericName + "," + SourceGenericName;
		}

		public object GetModule(string name)
		{
			return ReceiverModule.GetModule(name) ?? SourceModule.GetModule(name);
		}

		public string SerialNumber
		{
			get { return ReceiverModule.SerialNumber; }
		}

		public string InstrumentCapability
		{
			get { return CommonModule.Capability("ITransceiver", "IReceiver", "ISource"); }
		}

		public void Apply()
		{
			ReceiverModule.Apply();
			SourceModule.Apply();
		}
	}
}

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
	/// <summary>
	/// The simulated receiver module.
	/// </summary>
	public class ReceiverModule : CommonModule, IInstrument, IReceiver
	{
		private static readonly Dictionary<string, Dictionary<string, string>> RegisterMap = new Dictionary<string, Dictionary<string, string>>
		{
			{ "Downconverter", new Dictionary<string, string> { { "Gain", "Enable,0,1;Level,1,7" }, { "Attenuator", "Value,0,6" } } },
			{ "Digitizer", new Dictionary<string, string> { { "Control", "Run,0,1;Mode,1,2;Decimation,4,4" } } }
		};

		public ReceiverModule(string address)
			: base(Transceiver.ReceiverGenericName, "IReceiver", address, RegisterMap,
				ModuleEvent.Trigger, ModuleEvent.Unlocked, ModuleEvent.Overload)
		{
		}
	}
}

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
	/// <summary>
	/// The simulated source module.
	/// </summary>
	public class SourceModule : CommonModule, IInstrument, ISource
	{
		private static readonly Dictionary<string, Dictionary<string, string>> RegisterMap = new Dictionary<string, Dictionary<string, string>>
		{
			{ "Synthesizer", new Dictionary<string, string> { { "Frequency", "Coarse,0,16;Fine,16,16" } } },
			{ "Output", new Dictionary<string, string> { { "Level", "Enable,0,1;Power,1,8" } } }
		};

		public SourceModule(string address)
			: base(Transceiver.SourceGenericName, "ISource", address, RegisterMap,
				ModuleEvent.Trigger, ModuleEvent.Unlocked, ModuleEvent.Unleveled)
		{
		}
	}
}
