using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using DorvoTor;
using GnssSpectraData;
using LocalResources.Properties;
using SpectraInterfaces;

namespace Gnss
{
    /// <summary>
    /// GNSS spectrum collector: "sP" messages (every band, a block of points each) into
    /// SpectrumValue. NewRcSpectrum collects the "Sp" stream band by band (BandsToCollect).
    /// </summary>
    public class RcSpectrum : SpectrumBase
    {
        public RcSpectrum(IRcModel rcDriver) : base(rcDriver)
        {
            Em = GreisParamUtilities.GnssSpec;
            Dm = GreisParamUtilities.DmSpec;
        }

        /// <summary>
        /// Points per message (n_out).
        /// </summary>
        public virtual int NOut { get; set; } = 10;
        /// <summary>
        /// Band numbers to collect one after another; null collects the whole spectrum at once.
        /// </summary>
        public virtual int[] BandsToCollect { get; set; }

        public SpectrumStatistic[][] Statistic { get; private set; }

        protected override void InitTransformBlock()
        {
            Transformation = new TransformBlock<IGnssMessage, ISpectrumValue[]>(x =>
                CollectSpecValue(GnssMsgDecoder.DecodeTelnerenMessage(x) as ExtendedSpecMessage));
        }

        /// <summary>
        /// Point j of the message is number CurrFrq + j, with one value per band; FinalFrq is the
        /// number of the spectrum's last point.
        /// </summary>
        private ISpectrumValue[] CollectSpecValue(ExtendedSpecMessage message)
        {
            if (message == null) return new ISpectrumValue[0];
            if (SpectrumParams != null) SpectrumParams.LastNum = message.FinalFrq;
            var res = Enumerable.Range(0, message.N).Select(j => new SpectrumValue
            {
                Num = message.CurrFrq + j,
                Spect = message.S.Select(s => s.Spec[j]).ToArray(),
                MinAgc = message.S.Select(s => s.Agcmin[j]).ToArray(),
                MaxAgc = message.S.Select(s => s.Agcmax[j]).ToArray()
            }).ToArray();
            if (res.Length > 0) LastValue = res.Last().Num;
            return res;
        }

        protected override IDisposable LinkBlock(IGnssSession session)
        {
            InitTransformBlock();
            return session.LinkFilteredMessageBlock(Transformation,
                new DataflowLinkOptions { PropagateCompletion = true },
                x => x != null && x.MessType == "sP");
        }

        /// <summary>
        /// Sends n_aver, m_aver and n_out and reads the bands of every antenna.
        /// </summary>
        public override async Task<string> InitParams(SpectrumInitParams spectrumInitParams)
        {
            if (!await Receiver.SendInitSettings(spectrumInitParams.NAver, spectrumInitParams.MAver.ToString(), NOut))
                return Resources.SpectrumInitErrorString;
            SpectrumParams = await RcDriver.GetSpecParams();
            return SpectrumParams == null ? Resources.SpectrumInitErrorString : string.Empty;
        }

        /// <summary>
        /// Orders the messages once, then starts each band (or the whole spectrum) and waits for
        /// its last point.
        /// </summary>
        public override async Task<bool> Collect()
        {
            IsCanceled = false;
            Error = string.Empty;
            if (!await OrderSpecMessages())
            {
                Error = "Start error";
                return false;
            }
            IsCollecting = true;
            var got = false;
            foreach (var band in BandsToCollect?.Select(b => (int?)b) ?? new int?[] { null })
            {
                Error = await StartSpec(band);
                if (!string.IsNullOrEmpty(Error)) break;
                got |= await LastReceived;
                if (IsCanceled) break;
            }
            IsCollecting = false;
            return !IsCanceled && (got ? string.IsNullOrEmpty(Error) : CheckValues());
        }

        public override async Task<string> StartSpec(int? band = null)
        {
            InitInternal();
            return await Receiver.StartGnssSpec(SpectrumInitParams?.Mode ?? CollectMode.on);
        }

        public override async Task GetStatistic()
        {
            Statistic = await Receiver.GetSpectrumStatistic();
        }

        protected override async Task<bool> StopSpectrum()
        {
            await base.StopSpectrum();
            return await Receiver.StopSpectrum();
        }
    }
}
