/*
 * Runs a modem radio scan as a spectrum source. InitParams stores the modem's mode and switches
 * the modem to scan mode, restoring the stored mode if that fails. WaitForParams then polls until
 * the modem reports a scan state and reads the spectrum parameters. Incoming "ms" messages become
 * ModemSpectrum values. Values that arrive before Initialized is set are cached and released
 * together with the first later value. StopSpectrum switches the spectrum mode off and restores
 * the stored mode.
 */
using Controllers.GnssModem;
using ModemSpectraData;
using SpectraInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Gnss;
using Gnss.Greis;
using DorvoTor;
using LocalResources.Properties;

namespace Controllers.Receiver
{
    public class RadioSpectrum : SpectrumBase
    {
        private readonly IGnssModem _modem;
        override public GreisCommand[] Messages => GreisParamUtilities.RadioSpec;
        /// <summary>
        /// Counts the polls already spent by WaitForScanningState. It is not reset here, so the
        /// 60-poll limit covers all calls on one instance.
        /// </summary>
        private int _scanningCounter;
        /// <summary>
        /// Holds values received before Initialized is true. A successful InitParams creates it,
        /// and it becomes null once flushed.
        /// </summary>
        private List<ModemSpectrum> _cashedSpecs;

        public RadioSpectrum(IRcModel rcDriver, IGnssModem modem) : base(rcDriver)
        {
            Em = GreisParamUtilities.RadioSpec;
            Dm = GreisParamUtilities.DmRadioSpec;
            _modem = modem;
        }

        protected override void InitTransformBlock()
        {
            //Логика обработки кадра с измерениями
            Transformation =
                new TransformBlock<IGnssMessage, ISpectrumValue[]>((x => CollectSpecValue(GnssMsgDecoder.DecodeRadioSpecMessage(x.Body, x.Header))));
        }

        /// <summary>
        /// Returns an empty array while not initialized. On the first initialized call it returns
        /// the cache plus this value, and after that a one-element array. For example, three cached
        /// values followed by one after initialization give an array of four.
        /// </summary>
        private ModemSpectrum[] CollectSpecValue(RadioSpecMessage message)
        {
            try
            {
                ModemSpectrum value = new ModemSpectrum {CurAmp = message.pwr, CurFrq = message.frq};
                // CheckValues treats a zero frequency here as no data.
                LastValue = value.CurFrq;
                if (!Initialized)
                {
                    _cashedSpecs.Add(value);
                    return new ModemSpectrum[0];
                }

                if (_cashedSpecs != null)
                {
                    _cashedSpecs.Add(value);
                    var result = _cashedSpecs.ToArray();
                    _cashedSpecs = null;
                    return result;
                }

                return new[] {value};
            }
            catch (Exception)
            {
                // A failure here, such as adding to a cache that InitParams never created, yields
                // null instead of throwing inside the block.
                return null;
            }
        }

        protected override IDisposable LinkBlock(IGnssSession session)
        {
            InitTransformBlock();
            // Only non-null messages of type "ms" reach the block, and the source's completion
            // propagates to it.
            return session.LinkFilteredMessageBlock(Transformation,
                new DataflowLinkOptions {PropagateCompletion = true}, x => x != null && x.MessType == "ms");
        }

        /// <summary>
        /// The scan is collecting from its set-up until Stop has put the modem back, so a second
        /// press stops it rather than starting another.
        /// </summary>
        public override async Task<string> InitParams(SpectrumInitParams spectrumInitParams)
        {
            IsCollecting = true;
            // The modem's port is known only once its state is read.
            await _modem.RefreshSpecPortAndStateAsync();
            // Stores the current mode so that StopSpectrum or the failure path below can restore
            // it.
            await _modem.ModemModeStoreAsync(_modem.SpecDriver, _modem.SpecDriverState.ModemPort);
            Error = await _modem.PrepareSpectrum();
            if (string.IsNullOrEmpty(Error))
                Error = await _modem.SetModeScan();

            if (!string.IsNullOrEmpty(Error))
            {
                await _modem.ModemModeRestoreAsync();
                IsCollecting = false;
                return Error;
            }

            // The cache is created only on success, so values from an earlier scan are not carried
            // over.
            _cashedSpecs = new List<ModemSpectrum>();
            return Error;
        }

        public async Task<string> WaitForParams()
        {
            // With a period of 2000, this waits at most about 2 s plus 60 checks 2 s apart,
            // roughly two minutes. The wait is shorter if earlier calls already advanced
            // _scanningCounter.
            if (!await WaitForScanningState(2000))
                Error = Resources.RadioScanErrorString;
            else
            {
                Error = await InitScanParams();
            }
            // A cancel during the set-up ends the scan.
            if (IsCanceled)
                Error = Resources.RadioScanErrorString;

            return Error;
        }

        public async Task<bool> WaitForScanningState(int period)
        {
            await Task.Delay(period);
            // A cancel or NotAvailable ends the loop early and returns false.
            while (!IsCanceled && !NotAvailable && _scanningCounter < 60)
            {
                if (await IsScanningState())
                    return true;
                await Task.Delay(period);
                _scanningCounter++;
            }

            return false;
        }

        public async Task<string> InitScanParams()
        {
            Error = await _modem.GetSpectrumParams();
            SpectrumParams = _modem.SpecParams;
            // Error is returned as it is, so it may be empty even when SpectrumParams is null.
            if (!string.IsNullOrEmpty(Error) || SpectrumParams == null)
                return Error;
            return string.Empty;
        }

        protected async Task<bool> IsScanningState()
        {
            await _modem.RefreshSpecPortAndStateAsync();
            // Any state string containing "scan" counts, matched case-sensitively.
            return _modem.SpecDriverState.ModemState.Contains("scan");
        }

        protected override bool CheckValues()
        {
            if (!Initialized)
                Error = Resources.ModemNotDetectedString;
            // The not-detected error wins, and the missing-data error is set only if no error
            // exists yet. The result depends only on LastValue being non-zero.
            if (LastValue == 0 && string.IsNullOrEmpty(Error))
                Error = Resources.NotAllDataString;
            return LastValue != 0;
        }

        protected override bool LastMessage(ISpectrumValue spectrumValue)
        {
            // No single value ends the scan, so it runs until stopped.
            return false;
        }

        protected override async Task<bool> StopSpectrum()
        {
            // The base stop runs first, then the spectrum mode is switched off before the stored
            // mode is restored.
            await base.StopSpectrum();
            await _modem.ModemModeOffAsync(_modem.SpecDriver);
            await _modem.ModemModeRestoreAsync();
            return true;
        }

        public override async Task<string> StartSpec(int? band = null)
        {
            bool orderResult = await OrderSpecMessages();
            // An empty string means the messages were ordered.
            if (!orderResult)
                return "Start error";
            return string.Empty;
        }
    }
}
