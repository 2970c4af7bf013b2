/*
 * Stand-in for the module driver: the interfaces and enumerations its modules share.
 */
namespace Agilent.ModularInstruments
{
	/// <summary>
	/// An opened driver session: one module, or a pair of them.
	/// </summary>
	public interface IInstrument
	{
		/// <summary>The names of the modules in this session, joined by ','.</summary>
		string GetModules();

		/// <summary>The module of that name, or null.</summary>
		object GetModule(string name);

		string SerialNumber { get; }

		/// <summary>An XML document listing the supported interfaces.</summary>
		string InstrumentCapability { get; }

		/// <summary>Commits the values staged on every module.</summary>
		void Apply();
	}

	/// <summary>
	/// Events a module can raise.
	/// </summary>
	public enum ModuleEvent
	{
		None,
		Trigger,
		Unlocked,
		Overload,
		Unleveled
	}

	/// <summary>
	/// State of a register recording's playback.
	/// </summary>
	public enum RecordingStatus
	{
		Playing,
		Callback,
		Stalled,
		Stopped,
		Saving,
		Loading,
		Error
	}

	/// <summary>
	/// Kinds of authorized write to the secure flash.
	/// </summary>
	public enum SecureWriteType
	{
		Upgrade
	}
}

namespace Agilent.ModularInstruments.Receiver
{
	/// <summary>
	/// A receiver module.
	/// </summary>
	public interface IReceiver
	{
	}
}

namespace Agilent.ModularInstruments.Source
{
	/// <summary>
	/// A source module.
	/// </summary>
	public interface ISource
	{
	}
}
