using System.Globalization;
using SpectraInterfaces;

namespace GnssSpectraData
{
    /// <summary>
    /// A saved GNSS spectrum (JSON): one antenna in Spectrums, several in AntSpectra.
    /// </summary>
    public class ReceiverSpectrum : SpectrumInfoBase
    {
        // Filled in place when a file is read, so the interface-typed property loads.
        private ReceiverSpectrumInfoBase _receiver_info = new ReceiverSpectrumInfoBase();

        public virtual IReceiverSpectrumInfo receiver_info
        {
            get { return _receiver_info; }
            set { _receiver_info = value as ReceiverSpectrumInfoBase; }
        }

        public SpectrumCondition conditions { get; set; }
        public SpectrumDataWrapper[] Spectrums { get; set; }
        public SpectrumDataWrapper[][] AntSpectra { get; set; }
    }

    /// <summary>
    /// The receiver a spectrum was taken from.
    /// </summary>
    public class ReceiverSpectrumInfoBase : IReceiverSpectrumInfo
    {
        public double alt { get; set; }
        public string board_ver { get; set; }
        public string fw_version { get; set; }
        public int hw { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string model { get; set; }
        public string name { get; set; }
        public string Position => string.Format(CultureInfo.InvariantCulture, "{0:F8} {1:F8} {2:F3}", lat, lon, alt);
        public string receiver_id { get; set; }
        public string serial { get; set; }
        public string vendor { get; set; }
    }
}
