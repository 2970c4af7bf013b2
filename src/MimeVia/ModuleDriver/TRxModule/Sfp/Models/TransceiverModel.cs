/*
 * Model passed to the transceiver panel's control panels as their module context. It holds the
 * driver wrapper and declines every action it receives.
 */
using System.Windows;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.ModularInstruments.Core.SharedSfp.Panels;
using Microsoft.Win32;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Models
{
	/// <summary>
	/// Transceiver Model
	/// </summary>
	public class TransceiverModel
		: AbstractInstrModel
	{
		private readonly DriverWrapper mDriver;

		/// <summary>
		/// Generic TRX model
		/// </summary>
		/// <param name="driver">the driver</param>
		public TransceiverModel(DriverWrapper driver)
		{
			mDriver = driver;
		}

		/// <summary>
		/// Returns false for every action, so no action is handled here.
		/// </summary>
		public override bool OnAction(object action, object args)
		{
			return false;
		}
	}
}
