/*
 * Wraps a modular transceiver instrument driver so the surrounding application can reach its
 * modules by model name. CreateDriver builds the root driver (mDriver) from one or two resource
 * addresses. PostInitialize and GetDrivers then read the comma-separated module list from that
 * driver. Most per-model calls go through GetDriver and report failures through ErrorReporter
 * instead of throwing. All-module writes fan out over the cached module list, while all-module
 * reads consult only its first entry. The licensing and flash members cast mDriver to Transceiver,
 * so they need a driver built from two addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Reflection;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.SharedSfp;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Source;

using System.Xml;
using Agilent.ModularInstruments.Receiver;

using ModuleEvent = Agilent.ModularInstruments.Core.SharedSfp.ModuleEvent;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp
{
    /// <summary>
    /// Adapts one root driver to the AbstractDriverWrapper contract. Every member depends on
    /// mDriver having been set by CreateDriver first.
    /// </summary>
    public class DriverWrapper : AbstractDriverWrapper
    {
        /// <summary>
        /// Root driver created in CreateDriver. It is either a single module or a Transceiver,
        /// depending on how many addresses were given.
        /// </summary>
        public IInstrument mDriver;
        /// <summary>
        /// One flag per wrapper, not per model. WriteRegister passes it to the driver on every
        /// write, whichever model is targeted.
        /// </summary>
        bool m_forceWrite = false;

        /// <summary>
        /// Lazily filled cache of module drivers; see GetDrivers.
        /// </summary>
        List<CommonModule> modules = new List<CommonModule>();

        public DriverWrapper(CommandHistory theCommandLog)
            : base(theCommandLog)
        { }

        /// <summary>
        /// Rebuilds the module name list from the driver's comma-separated module string. Clearing
        /// first keeps repeated calls from adding duplicate names.
        /// </summary>
        public override void PostInitialize()
        {
            mModuleNames.Clear();
            foreach (string module in mDriver.GetModules().Split(','))
                mModuleNames.Add(module);
        }

        public override IInstrument IviDriver
        {
            get { return mDriver; }
        }

        /// <summary>
        /// The "as" cast gives null when the named module is not a CommonModule. Callers then fail
        /// on their first member access, which the try blocks in most methods catch and report.
        /// </summary>
        public CommonModule GetDriver(string model)
        {
            return mDriver.GetModule(model) as CommonModule;
        }

        /// <summary>
        /// Fills the cache only while it is empty, so the module set is read once and reused on
        /// later calls. Index 0 of this list is the module that every single-value read in this
        /// class consults.
        /// </summary>
        public List<CommonModule> GetDrivers()
        {
            if (modules.Count == 0)
                foreach (string module in mDriver.GetModules().Split(','))
                    modules.Add(mDriver.GetModule(module) as CommonModule);
            return modules;
        }

        public IReceiver ReceiverDriver
        {
            get
            {
                // A lone receiver module is returned directly; a transceiver hands out its
                // receiver part. Any other driver raises an exception.
                if (mDriver is Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule)
                    return mDriver as IReceiver;
                else
                    if (mDriver is Transceiver) return (mDriver as Transceiver).ReceiverModule;
                else
                    throw new Exception("The current Driver is not a Receiver");
            }
        }

        public ISource SourceDriver
        {
            get
            {
                // Same selection as ReceiverDriver, but for the source side.
                if (mDriver is Agilent.MimeVia.ModuleDriver.TRxModule.Source.SourceModule)
                    return mDriver as ISource;
                else
                    if (mDriver is Transceiver) return (mDriver as Transceiver).SourceModule;
                else
                    throw new Exception("The current Driver is not a Source");
            }
        }

        protected override void CreateDriver(string visaAddress, string model, bool simulate, string options)
        {
            // The address count picks the construction path: one address builds a single module
            // and two build a transceiver. Any other count is rejected.
            string[] visaAddrs = visaAddress.Split(',');
            ITRxModuleFactory factory = new TRxModuleFactory();
            if (visaAddrs.Length == 1)
            {
                // Contains is a substring test, so any options string that includes the text
                // satisfies this check.
                if (!options.Contains("singleAllowed"))
                    throw new Exception("The singleAllowed option must be specified to use a single TRX module.");
                mDriver = factory.CreateModule(visaAddress, model, options, simulate);
            }
            else if (visaAddrs.Length == 2)
            {
                ITRxModule driver;
                // The address pair is passed in list order for the receiver model and reversed for
                // the source model. For example, "A,B" gives CreateTransceiver(A, B) for the
                // receiver and CreateTransceiver(B, A) for the source.
                if (model == Transceiver.ReceiverGenericName)
                    driver = factory.CreateTransceiver(visaAddrs[0], visaAddrs[1], options, simulate);
                else if (model == Transceiver.SourceGenericName)
                    driver = factory.CreateTransceiver(visaAddrs[1], visaAddrs[0], options, simulate);
                else
                    throw new Exception("Incorrect Module selected");

                // The "as" cast leaves mDriver null if the created transceiver is not an
                // IInstrument.
                mDriver = driver as IInstrument;
            }
            else
            {
                throw new Exception("In correct number of addresses selected");
            }
        }

        static public string SoftwareModuleName { get { return "Agilent.MimeVia.ModuleDriver.TRxModule"; } }

        /// <summary>
        /// A new dictionary is built on every read, so changes a caller makes to the returned map
        /// are not kept.
        /// </summary>
        static public Dictionary<string, string> VidPidToModelMap
        {
            get
            {
                return new Dictionary<string, string> {
                    {"15BC:12C8",Transceiver.ReceiverGenericName},
                    {"15BC:12C9",Transceiver.SourceGenericName}
                };
            }
        }

        public override string SerialNumber
        {
            get
            {
                // Any failure, including a null mDriver, yields "Unknown" rather than an
                // exception.
                try
                {
                    return mDriver.SerialNumber;
                }
                catch
                {
                    return "Unknown";
                }
            }
        }

        public override XmlDocument InstrumentCapability
        {
            get
            {
                // If the capability text fails to parse, the error is reported and this document
                // is returned empty, with no root element.
                XmlDocument rtnval = new XmlDocument();
                try
                {
                    rtnval.LoadXml(mDriver.InstrumentCapability);
                }
                catch (Exception ex)
                {
                    ErrorReporter.ReportError(ex);
                }
                return rtnval;
            }
        }
        public override string SupportedModels
        {
            get
            {
                return base.SupportedModels ;
            }
        
        }
        public string LicenseModelName
        {
            get
            {
                // Only a Transceiver has a license model name; a single module gives an empty
                // string.
                if(mDriver is Transceiver)
                    return ((Transceiver)mDriver).LicenseModelName;
                return "";
            }
        }
        public override string OtherAboutInfo
        {
            get
            {
                // Hardware options are shown only for a Transceiver; otherwise the about text is
                // empty.
                if (mDriver is Transceiver)
                    return "Hardware Options: " + ((Transceiver)mDriver).Options;
                return "";
            }
        }

        /// <summary>
        /// Targets one module by model. Unlike most members, it has no try block, so errors reach
        /// the caller.
        /// </summary>
        public override void SetServiceFlag(string model, string name, string value)
        {
            GetDriver(model).Service.SetValue(name, value);
        }

        public override string GetServiceFlag(string model, string name)
        {
            return GetDriver(model).Service.GetValue(name);
        }

        /// <summary>
        /// Writes the flag to every cached module. The matching getter reads only the first one.
        /// </summary>
        public override void SetServiceFlag(string name, string value)
        {
            foreach (CommonModule module in GetDrivers())
                module.Service.SetValue(name, value);
        }

        public override string GetServiceFlag(string name)
        {
            return GetDrivers()[0].Service.GetValue(name);
        }

        /// <summary>
        /// The getter reports the first module's state and the setter applies to all, so the two
        /// can disagree if modules were changed individually.
        /// </summary>
        public override bool LoggingEnabled
        {
            get
            {
                return GetDrivers()[0].DriverLogEnabled;
            }
            set
            {
                foreach (CommonModule module in GetDrivers())
                    module.DriverLogEnabled = value;
            }
        }
        public override Agilent.ModularInstruments.Core.SharedSfp.LogLevel LoggingLevel
        {
            get
            {
                // The driver stores the level as an int. It is cast to and from the shared
                // LogLevel enum, so the two rely on matching numeric values.
                return (Agilent.ModularInstruments.Core.SharedSfp.LogLevel)GetDrivers()[0].Service.DriverLoggingLevel;
            }
            set
            {
                foreach (CommonModule module in GetDrivers())
                    module.Service.DriverLoggingLevel = (int)value;
            }
        }
        public override void LoggingPrint(string baseFilename)
        {
            try
            {
                // Prints only the first module's log.
                GetDrivers()[0].DriverLogPrint(baseFilename);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Logging.Print " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The model argument is ignored; the one flag is set for the whole wrapper.
        /// </summary>
        public override void SetForceWriteRegister(string model, bool value)
        {
            try 
            {
                m_forceWrite = value;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.ForceWriteRegister " + ex.Message, ex);
            }
           
        }
        public override bool GetForceWriteRegister(string model)
        {
            try
            {
                return m_forceWrite;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.ForceWriteRegister " + ex.Message, ex);
                return false;
            }
        }

        public override long ReadRegisterLockMask(string model, string groupName, string registerName)
        {
            // Failures return 0 without being reported, so a 0 result cannot be told apart from a
            // failed read.
            try
            {
                return GetDriver(model).ReadRegisterLockMaskByName(groupName, registerName);
            }
            catch (Exception)
            {
                return 0x0;
            }
        }
        public override void WriteRegisterLockMask(string model, string groupName, string registerName, long value)
        {
            try
            {
                GetDriver(model).LockRegisterByName(groupName, registerName, value);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.WriteLock " + ex.Message, ex);
            }
        }
        public override long ReadRegister(string model, string groupName, string registerName)
        {
            try
            {
                // Returns 0 after reporting a failure, the same value a register holding zero
                // would give.
                return GetDriver(model).ReadRegisterByName(groupName, registerName);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.Read " + ex.Message, ex);
                return 0;
            }
        }
        public override void WriteRegister(string model, string groupName, string registerName, long value)
        {
            try
            {
                // Passes the wrapper-wide force-write flag set by SetForceWriteRegister.
                GetDriver(model).WriteRegisterByName(groupName, registerName, value, m_forceWrite);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.Write " + ex.Message, ex);
            }
        }
        public override long ReadField(string model, string groupName, string registerName, string fieldName)
        {
            try
            {
                return GetDriver(model).ReadField(groupName, registerName, fieldName);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.ReadField " + ex.Message, ex);
            }
            return 0;
        }
        public override void WriteField(string model, string groupName, string registerName, string fieldName, long value)
        {
            try
            {
                // Unlike WriteRegister, this call does not pass the force-write flag.
                GetDriver(model).WriteField(groupName, registerName, fieldName, value);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.WriteField " + ex.Message, ex);
            }
        }
        public override string GetRegisterGroups(string model)
        {
            // No try block here, so a failed lookup or driver error reaches the caller.
            return GetDriver(model).GetRegisterGroups();
        }
        public override string GetRegisterNames(string model, string groupName)
        {
            try
            {
                return GetDriver(model).GetRegisterNames(groupName);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.GetFields " + ex.Message, ex);
            }
            return string.Empty;
        }

        public override List<string> GetFieldList(string model, string groupName, string registerName)
        {
            List<string> rtnString = new List<string>();
            try
            {
                // The definition is treated as repeating groups of three tokens, with the field
                // name first in each group.
                string defBlock = GetDriver(model).GetRegisterDefinition(groupName, registerName);
                char[] delimitedChars = { ',', ';' };
                // Removing empty entries keeps the stride of three intact when separators sit next
                // to each other or the text ends with one.
                string[] fields = defBlock.Split(delimitedChars, StringSplitOptions.RemoveEmptyEntries);
                // Example: "EN,0,1;MODE,1,3" splits into EN, 0, 1, MODE, 1, 3, and stepping by
                // three collects EN and MODE.
                for (int i = 0; i < fields.Length; i += 3)
                {
                    rtnString.Add(fields[i]);
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Register.GetFields " + ex.Message, ex);
            }
            // On failure this list is returned empty; nothing is added before the split succeeds.
            return rtnString;

        }
        public override string GetRegisterDefinition(string model, string groupName, string registerName)
        {
            return GetDriver(model).GetRegisterDefinition(groupName, registerName);
        }

        /// <summary>
        /// The recording members below pass straight through to the module's recording control.
        /// They have no error handling, so exceptions reach the caller.
        /// </summary>
        public override bool GetRegisterRecordingEnabled(string model)
        {
            return GetDriver(model).RecordingControl.Record;
        }
        public override void SetRegisterRecordingEnabled(string model, bool state)
        {
            GetDriver(model).RecordingControl.Record = state;
        }
        public override void RegisterRecordingStall(string model, double delay)
        {
            GetDriver(model).RecordingControl.Wait(delay);
        }
        public override void RegisterRecordingWaitForEvent(string model, ModuleEvent which, int timeout)
        {
            GetDriver(model).RegisterRecordingWaitForEvent(ConvertEvent(which), timeout);
        }
        public override string RegisterRecordingContents(string model)
        {
            return GetDriver(model).RecordingDriver.RecordingBuffer.Buffer.ToString();
        }
        public override void RegisterRecordingClear(string model)
        {
            GetDriver(model).RecordingControl.Clear();
        }
        public override void RegisterRecordingPrint(string model, string path)
        {
            GetDriver(model).RecordingDriver.RecordingBuffer.Print(path);
        }
        public override void RegisterRecordingSave(string model, string path)
        {
            // FileMode.Create overwrites an existing file. The opened stream is handed to Save,
            // and this method keeps no reference to it.
            GetDriver(model).RecordingControl.Save(File.Open(path, FileMode.Create));
        }
        public override void RegisterRecordingLoad(string model, string path)
        {
            // FileMode.Open requires the file to exist, so a missing path throws before Load is
            // reached.
            GetDriver(model).RecordingControl.Load(File.Open(path, FileMode.Open));
        }
        public override void RegisterRecordingStart(string model, int iterations, int timeout)
        {
            GetDriver(model).RecordingControl.Start(iterations, timeout);
        }
        public override void RegisterRecordingStop(string model)
        {
            GetDriver(model).RecordingControl.Abort();
        }
        public override PlaybackStatus RegisterRecordingWait(string model, int timeout, out int currentIteration)
        {
            // Preset so the out parameter holds -1 when the wait fails before the driver reports
            // an iteration.
            currentIteration = -1;
            try
            {
                int lastIteration;
                // The last iteration reported by the driver is read but not passed back to the
                // caller.
                RecordingStatus state = GetDriver(model).RecordingControl.WaitUntilFinished(timeout, out currentIteration, out lastIteration);
                // Maps each recording state to the playback state of the same name. Any state not
                // listed falls through to Error.
                switch (state)
                {
                    case RecordingStatus.Playing: return PlaybackStatus.Playing;
                    case RecordingStatus.Callback: return PlaybackStatus.Callback;
                    case RecordingStatus.Stalled: return PlaybackStatus.Stalled;
                    case RecordingStatus.Stopped: return PlaybackStatus.Stopped;
                    case RecordingStatus.Saving: return PlaybackStatus.Saving;
                    case RecordingStatus.Loading: return PlaybackStatus.Loading;
                    case RecordingStatus.Error: return PlaybackStatus.Error;
                }
                return PlaybackStatus.Error;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
                return PlaybackStatus.Error;
            }
        }
        public override void RegisterRecordingSynchronize(string model)
        {
            GetDriver(model).RecordingControl.Synchronize();
        }

        public override Type ModuleEventType(string model)
        {
            return GetDriver(model).ModuleEventType;
        }
        public override List<ModuleEvent> GetSupportedEvents(string model)
        {
            try
            {
                List<ModuleEvent> rtnvals = new List<ModuleEvent>();
                // Skips the None member and converts the rest, so the returned list holds only
                // real events.
                foreach (Agilent.ModularInstruments.ModuleEvent me in GetDriver(model).SupportedEvents)
                {
                    if (me != Agilent.ModularInstruments.ModuleEvent.None)
                        rtnvals.Add(ConvertEvent(me));
                }
                return rtnvals;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.GetSupportedEvents " + ex.Message, ex);
                return new List<ModuleEvent>();
            }
        }
        public override void GenerateEvent(string model, ModuleEvent which, double delay)
        {
            try
            {
                GetDriver(model).GenerateEvent(ConvertEvent(which), delay);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.GenerateEvent " + ex.Message, ex);
            }
        }
        public override void ClearEvent(string model, ModuleEvent which)
        {
            try
            {
                GetDriver(model).ClearEvent(ConvertEvent(which));
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.ClearEvent " + ex.Message, ex);
            }
        }

        public override bool GetEventEnabled(string model, ModuleEvent which)
        {
            try
            {
                // Returns false on error, the same as a mask that is disabled.
                return GetDriver(model).GetEventMaskEnabled(ConvertEvent(which));
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.GetMaskEnabled " + ex.Message, ex);
                return false;
            }
        }
        public override void SetEventEnabled(string model, ModuleEvent which, bool enabled)
        {
            try
            {
                GetDriver(model).SetEventMaskEnabled(ConvertEvent(which), enabled);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.SetMaskEnabled " + ex.Message, ex);
            }
        }
        public override bool GetEventStatus(string model, ModuleEvent which)
        {
            try
            {
                return false;

            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.GetStatus " + ex.Message, ex);
                return false;
            }
        }
        public override bool WaitForEvent(string model, ModuleEvent which, int timeoutMillisec)
        {
            try
            {
                // A false result may mean the wait ended without the event or that the call
                // failed. Only failures are reported.
                return GetDriver(model).WaitForEvent(ConvertEvent(which), timeoutMillisec);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.Event.GetStatus " + ex.Message, ex);
                return false;
            }
        }

        public override string HostIdentifier
        {
            // Host identity and the license queries that follow always come from the receiver
            // module, whatever model argument is passed.
            get { return GetDriver(Transceiver.ReceiverGenericName).HostId; }
        }
        public override string CoreReplacementLicenses(string model)
        {
            return GetDriver(Transceiver.ReceiverGenericName).CoreReplacementLicenses;
        }

        public override string UpgradeLicenses(string model)
        {
            return GetDriver(Transceiver.ReceiverGenericName).UpgradeLicenses;
        }
        public override string ModuleAssignments(string model)
        {
            return GetDriver(Transceiver.ReceiverGenericName).ModuleAssignments;
        }

        public override void RestartLicensingService(string model)
        {
            // Restarts the license connection on every cached module, not just the named model.
            foreach (CommonModule module in GetDrivers())
                module.RestartLicenseConnection();
        }
        public override string InstalledLicenses
        {
            // This and the flash members below cast mDriver to Transceiver with no try block. With
            // a single-module driver the cast gives null and the call throws.
            get { return (mDriver as Transceiver).InstalledLicenses; }
        }

        /// <summary>
        /// Only assigns PendingSerialNumber; this method makes no flash write call.
        /// </summary>
        public override void WriteSerialNumberToFlash(string model, string serialNumber)
        {
            (mDriver as Transceiver).SecureSettings.PendingSerialNumber = serialNumber;
        }
        public override string ReadSerialNumberFromFlash(string model)
        {
            return (mDriver as Transceiver).SecureSettings.SerialNumber;
        }

        public override bool ValidateCoreReplacementLicense(string feature, string serialNumber, string replacementId)
        {
            return (mDriver as Transceiver).ValidateCoreReplacementLicense(feature, serialNumber, replacementId);
        }
        public override string ReadManufacturingNumberFromFlash(string model)
        {
            return (mDriver as Transceiver).SecureSettings.ManufacturingNumber;
        }

        public override bool RemoveSerialNumberFromFlash(string model, string serialNumber, string oldSerialNumber)
        {
            Transceiver module = mDriver as Transceiver;
            // The third argument is the module's stored manufacturing number, not the
            // oldSerialNumber parameter.
            return module.RemoveSerialNumberFromFlash(model, serialNumber, module.SecureSettings.ManufacturingNumber);
        }

        public override void AddOption(string model, string options)
        {
            (mDriver as Transceiver).SecureSettings.AddOption(options);
        }
        public override string GetSeed(string model)
        {
            return (mDriver as Transceiver).SecureSettings.Seed;
        }
        protected override void ClearFlash(string model)
        {
            (mDriver as Transceiver).SecureSettings.Clear();
        }
        /// <summary>
        /// Writes the secure settings as an upgrade type, carrying the given authorization.
        /// </summary>
        protected override void WriteFlash(string model, string authorization)
        {
            (mDriver as Transceiver).SecureSettings.Write(Agilent.ModularInstruments.SecureWriteType.Upgrade, authorization);
        }
        public override string ReadOption(string model)
        {
            // Option data is read from the receiver module regardless of the model argument.
            return GetDriver(Transceiver.ReceiverGenericName).SecureSettings.OptionSummary;
        }
        public override bool RemoveOptionLicense(string moduleName, string feature, string serialNum)
        {
            return GetDriver(Transceiver.ReceiverGenericName).RemoveUpgradeLicense(feature, serialNum);
        }

        public override bool VerifyOptionLicense(string moduleName, string feature)
        {
            return GetDriver(Transceiver.ReceiverGenericName).SecureSettings.VerifyCapability(feature);
        }
        public bool OptionReset()
        {
            return (mDriver as Transceiver).OptionReset();
        }

        public override void SetValue(string model, string key, string value)
        {
            // Apply follows each set so the new value takes effect at once. The driver is looked
            // up separately for each call.
            try 
            {
                GetDriver(model).SetValue(key, value);
                GetDriver(model).Apply();
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.SetValue " + ex.Message, ex);
            }
        }
        public override string GetValue(string model, string key)
        {
            try
            {
                return GetDriver(model).GetValue(key);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.Resources.Item.GetValue " + ex.Message, ex);
                return string.Empty;
            }
        }
        public override void SetValue(string key, string value)
        {
            try
            {
                // Sets the value and applies it on every cached module in turn. A failure on one
                // module stops the loop, leaving the remaining modules unchanged.
                foreach (CommonModule module in GetDrivers())
                {
                    module.Service.SetValue(key, value);
                    module.Apply();
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.SetValue " + ex.Message, ex);
            }
        }
        public override string GetValue(string key)
        {
            try
            {
                // The read is logged to the command history before it runs, so it is recorded even
                // if it then fails.
                mCommandLog.AddComCall("Service.GetValue", new object[] { key } );
                return GetDrivers()[0].Service.GetValue(key);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError("Error executing Service.GetValue " + ex.Message, ex);
                return string.Empty;
            }
        }

        #region Capabilities

        public bool HasCleaner { get; set; }
        public bool HasMultiplier { get; set; }
        public bool HasReference { get; set; }
        public bool HasSourceOutput { get; set; }
        public bool HasSynthesizer { get; set; }
        public bool HasUpconverter { get; set; }
        public bool HasDownconverter { get; set; }
        public bool HasDigitizer { get; set; }
        #endregion


        /// <summary>
        /// Order matters here: listeners are notified, the call is logged, and then the driver
        /// applies. If a listener throws, the driver Apply is skipped and the error is reported.
        /// </summary>
        public void Apply()
        {
            try
            {
                NotifyApplyListeners();
                mCommandLog.AddComCall("Apply");
                mDriver.Apply();
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
            }
        }
        public object InstrumentConfiguration
        {
            get { return "Example configuration information"; }
        }
        public int Slot
        {
            // Slot and temperature come from the first cached module only.
            get { return GetDrivers()[0].Slot; }
        }
        public double Temperature
        {
            get { return GetDrivers()[0].Temperature; }
        }

        /// <summary>
        /// Both conversions cast through int, so they map members by numeric value, not by name. A
        /// value of 3 in one enum becomes whichever member has value 3 in the other.
        /// </summary>
        private static ModuleEvent ConvertEvent(Agilent.ModularInstruments.ModuleEvent value)
        {
            return (ModuleEvent)(int)value;
        }
        private static Agilent.ModularInstruments.ModuleEvent ConvertEvent(ModuleEvent value)
        {
            return (Agilent.ModularInstruments.ModuleEvent)(int)value;
        }

        public void Test1()
        {
        }

        public void Test2()
        {

        }

        public void Test3()
        {

        }

        public void Test4()
        {

        }
    }
}
