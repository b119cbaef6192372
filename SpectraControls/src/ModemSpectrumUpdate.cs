/*
 * Carries a batch of modem spectra with the UUID of its receiver.
 */
using Utilities;
using ModemSpectraData;
namespace SpectraControls
{
	public class ModemSpectrumUpdate
	{
		public UUID ReceiverUuid;
		public ModemSpectrum[] Values;
	}
}
