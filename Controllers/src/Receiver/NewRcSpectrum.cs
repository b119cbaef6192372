/*
 * Turns the receiver's new-format spectrum messages into numbered spectrum points. The constructor
 * selects the new command sets. StartSpec resets the counters and availability flag, then starts
 * spectrum output for one band. LinkBlock routes only "Sp" messages through a transform block that
 * decodes each message and passes it to CollectSpecValue. For each message, CollectSpecValue
 * records the band and frequency step and returns one value per point.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Gnss;
using Gnss.Greis;
using GnssSpectraData;
using DorvoTor;
using SpectraInterfaces;

namespace Controllers.Receiver
{
    public class NewRcSpectrum : RcSpectrum
    {
        private string _band;
        private int _bandNum;
        private int _count;

        public override int NOut { get; set; } = 100;
        public override int[] BandsToCollect { get; set; } = { 0, 3, 4, 6, 10 };

        public NewRcSpectrum(IRcModel rcDriver) : base(rcDriver)
        {
            IGreisCommand[] commands = GreisParamUtilities.GnssSpecNew;
            Em = commands;
            commands = GreisParamUtilities.DmSpecNew;
            Dm = commands;
        }
        private SpectrumParams Params => SpectrumParams as SpectrumParams;

        #region Overrides of RcSpectrum

        protected override void InitTransformBlock()
        {
            Transformation = new TransformBlock
                <IGnssMessage, ISpectrumValue[]>(x =>
                CollectSpecValue(GnssMsgDecoder.DecodeGnssSpecNewMessage(x.Body,x.MessType)));
        }

        private ISpectrumValue[] CollectSpecValue(NewSpecMessage message)
        {
            // Points are numbered from Frq0 upward, so the cast limits numbering to the short
            // range.
            var lastNum = (short)message.Frq0;
            if (message.CurSize != 0)
            {
                // A non-empty message updates the shared params: the last point index, the band
                // name and index, and that band's frequency step in every BandsFreqs entry.
                Params.LastNum = message.CurSize-1;
                _band = message.Band;
                _bandNum = message.NameId;
                foreach (var specParams in Params.BandsFreqs)
                {
                    if (specParams.FreqSteps == null)
                    {
                        // FreqSteps is created on first use, with one slot per band.
                        specParams.FreqSteps = new double[specParams.Bands.Length];
                    }
                    specParams.FreqSteps[_bandNum] = message.CurStep;
                }
            }
            else
            {
                // An empty message that arrives before any point has been produced marks the
                // spectrum as not available and yields no values.
                if (LastValue == 0)
                {
                    NotAvailable = true;
                    return new BandSpectrumValue[] { };
                }
            }
            // For example, Frq0 10 with three points gives Num 10, 11 and 12, and LastValue
            // becomes 12.
            var res = message.Points.Select(
                p => new BandSpectrumValue() 
                    { Num = lastNum++, Spect = new[]{ p },MinAgc = new byte[0],Count=message.NOut,
                        Band=_band,BandNum = _bandNum})
                .ToArray();
            LastValue = lastNum - 1;
            _count++;
            return res;
        }

        protected override IDisposable LinkBlock(IGnssSession session)
        {
            InitTransformBlock();
            return session.LinkFilteredMessageBlock(Transformation,
                new DataflowLinkOptions { PropagateCompletion = true },
                x => x != null && x.MessType == "Sp");
        }

        public override async Task<string> StartSpec(int? band)
        {
            _count = 0;
            GnssMsgDecoder._count = 0;
            NotAvailable = false;
            InitInternal();
            // band must have a value, because .Value on a null int? throws.
            return await Receiver.StartGnssSpec(band.Value);
        }

        #endregion
    }
}
