/*
 * Stand-in for the front-panel framework: the instrument a module's program plugs in, the driver it
 * opens, and the framework's error log and command history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Agilent.ModularInstruments.Common.Sfp
{
	/// <summary>
	/// Makes the program's instrument for the connection the window opens.
	/// </summary>
	public interface IInstrumentFactory
	{
		CommonInstrument CreateInstrument(GenericInstrument gInstr);
	}

	public static class Globals
	{
		public static WindowMain mainWindow;
	}

	/// <summary>
	/// The connection being opened: its resource names and model.
	/// </summary>
	public class GenericInstrument
	{
		public GenericInstrument(string[] resourceNames, string model)
		{
			ResourceNames = resourceNames;
			Model = model;
		}

		public string[] ResourceNames { get; private set; }

		public string Model { get; private set; }
	}

	/// <summary>
	/// A driver the framework opens.
	/// </summary>
	public interface IInstr
	{
		void Start();

		/// <summary>
		/// Opens the driver at <paramref name="resource"/> (addresses joined by ',').
		/// </summary>
		void Initialize(string resource, string model, bool simulate, string options);
	}

	/// <summary>
	/// Base of the program's instrument: opens the driver and holds the menus and the about information.
	/// </summary>
	public abstract class CommonInstrument
	{
		protected readonly CommandHistory mCommandLog;
		protected internal AbstractMainMenu mMenu;

		protected CommonInstrument()
		{
			mCommandLog = new CommandHistory(MaxHistoryBufferSize);
		}

		public List<string> SupportedModels { get; set; }
		public string Copyright { get; set; }
		public string ModelNumber { get; private set; }
		public bool ErrorStatus { get; set; }
		public string InstrumentStatus { get; set; }
		public string OtherAboutInfo { get; set; }

		/// <summary>
		/// Opens <see cref="Driver"/> at the addresses, then starts the instrument; false, with
		/// <paramref name="error"/> set, when either fails.
		/// </summary>
		public virtual bool Open(string[] address, bool simulation, string[] simulationModels, string options, out Exception error)
		{
			error = null;
			try
			{
				ModelNumber = simulationModels[0];
				Driver.Initialize(string.Join(",", address), ModelNumber, simulation, options);
				return DoStartInstr();
			}
			catch (Exception e)
			{
				error = e;
				return false;
			}
		}

		public abstract bool DoStartInstr();

		public virtual void CloseInstr()
		{
		}

		/// <summary>
		/// How many driver calls the command history keeps.
		/// </summary>
		public virtual int MaxHistoryBufferSize
		{
			get { return 1000; }
		}

		public abstract string Description { get; }
		public abstract string HelpDirectory { get; }
		public abstract string HelpFile { get; }
		public abstract string DriverHelpDirectory { get; }
		public abstract string DriverHelpFile { get; }
		public abstract string SupportSite { get; }
		public abstract IInstr Driver { get; }

		public virtual void Refresh()
		{
		}

		public virtual bool MenuHandler(MenuItem selectedItem)
		{
			return false;
		}

		public virtual bool IsMultiDevicesSupported
		{
			get { return false; }
		}

		public virtual bool ShowDevicesInSimulationEnabled
		{
			get { return false; }
		}

		public virtual bool ShowLogicalInstruments
		{
			get { return false; }
		}

		public virtual bool ShowAdvanceOptionsForConnection
		{
			get { return false; }
		}

		public virtual bool TraditionalTheme
		{
			get { return true; }
		}
	}

	/// <summary>
	/// The driver calls made through the program, name with arguments, newest last.
	/// </summary>
	public class CommandHistory : List<string>
	{
		private readonly int mMaxSize;

		public CommandHistory(int maxSize = 1000)
		{
			mMaxSize = maxSize;
		}

		public void AddComCall(string name, object[] args = null)
		{
			Add(name + "(" + string.Join(", ", (args ?? new object[0]).Select(arg => Convert.ToString(arg))) + ")");
			if (Count > mMaxSize)
				RemoveAt(0);
		}
	}

	/// <summary>
	/// Writes errors to Trace and to the log file that Debug names.
	/// </summary>
	public static class ErrorReporter
	{
		private static readonly object mLock = new object();

		public static void ReportError(Exception e)
		{
			ReportError(e.Message, e);
		}

		public static void ReportError(string message)
		{
			ReportError(message, null);
		}

		public static void ReportError(string message, Exception e)
		{
			string text = string.Format("{0:O} {1}{2}", DateTime.Now, message, e == null ? string.Empty : Environment.NewLine + e);
			System.Diagnostics.Trace.WriteLine(text);
			lock (mLock)
				File.AppendAllText(Debug.LogFilePath, text + Environment.NewLine);
		}
	}

	/// <summary>
	/// Names the framework's log file, in the temp folder.
	/// </summary>
	public static class Debug
	{
		internal static string LogFilePath = Path.Combine(Path.GetTempPath(), "Sfp.log");

		public static void SetLogFilePath(string name)
		{
			LogFilePath = Path.Combine(Path.GetTempPath(), name + ".log");
		}
	}
}

namespace Agilent.ModularInstruments.Common.Sfp.Properties
{
	public static class Resources
	{
		public static string mainMenuViewRefresh
		{
			get { return "Refresh"; }
		}
	}
}
