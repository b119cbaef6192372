/*
 * A receiver spectrum whose receiver_info starts from a default RcSettings. Assigning any
 * IReceiverSpectrumInfo that isn't a ReceiverSpectrumInfo stores null.
 */
using GnssSpectraControls;
using GnssSpectraData;
using NetInterfaces;
using SpectraInterfaces;

namespace SpectraControls {
    public class ReceiverSpectrumFull : ReceiverSpectrum
    {
        private ReceiverSpectrumInfo _receiver_info = new ReceiverSpectrumInfo(new RcSettings());
        public override IReceiverSpectrumInfo receiver_info
        {
            get { return _receiver_info; }
            set { _receiver_info = value as ReceiverSpectrumInfo; }
        }
    }
}
