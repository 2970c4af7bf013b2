/*
 * Stand-in for the module driver: the simulated module that the receiver and the source share. It
 * keeps its registers, register recording, events, values, driver log and flash in memory and
 * computes every answer from what was written to it; no hardware is touched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Agilent.ModularInstruments.Core.Module
{
	/// <summary>
	/// A simulated module.
	/// </summary>
	public abstract class CommonModule
	{
		private readonly string mName;
		private readonly string mInterface;
		private readonly Dictionary<string, Dictionary<string, string>> mRegisterMap;
		private readonly Dictionary<string, long> mRegisters = new Dictionary<string, long>();
		private readonly Dictionary<string, long> mLockMasks = new Dictionary<string, long>();
		private readonly Dictionary<string, string> mStagedValues = new Dictionary<string, string>();
		private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
		private readonly ConcurrentDictionary<ModuleEvent, DateTime> mPendingEvents = new ConcurrentDictionary<ModuleEvent, DateTime>();
		private readonly Dictionary<ModuleEvent, bool> mEventMasks = new Dictionary<ModuleEvent, bool>();
		private readonly StringBuilder mDriverLog = new StringBuilder();

		/// <summary>
		/// A module named <paramref name="name"/> at a PXI address such as PXI0::10-0.0::INSTR.
		/// </summary>
		/// <param name="name">The module's generic name.</param>
		/// <param name="interfaceName">The interface the module lists in its capability document.</param>
		/// <param name="address">The module's address; its first number is the slot.</param>
		/// <param name="registerMap">Register definitions by group and register name.</param>
		/// <param name="events">The events the module can raise besides None.</param>
		protected CommonModule(string name, string interfaceName, string address,
			Dictionary<string, Dictionary<string, string>> registerMap, params ModuleEvent[] events)
		{
			mName = name;
			mInterface = interfaceName;
			mRegisterMap = registerMap;
			SupportedEvents = new[] { ModuleEvent.None }.Concat(events).ToArray();

			Match slot = Regex.Match(address ?? string.Empty, @"::(\d+)");
			Slot = slot.Success ? int.Parse(slot.Groups[1].Value) : 0;
			SerialNumber = string.Format("SIM{0:D5}", Slot);
			Service = new ModuleService();
			RecordingDriver = new RecordingDriver();
			RecordingControl = new RecordingControl(this);
			SecureSettings = new SecureSettings(SerialNumber, HostId);
		}

		public string SerialNumber { get; private set; }

		public int Slot { get; private set; }

		/// <summary>The simulated module runs at a constant temperature.</summary>
		public double Temperature
		{
			get { return 45.0; }
		}

		public string InstrumentCapability
		{
			get { return Capability(mInterface); }
		}

		public string GetModules()
		{
			return mName;
		}

		public object GetModule(string name)
		{
			return name == mName ? this : null;
		}

		public ModuleService Service { get; private set; }

		public RecordingControl RecordingControl { get; private set; }

		public RecordingDriver RecordingDriver { get; private set; }

		public SecureSettings SecureSettings { get; private set; }

		#region Registers

		public string GetRegisterGroups()
		{
			return string.Join(",", mRegisterMap.Keys);
		}

		public string GetRegisterNames(string groupName)
		{
			Dictionary<string, string> registers;
			if (!mRegisterMap.TryGetValue(groupName, out registers))
				throw new ArgumentException("Unknown register group " + groupName);
			return string.Join(",", registers.Keys);
		}

		/// <summary>
		/// The register's fields as name,lsb,width triples joined by ';'.
		/// </summary>
		public string GetRegisterDefinition(string groupName, string registerName)
		{
			Dictionary<string, string> registers;
			string definition;
			if (!mRegisterMap.TryGetValue(groupName, out registers) || !registers.TryGetValue(registerName, out definition))
				throw new ArgumentException(string.Format("Unknown register {0}.{1}", groupName, registerName));
			return definition;
		}

		public long ReadRegisterByName(string groupName, string registerName)
		{
			long value;
			mRegisters.TryGetValue(Key(groupName, registerName), out value);
			Log("ReadRegister " + groupName + "." + registerName);
			return value;
		}

		/// <summary>
		/// Writes the register; the bits set in its lock mask keep their value unless <paramref name="force"/> is true.
		/// </summary>
		public void WriteRegisterByName(string groupName, string registerName, long value, bool force)
		{
			string key = Key(groupName, registerName);
			long lockMask = force ? 0 : ReadRegisterLockMaskByName(groupName, registerName);
			long old;
			mRegisters.TryGetValue(key, out old);
			mRegisters[key] = (old & lockMask) | (value & ~lockMask);
			Log(string.Format("WriteRegister {0}.{1} 0x{2:X}", groupName, registerName, value));
			if (RecordingControl.Record)
				RecordingDriver.RecordingBuffer.Buffer.AppendFormat("Write {0} {1} 0x{2:X}\n", groupName, registerName, value);
		}

		public long ReadRegisterLockMaskByName(string groupName, string registerName)
		{
			long mask;
			mLockMasks.TryGetValue(Key(groupName, registerName), out mask);
			return mask;
		}

		public void LockRegisterByName(string groupName, string registerName, long mask)
		{
			mLockMasks[Key(groupName, registerName)] = mask;
		}

		public long ReadField(string groupName, string registerName, string fieldName)
		{
			int lsb;
			long mask = FieldMask(groupName, registerName, fieldName, out lsb);
			return (ReadRegisterByName(groupName, registerName) & mask) >> lsb;
		}

		public void WriteField(string groupName, string registerName, string fieldName, long value)
		{
			int lsb;
			long mask = FieldMask(groupName, registerName, fieldName, out lsb);
			long register = ReadRegisterByName(groupName, registerName);
			WriteRegisterByName(groupName, registerName, (register & ~mask) | ((value << lsb) & mask), false);
		}

		private string Key(string groupName, string registerName)
		{
			GetRegisterDefinition(groupName, registerName);
			return groupName + "." + registerName;
		}

		private long FieldMask(string groupName, string registerName, string fieldName, out int lsb)
		{
			foreach (string field in GetRegisterDefinition(groupName, registerName).Split(';'))
			{
				string[] parts = field.Split(',');
				if (parts[0] == fieldName)
				{
					lsb = int.Parse(parts[1]);
					return ((1L << int.Parse(parts[2])) - 1) << lsb;
				}
			}
			throw new ArgumentException(string.Format("Unknown field {0} of register {1}.{2}", fieldName, groupName, registerName));
		}

		#endregion

		#region Events

		public Type ModuleEventType
		{
			get { return typeof(ModuleEvent); }
		}

		public ModuleEvent[] SupportedEvents { get; private set; }

		/// <summary>
		/// Marks the event pending <paramref name="delay"/> seconds from now.
		/// </summary>
		public void GenerateEvent(ModuleEvent which, double delay)
		{
			mPendingEvents[Supported(which)] = DateTime.UtcNow.AddSeconds(delay);
		}

		public void ClearEvent(ModuleEvent which)
		{
			DateTime pendingAt;
			mPendingEvents.TryRemove(Supported(which), out pendingAt);
		}

		public bool GetEventMaskEnabled(ModuleEvent which)
		{
			bool enabled;
			mEventMasks.TryGetValue(Supported(which), out enabled);
			return enabled;
		}

		public void SetEventMaskEnabled(ModuleEvent which, bool enabled)
		{
			mEventMasks[Supported(which)] = enabled;
		}

		/// <summary>
		/// True when the event is pending within <paramref name="timeoutMillisec"/>.
		/// </summary>
		public bool WaitForEvent(ModuleEvent which, int timeoutMillisec)
		{
			Supported(which);
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMillisec);
			while (true)
			{
				DateTime pendingAt;
				if (mPendingEvents.TryGetValue(which, out pendingAt) && pendingAt <= DateTime.UtcNow)
					return true;
				if (DateTime.UtcNow >= deadline)
					return false;
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Adds a wait for the event to the register recording.
		/// </summary>
		public void RegisterRecordingWaitForEvent(ModuleEvent which, int timeout)
		{
			RecordingDriver.RecordingBuffer.Buffer.AppendFormat("WaitForEvent {0} {1}\n", Supported(which), timeout);
		}

		private ModuleEvent Supported(ModuleEvent which)
		{
			if (!SupportedEvents.Contains(which))
				throw new ArgumentException(string.Format("{0} does not support the event {1}", mName, which));
			return which;
		}

		#endregion

		#region Values and logging

		/// <summary>
		/// Stages a value; Apply commits it.
		/// </summary>
		public void SetValue(string key, string value)
		{
			mStagedValues[key] = value;
			Log("SetValue " + key + " " + value);
		}

		/// <summary>
		/// The committed value, empty when none was applied.
		/// </summary>
		public string GetValue(string key)
		{
			string value;
			return mValues.TryGetValue(key, out value) ? value : string.Empty;
		}

		public void Apply()
		{
			foreach (KeyValuePair<string, string> staged in mStagedValues)
				mValues[staged.Key] = staged.Value;
			mStagedValues.Clear();
			Log("Apply");
		}

		public bool DriverLogEnabled { get; set; }

		/// <summary>
		/// Writes the driver log to <paramref name="baseFilename"/>.log.
		/// </summary>
		public void DriverLogPrint(string baseFilename)
		{
			File.WriteAllText(baseFilename + ".log", mDriverLog.ToString());
		}

		private void Log(string call)
		{
			if (DriverLogEnabled)
				mDriverLog.AppendFormat("{0:O} {1} {2}\n", DateTime.Now, mName, call);
		}

		#endregion

		#region Licensing

		/// <summary>
		/// Identifies this machine to the licence server.
		/// </summary>
		public string HostId
		{
			get { return Environment.MachineName; }
		}

		// The licence server stand-in holds no licence and refuses every request.
		public string CoreReplacementLicenses
		{
			get { return string.Empty; }
		}

		public string UpgradeLicenses
		{
			get { return string.Empty; }
		}

		public string ModuleAssignments
		{
			get { return string.Empty; }
		}

		public void RestartLicenseConnection()
		{
		}

		public bool RemoveUpgradeLicense(string feature, string serialNumber)
		{
			return false;
		}

		#endregion

		internal static string Capability(params string[] interfaces)
		{
			return new XElement("InstrumentCapability",
				new XElement("General",
					new XElement("Supported", interfaces.Select(name => new XElement("Interface", name))))).ToString();
		}
	}

	/// <summary>
	/// Service flags of a module; they act at once.
	/// </summary>
	public class ModuleService
	{
		private readonly Dictionary<string, string> mFlags = new Dictionary<string, string>();

		public void SetValue(string name, string value)
		{
			mFlags[name] = value;
		}

		/// <summary>
		/// The flag's value, empty when it was never set.
		/// </summary>
		public string GetValue(string name)
		{
			string value;
			return mFlags.TryGetValue(name, out value) ? value : string.Empty;
		}

		public int DriverLoggingLevel { get; set; }
	}

	/// <summary>
	/// Holds the register recording.
	/// </summary>
	public class RecordingDriver
	{
		public RecordingDriver()
		{
			RecordingBuffer = new RecordingBuffer();
		}

		public RecordingBuffer RecordingBuffer { get; private set; }
	}

	/// <summary>
	/// The recorded lines: "Write group register 0xvalue", "Wait seconds", "WaitForEvent event timeout".
	/// </summary>
	public class RecordingBuffer
	{
		public RecordingBuffer()
		{
			Buffer = new StringBuilder();
		}

		public StringBuilder Buffer { get; private set; }

		public void Print(string path)
		{
			File.WriteAllText(path, Buffer.ToString());
		}
	}

	/// <summary>
	/// Records register writes and plays them back.
	/// </summary>
	public class RecordingControl
	{
		private readonly CommonModule mModule;
		private RecordingStatus mStatus = RecordingStatus.Stopped;
		private int mCurrentIteration;
		private int mLastIteration;
		private volatile bool mAbort;

		internal RecordingControl(CommonModule module)
		{
			mModule = module;
		}

		/// <summary>
		/// While true, each register write adds a line to the recording.
		/// </summary>
		public bool Record { get; set; }

		private StringBuilder Buffer
		{
			get { return mModule.RecordingDriver.RecordingBuffer.Buffer; }
		}

		/// <summary>
		/// Adds a stall of <paramref name="delay"/> seconds to the recording.
		/// </summary>
		public void Wait(double delay)
		{
			Buffer.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Wait {0}\n", delay);
		}

		public void Clear()
		{
			Buffer.Clear();
		}

		/// <summary>
		/// Writes the recording to the stream and closes it.
		/// </summary>
		public void Save(Stream stream)
		{
			using (StreamWriter writer = new StreamWriter(stream))
				writer.Write(Buffer.ToString());
		}

		/// <summary>
		/// Replaces the recording with the stream's contents and closes it.
		/// </summary>
		public void Load(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
				Buffer.Clear().Append(reader.ReadToEnd());
		}

		/// <summary>
		/// Plays the recording back <paramref name="iterations"/> times; playback stalls once
		/// <paramref name="timeout"/> milliseconds have passed (none when it is not positive).
		/// </summary>
		public void Start(int iterations, int timeout)
		{
			string[] lines = Buffer.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			DateTime deadline = timeout > 0 ? DateTime.UtcNow.AddMilliseconds(timeout) : DateTime.MaxValue;
			bool record = Record;
			Record = false;
			mAbort = false;
			mCurrentIteration = 0;
			mLastIteration = iterations;
			mStatus = RecordingStatus.Playing;
			try
			{
				for (; mCurrentIteration < iterations; mCurrentIteration++)
				{
					foreach (string line in lines)
					{
						if (mAbort)
						{
							mStatus = RecordingStatus.Stopped;
							return;
						}
						if (DateTime.UtcNow > deadline)
						{
							mStatus = RecordingStatus.Stalled;
							return;
						}
						Play(line.Trim().Split(' '));
					}
				}
				mStatus = RecordingStatus.Stopped;
			}
			catch (Exception)
			{
				mStatus = RecordingStatus.Error;
			}
			finally
			{
				Record = record;
			}
		}

		private void Play(string[] step)
		{
			switch (step[0])
			{
				case "Write":
					mModule.WriteRegisterByName(step[1], step[2], Convert.ToInt64(step[3], 16), false);
					break;
				case "Wait":
					Thread.Sleep(TimeSpan.FromSeconds(double.Parse(step[1], System.Globalization.CultureInfo.InvariantCulture)));
					break;
				case "WaitForEvent":
					mModule.WaitForEvent((ModuleEvent)Enum.Parse(typeof(ModuleEvent), step[1]), int.Parse(step[2]));
					break;
				default:
					throw new FormatException("Unknown recording line: " + string.Join(" ", step));
			}
		}

		public void Abort()
		{
			mAbort = true;
		}

		/// <summary>
		/// Playback runs to its end inside Start, so there is nothing left to wait for here.
		/// </summary>
		public RecordingStatus WaitUntilFinished(int timeout, out int currentIteration, out int lastIteration)
		{
			currentIteration = mCurrentIteration;
			lastIteration = mLastIteration;
			return mStatus;
		}

		/// <summary>
		/// Playback is synchronous, so the module is always in step with it.
		/// </summary>
		public void Synchronize()
		{
		}
	}

	/// <summary>
	/// The module's simulated secure flash. Options are written to it only with the licence server's
	/// authorization, and the server's stand-in refuses them all, so it holds none.
	/// </summary>
	public class SecureSettings
	{
		private readonly List<string> mStagedOptions = new List<string>();
		private readonly string mHostId;

		internal SecureSettings(string serialNumber, string hostId)
		{
			SerialNumber = serialNumber;
			ManufacturingNumber = serialNumber;
			mHostId = hostId;
		}

		/// <summary>A serial number waiting for an authorized write.</summary>
		public string PendingSerialNumber { get; set; }

		public string SerialNumber { get; internal set; }

		public string ManufacturingNumber { get; private set; }

		/// <summary>The options held in flash: none, since no write is ever authorized.</summary>
		public string OptionSummary
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Computed from the serial number and the host id.
		/// </summary>
		public string Seed
		{
			get { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(SerialNumber + "|" + mHostId)), 0, 8); }
		}

		public bool VerifyCapability(string feature)
		{
			return false;
		}

		/// <summary>
		/// Stages an option for the next authorized write.
		/// </summary>
		public void AddOption(string option)
		{
			mStagedOptions.Add(option);
		}

		/// <summary>
		/// Drops the staged options.
		/// </summary>
		public void Clear()
		{
			mStagedOptions.Clear();
		}

		public void Write(SecureWriteType type, string authorization)
		{
			throw new UnauthorizedAccessException("The licence server refused the " + type + " authorization.");
		}
	}
}
