using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Instrument;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Properties;
using Agilent.SA.Utility;
using System;
using System.IO;
using Microsoft.Win32;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp
{
	public class MainInstrument : CommonInstrument
	{
		private Instr mInstr;
		private readonly GenericInstrument mGenericInstr;
		private readonly DriverWrapper mDriver;
		private readonly AgilentIviConfigStore mConfigStore;


		public MainInstrument(GenericInstrument gInstr, AgilentIviConfigStore configStore)
		{
			mGenericInstr = gInstr;
			mConfigStore = configStore;
			mDriver = new DriverWrapper(mCommandLog);
			SupportedModels = new List<string>();
			SupportedModels = Transceiver.SupportedSourceGenericName;
			SupportedModels.AddRange(Transceiver.SupportedReceiverGenericName);

			object[] result = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			if (result.Length > 0)
				Copyright = ((AssemblyCopyrightAttribute)result[0]).Copyright;

		}

		public Instr Instrument
		{
			get { return mInstr; }
		}

		public override bool Open(string[] address, bool simulation, string[] simulationModels, string options,
			out Exception error)
		{
			Driver.Start();
			return base.Open(address, simulation, simulationModels, options, out error);
		}

		public override bool DoStartInstr()
		{
			mInstr = new Instr(this, mDriver, mConfigStore);
			mMenu = new MainMenu(mGenericInstr, this);

			var panel = mInstr.GetMainPanel();
			if (panel != null)
			{
				Globals.mainWindow.SetMainPanel(panel);
			}
			return true;
		}


		public override void CloseInstr()
		{
			if (mInstr != null)
			{
				mInstr.Close();
				mInstr = null;
			}

			base.CloseInstr();
		}

		public override int MaxHistoryBufferSize
		{
			get { return 100; }
		}

		public override string Description
		{
			get { return Resources.Description; }
		}

		public override string HelpDirectory
		{
			get
			{
				// Look for a relative directory before defaulting to the installed driver one
				// Relative Path 
				// Current Folder: Drivers\ModuleDriver\SimpleModule\Skeleton\bin\Debug\
				// Help Folder:    Drivers\ModuleDriver\SimpleModule\Help\
				var dir = Directory.GetParent(GetType().Assembly.Location);
				if (dir.Parent != null)
				{
					var relHelpDir = Path.Combine(dir.Parent.FullName, "Help");
					if (Directory.Exists(relHelpDir))
						return relHelpDir;
				}

				return DriverHelpDirectory;
			}
		}

		public override string HelpFile
		{
			get
			{
				return "M940x_ConfigurationGuide_5991-0368EN.pdf";
			}
		}

		// The driver's help directory below the IVI root folder; falls back to the default IVI location.
		public override string DriverHelpDirectory
		{
			get
			{
				try
				{
					using var iviKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\IVI");
					var iviRootDir = iviKey.GetValue("IviStandardRootDir").ToString();
					return Path.Combine(iviRootDir, "Drivers\\AgSimpleModule");
				}
				catch (Exception)
				{
					return @"C:\Program Files\IVI Foundation\IVI\Drivers\AgSimpleModule";
				}
			}
		}

		// This determines the name of the help file offered from the help item in the menu.
		// Note the file extension since it might be .htm or .pdf too.
		public override string DriverHelpFile
		{
			get
			{
				return "AgSimpleModule.chm";

			}
		}


		public override string SupportSite
		{
			get { return "http://www.instruments.example"; }
		}

		public override IInstr Driver
		{
			get { return mDriver; }
		}

		public override void Refresh()
		{
			mInstr.Refresh();
		}
		public override bool MenuHandler(MenuItem selectedItem)
		{
			return mInstr.MenuHandler(selectedItem);
		}

		public override bool IsMultiDevicesSupported
		{
			get { return true; }
		}

		public override bool ShowDevicesInSimulationEnabled
		{
			get { return true; }
		}

		public override bool ShowLogicalInstruments
		{
			get { return true; }
		}
		public override bool ShowAdvanceOptionsForConnection
		{
			get { return true; }
		}

		/// <summary>
		/// Selects between the traditional (SFP 500.x) and the IVI (SFP 504.x) styling and behavior of the SFP class library;
		/// this driver uses the IVI variant.
		/// </summary>
		public override bool TraditionalTheme
		{
			get
			{
				return false;
			}
		}
	}
}
