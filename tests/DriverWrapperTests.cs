/*
 * Tests that a DriverWrapper, opened over the in-memory receiver and source modules, routes each
 * call to the right module and reports what those modules compute. Each test opens a wrapper
 * through Connect, which records into a CommandHistory that is new for each test, because xUnit
 * builds a new class instance per test. The tests then check one area at a time: connecting,
 * identity, registers, recording and playback, events, logging, service flags and values,
 * licensing and flash. Expected numbers follow from the slots in the addresses and from the
 * register maps. Files written to temporary paths are deleted at the end of the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.SharedSfp;
using Xunit;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Tests
{
	/// <summary>
	/// The jobs of DriverWrapper, connected by Initialize as the framework's Open connects it.
	/// </summary>
	public class DriverWrapperTests
	{
		/// <summary>
		/// The first number after "::" in each address is the slot, so these two addresses give
		/// slots 10 and 11.
		/// </summary>
		private const string Pair = "PXI0::10-0.0::INSTR,PXI0::11-0.0::INSTR";
		private const string Rx = Transceiver.ReceiverGenericName;
		private const string Tx = Transceiver.SourceGenericName;

		private readonly CommandHistory mHistory = new CommandHistory();

		/// <summary>
		/// Simulate is passed as true. The options string defaults to empty, so a single address is
		/// refused unless a test passes "singleAllowed".
		/// </summary>
		private DriverWrapper Connect(string resource = Pair, string model = Rx, string options = "")
		{
			DriverWrapper driver = new DriverWrapper(mHistory);
			driver.Initialize(resource, model, true, options);
			return driver;
		}

		private static string TempPath()
		{
			// A GUID in "N" format is 32 hex digits with no hyphens, so each call gives a new file
			// name in the temp folder.
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		}

		/// <summary>Reaches the flash writes the framework makes through the wrapper.</summary>
		private class FlashDriver : DriverWrapper
		{
			/// <summary>
			/// Gives the tests a way to call the wrapper's ClearFlash and WriteFlash, and brings
			/// its own history.
			/// </summary>
			public FlashDriver() : base(new CommandHistory()) { }

			public void Clear(string model) { ClearFlash(model); }

			public void Write(string model, string authorization) { WriteFlash(model, authorization); }
		}

		#region Connect

		[Fact]
		public void PairOpensReceiverAtTheAddressOfItsModel()
		{
			DriverWrapper receiverFirst = Connect();
			Assert.Equal("Receiver,Source", receiverFirst.SupportedModels);
			// With the receiver model, the receiver opens at the first address (slot 10) and the
			// source at the second (slot 11). Naming the source model swaps the two.
			Assert.Equal(10, ((ReceiverModule)receiverFirst.ReceiverDriver).Slot);
			Assert.Equal(11, ((SourceModule)receiverFirst.SourceDriver).Slot);

			DriverWrapper sourceFirst = Connect(Pair, Tx);
			Assert.Equal(11, ((ReceiverModule)sourceFirst.ReceiverDriver).Slot);
			Assert.Equal(10, ((SourceModule)sourceFirst.SourceDriver).Slot);
		}

		[Fact]
		public void SingleModuleNeedsSingleAllowed()
		{
			// A single address without the "singleAllowed" option throws, and the message names
			// the option.
			Exception refused = Assert.ThrowsAny<Exception>(() => Connect("PXI0::10-0.0::INSTR"));
			Assert.Contains("singleAllowed", refused.Message);

			DriverWrapper source = Connect("PXI0::12-0.0::INSTR", Tx, "singleAllowed");
			Assert.IsType<SourceModule>(source.SourceDriver);
			Assert.Equal(12, source.Slot);
			// Only the source was opened, so asking for the receiver throws.
			Assert.ThrowsAny<Exception>(() => source.ReceiverDriver);
		}

		[Fact]
		public void WrongAddressCountOrModelIsRefused()
		{
			// Three addresses are refused, and so is a model other than Receiver or Source.
			Assert.ThrowsAny<Exception>(() => Connect(Pair + ",PXI0::12-0.0::INSTR"));
			Exception wrongModel = Assert.ThrowsAny<Exception>(() => Connect(Pair, "Analyzer"));
			Assert.Equal("Incorrect Module selected", wrongModel.Message);
		}

		#endregion

		#region Identity and about

		[Fact]
		public void SerialNumberIsUnknownUntilConnected()
		{
			Assert.Equal("Unknown", new DriverWrapper(mHistory).SerialNumber);
			// With the source model first, the receiver sits at slot 11, and "SIM{0:D5}" gives
			// SIM00011.
			Assert.Equal("SIM00011", Connect(Pair, Tx).SerialNumber);
		}

		[Fact]
		public void CapabilityListsTheTransceiverOnceAndIsEmptyOnError()
		{
			XmlDocument capability = Connect().InstrumentCapability;
			// The transceiver's capability lists ITransceiver, IReceiver and ISource. Here
			// ITransceiver must appear exactly once.
			Assert.Equal(1, capability.SelectNodes("//InstrumentCapability/General/Supported/Interface[. = 'ITransceiver']").Count);

			// A wrapper that was never connected returns a document with no root element.
			Assert.Null(new DriverWrapper(mHistory).InstrumentCapability.DocumentElement);
		}

		[Fact]
		public void AboutShowsThePairsModelAndOptions()
		{
			DriverWrapper pair = Connect();
			Assert.Equal(Transceiver.TrxGenericName, pair.LicenseModelName);
			// The flash holds no options, so only the label and its trailing space remain.
			Assert.Equal("Hardware Options: ", pair.OtherAboutInfo);

			DriverWrapper single = Connect("PXI0::10-0.0::INSTR", Rx, "singleAllowed");
			Assert.Equal("", single.LicenseModelName);
			Assert.Equal("", single.OtherAboutInfo);
		}

		#endregion

		#region Registers

		[Fact]
		public void RegistersAreKeptPerModel()
		{
			DriverWrapper driver = Connect();
			// The receiver's map has no Output group, so the module throws for it. The write has
			// no effect, and the read gives 0, as it does for an unknown model.
			driver.WriteRegister(Rx, "Output", "Level", 0x21);
			driver.WriteRegister(Tx, "Output", "Level", 0x35);
			Assert.Equal(0x35, driver.ReadRegister(Tx, "Output", "Level"));
			Assert.Equal(0, driver.ReadRegister(Rx, "Output", "Level"));
			Assert.Equal(0, driver.ReadRegister("Analyzer", "Output", "Level"));
		}

		[Fact]
		public void LockMaskHoldsBitsUnlessWriteIsForced()
		{
			DriverWrapper driver = Connect();
			driver.WriteRegisterLockMask(Rx, "Downconverter", "Gain", 0x0F);
			Assert.Equal(0x0F, driver.ReadRegisterLockMask(Rx, "Downconverter", "Gain"));
			// Mixer is not in the map, so its mask reads as 0.
			Assert.Equal(0, driver.ReadRegisterLockMask(Rx, "Downconverter", "Mixer"));

			driver.WriteRegister(Rx, "Downconverter", "Gain", 0xFF);
			// With lock mask 0x0F, the register keeps its old low nibble (0) and takes 0xF0 from
			// 0xFF, giving 0xF0.
			Assert.Equal(0xF0, driver.ReadRegister(Rx, "Downconverter", "Gain"));

			driver.SetForceWriteRegister(Rx, true);
			Assert.True(driver.GetForceWriteRegister(Rx));
			// A forced write ignores the mask, so all of 0xFF lands.
			driver.WriteRegister(Rx, "Downconverter", "Gain", 0xFF);
			Assert.Equal(0xFF, driver.ReadRegister(Rx, "Downconverter", "Gain"));
		}

		[Fact]
		public void FieldsGroupsAndNamesComeFromTheRegisterMap()
		{
			DriverWrapper driver = Connect();
			// Mode has lsb 1 and width 2, so its mask is 0b110. Writing 3 shifts to 6, reading
			// masks 6 and shifts back to 3.
			driver.WriteField(Rx, "Digitizer", "Control", "Mode", 3);
			Assert.Equal(0x6, driver.ReadRegister(Rx, "Digitizer", "Control"));
			Assert.Equal(3, driver.ReadField(Rx, "Digitizer", "Control", "Mode"));
			Assert.Equal(new[] { "Run", "Mode", "Decimation" }, driver.GetFieldList(Rx, "Digitizer", "Control"));
			Assert.Equal("Downconverter,Digitizer", driver.GetRegisterGroups(Rx));
			Assert.Equal("Gain,Attenuator", driver.GetRegisterNames(Rx, "Downconverter"));
			Assert.Equal("Value,0,6", driver.GetRegisterDefinition(Rx, "Downconverter", "Attenuator"));

			// An unknown field or register, or a group from the other module, gives 0 or an empty
			// answer instead of throwing.
			Assert.Equal(0, driver.ReadField(Rx, "Digitizer", "Control", "Gain"));
			Assert.Empty(driver.GetFieldList(Rx, "Digitizer", "Status"));
			Assert.Equal(string.Empty, driver.GetRegisterNames(Rx, "Synthesizer"));
		}

		#endregion

		#region Recording

		[Fact]
		public void RecordingIsSavedClearedAndLoadedBack()
		{
			DriverWrapper driver = Connect();
			// Each module keeps its own buffer. The receiver write below is not recorded because
			// recording is on only for the source.
			driver.SetRegisterRecordingEnabled(Tx, true);
			Assert.True(driver.GetRegisterRecordingEnabled(Tx));
			driver.WriteRegister(Tx, "Output", "Level", 0x11);
			driver.RegisterRecordingStall(Tx, 0.5);
			driver.RegisterRecordingWaitForEvent(Tx, ModuleEvent.Unleveled, 20);
			driver.WriteRegister(Rx, "Digitizer", "Control", 1);
			string recorded = driver.RegisterRecordingContents(Tx);
			// Values are written as "0x" plus upper-case hex, and stalls use the invariant
			// culture, so 0.5 stays "0.5".
			Assert.Equal("Write Output Level 0x11\nWait 0.5\nWaitForEvent Unleveled 20\n", recorded);
			Assert.Equal(string.Empty, driver.RegisterRecordingContents(Rx));

			string path = TempPath();
			// Save, clear and load must round-trip the text exactly, and a second save must write
			// the same text back to the file.
			driver.RegisterRecordingSave(Tx, path);
			driver.RegisterRecordingClear(Tx);
			Assert.Equal(string.Empty, driver.RegisterRecordingContents(Tx));
			driver.RegisterRecordingLoad(Tx, path);
			Assert.Equal(recorded, driver.RegisterRecordingContents(Tx));
			driver.RegisterRecordingSave(Tx, path);
			Assert.Equal(recorded, File.ReadAllText(path));

			string printed = TempPath();
			driver.RegisterRecordingPrint(Tx, printed);
			Assert.Equal(recorded, File.ReadAllText(printed));
			File.Delete(path);
			File.Delete(printed);
		}

		[Fact]
		public void PlaybackRepeatsTheRecordedWrites()
		{
			DriverWrapper driver = Connect();
			int iteration;
			// Before any playback the status is Stopped and the iteration count is 0.
			Assert.Equal(PlaybackStatus.Stopped, driver.RegisterRecordingWait(Rx, 100, out iteration));
			Assert.Equal(0, iteration);

			// Only the write of 9 is recorded. The later write of 0 happens with recording off, so
			// playback must restore 9.
			driver.SetRegisterRecordingEnabled(Rx, true);
			driver.WriteRegister(Rx, "Downconverter", "Attenuator", 9);
			driver.SetRegisterRecordingEnabled(Rx, false);
			driver.WriteRegister(Rx, "Downconverter", "Attenuator", 0);

			// A timeout of 0 means no deadline. Start plays all three iterations before it
			// returns, so Wait then reports 3.
			driver.RegisterRecordingStart(Rx, 3, 0);
			driver.RegisterRecordingSynchronize(Rx);
			Assert.Equal(PlaybackStatus.Stopped, driver.RegisterRecordingWait(Rx, 100, out iteration));
			Assert.Equal(3, iteration);
			Assert.Equal(9, driver.ReadRegister(Rx, "Downconverter", "Attenuator"));

			// An unknown model yields Error instead of throwing.
			Assert.Equal(PlaybackStatus.Error, driver.RegisterRecordingWait("Analyzer", 100, out iteration));
		}

		#endregion

		#region Events, logging, service flags and values

		[Fact]
		public void EventsAreThoseTheModuleSupports()
		{
			DriverWrapper driver = Connect();
			Assert.Equal(typeof(Agilent.ModularInstruments.ModuleEvent), driver.ModuleEventType(Rx));
			// The module puts None first in its list, but the expected list here holds only the
			// three real events.
			Assert.Equal(new[] { ModuleEvent.Trigger, ModuleEvent.Unlocked, ModuleEvent.Overload }, driver.GetSupportedEvents(Rx));
			Assert.Empty(driver.GetSupportedEvents("Analyzer"));

			// Nothing is pending, so the wait polls for 10 ms and fails. After a delay-0 event it
			// succeeds at once.
			Assert.False(driver.WaitForEvent(Rx, ModuleEvent.Overload, 10));
			driver.GenerateEvent(Rx, ModuleEvent.Overload, 0);
			Assert.True(driver.WaitForEvent(Rx, ModuleEvent.Overload, 10));
			// Events are kept per module, so the source has no Trigger pending.
			Assert.False(driver.WaitForEvent(Tx, ModuleEvent.Trigger, 10));
			driver.ClearEvent(Rx, ModuleEvent.Overload);
			Assert.False(driver.WaitForEvent(Rx, ModuleEvent.Overload, 10));

			driver.SetEventEnabled(Tx, ModuleEvent.Unleveled, true);
			Assert.True(driver.GetEventEnabled(Tx, ModuleEvent.Unleveled));
			// An event's mask is off until it is set.
			Assert.False(driver.GetEventEnabled(Rx, ModuleEvent.Unlocked));

			// The receiver does not support Unleveled, so generating it has no effect and waiting
			// for it gives false.
			driver.GenerateEvent(Rx, ModuleEvent.Unleveled, 0);
			Assert.False(driver.WaitForEvent(Rx, ModuleEvent.Unleveled, 10));
		}

		[Fact]
		public void LoggingReachesEveryModuleAndPrintsTheFirst()
		{
			DriverWrapper driver = Connect();
			// Both settings reach every module: the flag as DriverLogEnabled, the level as the
			// service's integer DriverLoggingLevel.
			driver.LoggingEnabled = true;
			driver.LoggingLevel = LogLevel.Warning;
			Assert.True(((SourceModule)driver.SourceDriver).DriverLogEnabled);
			Assert.Equal((int)LogLevel.Warning, ((SourceModule)driver.SourceDriver).Service.DriverLoggingLevel);
			Assert.Equal(LogLevel.Warning, driver.LoggingLevel);

			// Each log line carries the module name before the call, and printing appends ".log"
			// to the path.
			driver.WriteRegister(Rx, "Downconverter", "Gain", 5);
			string path = TempPath();
			driver.LoggingPrint(path);
			Assert.Contains("Receiver WriteRegister Downconverter.Gain 0x5", File.ReadAllText(path + ".log"));
			File.Delete(path + ".log");

			driver.LoggingEnabled = false;
			Assert.False(driver.LoggingEnabled);
		}

		[Fact]
		public void ServiceFlagsActPerModelOrOnAll()
		{
			DriverWrapper driver = Connect();
			// A flag set for one model is not seen by the call without a model.
			driver.SetServiceFlag(Tx, "Calibrate", "1");
			Assert.Equal("1", driver.GetServiceFlag(Tx, "Calibrate"));
			Assert.Equal(string.Empty, driver.GetServiceFlag("Calibrate"));

			// A flag set without a model reaches every module.
			driver.SetServiceFlag("Diagnostics", "on");
			Assert.Equal("on", driver.GetServiceFlag(Tx, "Diagnostics"));
			Assert.Equal("on", driver.GetServiceFlag("Diagnostics"));
		}

		[Fact]
		public void ValuesAreAppliedPerModelOrOnAll()
		{
			DriverWrapper driver = Connect();
			// The value reads back without an explicit Apply, even though the module keeps a set
			// value staged until Apply.
			driver.SetValue(Tx, "Frequency", "1e9");
			Assert.Equal("1e9", driver.GetValue(Tx, "Frequency"));
			Assert.Equal(string.Empty, driver.GetValue(Rx, "Frequency"));
			Assert.Equal(string.Empty, driver.GetValue("Analyzer", "Frequency"));

			// A value set without a model is stored as a service flag, and reading it back is the
			// last command in the history.
			driver.SetValue("Reference", "External");
			Assert.Equal("External", driver.GetValue("Reference"));
			Assert.Equal("External", driver.GetServiceFlag(Tx, "Reference"));
			Assert.Equal("Service.GetValue(Reference)", mHistory.Last());
		}

		[Fact]
		public void ApplyNotifiesListenersLogsTheCallAndCommitsBothModules()
		{
			// Values are staged straight on the modules, so only the wrapper's Apply commits them,
			// through the transceiver's Apply on both modules.
			DriverWrapper driver = Connect();
			int notified = 0;
			driver.Applied += (sender, e) => notified++;
			((ReceiverModule)driver.ReceiverDriver).SetValue("Gain", "10");
			((SourceModule)driver.SourceDriver).SetValue("Power", "-5");

			driver.Apply();

			Assert.Equal(1, notified);
			Assert.Equal("Apply()", mHistory.Last());
			Assert.Equal("10", driver.GetValue(Rx, "Gain"));
			Assert.Equal("-5", driver.GetValue(Tx, "Power"));
		}

		#endregion

		#region Licensing and flash

		[Fact]
		public void LicenceServerRefusesEverything()
		{
			DriverWrapper driver = Connect();
			// The host id is the machine name. Every licence query below is empty or false.
			Assert.Equal(Environment.MachineName, driver.HostIdentifier);
			Assert.Equal(string.Empty, driver.UpgradeLicenses(Rx));
			Assert.Equal(string.Empty, driver.CoreReplacementLicenses(Rx));
			Assert.Equal(string.Empty, driver.ModuleAssignments(Rx));
			Assert.Equal(string.Empty, driver.InstalledLicenses);
			driver.RestartLicensingService(Rx);
			Assert.False(driver.VerifyOptionLicense(Rx, "B40"));
			Assert.False(driver.RemoveOptionLicense(Rx, "B40", "SIM00010"));
			Assert.False(driver.ValidateCoreReplacementLicense("CORE", "SIM00010", "SIM00099"));
		}

		[Fact]
		public void SerialNumberFlashKeepsThePendingNumberAndRestoresTheManufacturingOne()
		{
			DriverWrapper driver = Connect();
			// The flash starts with the module's own serial as both serial and manufacturing
			// number.
			Assert.Equal("SIM00010", driver.ReadSerialNumberFromFlash(Rx));
			Assert.Equal("SIM00010", driver.ReadManufacturingNumberFromFlash(Rx));
			// The seed is the hex of the first 8 bytes of a SHA-256 of serial plus host id, which
			// is 16 characters. A receiver at slot 11 hashes SIM00011, so its seed differs.
			Assert.Equal(16, driver.GetSeed(Rx).Length);
			Assert.NotEqual(driver.GetSeed(Rx), Connect(Pair, Tx).GetSeed(Rx));

			// A written serial number is only held as pending, and the flash still reads SIM00010.
			driver.WriteSerialNumberToFlash(Rx, "SIM00077");
			Assert.Equal("SIM00077", ((Transceiver)driver.mDriver).SecureSettings.PendingSerialNumber);
			Assert.Equal("SIM00010", driver.ReadSerialNumberFromFlash(Rx));

			// Removal needs the number that is in flash, so SIM00077 fails. After the match, the
			// flash reads SIM00010 again.
			Assert.False(driver.RemoveSerialNumberFromFlash(Rx, "SIM00077", "SIM00010"));
			Assert.True(driver.RemoveSerialNumberFromFlash(Rx, "SIM00010", "SIM00077"));
			Assert.Equal("SIM00010", driver.ReadSerialNumberFromFlash(Rx));
		}

		[Fact]
		public void StagedOptionsAreRefusedAndResetAnswers()
		{
			// The flash driver is connected the same way Connect does it.
			FlashDriver driver = new FlashDriver();
			driver.Initialize(Pair, Rx, true, "");
			driver.AddOption(Rx, "F06");
			// Writing the staged option throws because the simulated licence server refuses every
			// authorization. Clearing drops the staged option, and the option summary stays empty.
			Assert.Throws<UnauthorizedAccessException>(() => driver.Write(Rx, "authorization"));
			driver.Clear(Rx);
			Assert.Equal(string.Empty, driver.ReadOption(Rx));

			Assert.True(driver.OptionReset());
		}

		#endregion
	}
}
