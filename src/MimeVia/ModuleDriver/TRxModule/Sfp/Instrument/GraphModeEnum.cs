namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Instrument
{
	/// <summary>
	/// Graph Mode enumeration
	/// </summary>
	public enum GraphModeEnum
	{
		/// <summary>Legacy mode. Not advisable to use - use GraphSpectrum.</summary>
		GraphIQTime,

		/// <summary>Legacy mode. Not advisable to use - use GraphSpectrum.</summary>
		GraphIQFreq,

		/// <summary>Spectrum with Span = CFG_RFIN_Span mode.</summary>
		GraphSpectrum,

		/// <summary>Power mode (uses DSP1_PwrSns_Frequency to determine frequency - use DSP2 for TRx).</summary>
		GraphPower,
	}
}
