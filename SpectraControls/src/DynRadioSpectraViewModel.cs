/*
 * Turns a live stream of modem spectrum batches into a redrawn sweep plus running maximum and mean
 * curves. InitDyn resets the counters and creates a dataflow block whose handler passes each
 * posted batch to SpectrumUpdate. InitParamsDyn supplies the frequency limits. A batch whose first
 * point lies within 1 of the minimum frequency starts a new sweep. Before that, the previous sweep
 * still held by the control is folded into the max and mean lists.
 */
using GnssSpectraControls;
using ModemSpectraData;
using SpectraInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utilities;

namespace SpectraControls
{
    public class DynRadioSpectraViewModel : SpectraViewModel, IDynSpectraInterface
    {
        public bool IsAvail
        {
            get
            {
                return _isAvail;
            }
            set
            {
                this._isAvail = value;
                this.RaisePropertyChanged("IsAvail");
            }
        }

        public System.Threading.Tasks.Dataflow.ITargetBlock<ISpectrumValue[]> SpecAction { get; set; }
        public IRadioSpectrumDynControl DynSpecControl
        {
            get
            {
                return this.SpecContol as IRadioSpectrumDynControl;
            }
        }

        /// <summary>
        /// With default options, the ActionBlock handles one batch at a time, so SpectrumUpdate
        /// calls run in posting order and never overlap. Resetting _pass to 0 means the first full
        /// sweep afterwards is only drawn, not folded.
        /// </summary>
        public void InitDyn(ISpectrumParams spectrumParams = null, int nAver = 10)
        {
            _pass = 0;
            _maxSpectrum =  new List<ModemSpectrum>();
            _meanSpectrum =  new List<ModemSpectrum>();
            this.SpecAction = new System.Threading.Tasks.Dataflow.ActionBlock<ISpectrumValue[]>(new Action<ISpectrumValue[]>(x =>
            {
                this.SpectrumUpdate(x.Cast<ModemSpectrum>().ToArray());
            }));
            this.DynSpecControl.InitDyn();
        }

        public void InitParamsDyn(ISpectrumParams spectrumParams)
        {
            // A params object of another type leaves _radioParams null, and SpectrumUpdate then
            // takes the minimum frequency as 0.
            _radioParams = spectrumParams as ModemSpectrumParams;
            this.DynSpecControl.InitParam(_radioParams);
        }

        private void AddToCharts(ModemSpectrum[] values)
        {
            try
            {
                // An empty mean list marks the first fold: both lists are seeded from the
                // control's current points rather than averaged.
                if (_meanSpectrum.Count == 0)
                {
                    InitMaxMeanPlots();
                }
                else
                {
                    UpdateMaxMeanPlots(this._pass);
                }

                DynSpecControl.UpdateMaxMeanPlots(this._maxSpectrum, this._meanSpectrum);
            }
            catch (Exception)
            {
            }
        }

        private void InitMaxMeanPlots()
        {
            foreach (ModemSpectrum point in this.DynSpecControl.SpectrumData)
            {
                _meanSpectrum.Add(new ModemSpectrum { CurFrq = point.CurFrq, CurAmp = point.CurAmp });
                _maxSpectrum.Add(new ModemSpectrum { CurFrq = point.CurFrq, CurAmp = point.CurAmp });
            }
        }

        /// <summary>
        /// Running mean with aver equal to the sweep counter: with aver 2, a mean of 10 and a new
        /// amplitude of 20 give (10*1+20)/2 = 15. A max entry rises only when the new amplitude is
        /// higher. Points are matched by exact frequency, so a frequency missing from the seeding
        /// sweep never gets an entry.
        /// </summary>
        private void UpdateMaxMeanPlots(int aver)
        {
            foreach (ModemSpectrum point in this.DynSpecControl.SpectrumData)
            {
                foreach (var meanPoint in this._meanSpectrum.Where(sp => sp.CurFrq == point.CurFrq))
                {
                    meanPoint.CurAmp = (meanPoint.CurAmp * (aver - 1) + point.CurAmp) / aver;
                }
                foreach (
                    var maxPoint in
                        this._maxSpectrum.OfType<ModemSpectrum>()
                            .Where(sp => sp.CurFrq == point.CurFrq)
                            .Where(lastSpectrum => lastSpectrum.CurAmp < point.CurAmp))
                {
                    maxPoint.CurAmp = point.CurAmp;
                }
            }
        }

        private List<ModemSpectrum> _maxSpectrum = new List<ModemSpectrum>();
        private List<ModemSpectrum> _meanSpectrum = new List<ModemSpectrum>();
        private bool _isAvail = true;

        public void SpectrumUpdate(ModemSpectrum[] values)
        {
            if (values == null || values.Length == 0)
            {
                return;
            }
            var first = values.First();
            if (first == null)
            {
                return;
            }
            var minFreq = 0;
            if (_radioParams != null)
            {
                minFreq = _radioParams.MinFreq;
            }
            // With MinFreq 100, a first point at 101 starts a new sweep, while one at 102 does
            // not.
            var containsFirst = Math.Abs(first.CurFrq - minFreq) <= 1;
            var containsLast = values.Any(sp => Math.Abs(sp.CurFrq - minFreq) <= 1);
            if (containsFirst)
            {
                // When _pass is above 0, the control still holds the previous full sweep, which is
                // folded in before it is cleared and replaced by this batch.
                if (_pass > 0)
                {
                    this.AddToCharts(values);
                }
                this.DynSpecControl.ClearSpectrumPoints();
                this.DynSpecControl.AddSpecPoints(values);
                _pass++;
            }
            else
            {
                if (!containsLast)
                {
                    this.DynSpecControl.AddSpecPoints(values);
                }
                else
                {
                    _incorrectLast = true;
                    var firstPart = values.TakeWhile(sp => sp.CurFrq - _radioParams.MinFreq > 1).ToArray();
                    var secondPart = values.Skip(firstPart.Length).ToArray();
                }
            }
            _last = values.LastOrDefault();
        }

        internal void ShowMax(bool check)
        {
            this.DynSpecControl.ShowMax(check);
        }

        internal void ShowMean(bool check)
        {
            this.DynSpecControl.ShowMean(check);
        }

        private bool _incorrectLast = false;
        private int _pass = 0;
        private ModemSpectrum _last = null;
        /// <summary>
        /// Returns true once after _incorrectLast is set, clearing the flag. Otherwise it is true
        /// when the last stored point has reached MaxFreq, and false while no point or params
        /// exist.
        /// </summary>
        private bool LastFreq()
        {
            if (_incorrectLast)
            {
                _incorrectLast = false;
                return true;
            }
            return _last != null && _radioParams != null && _last.CurFrq >= _radioParams.MaxFreq;
        }

        private ModemSpectrumParams _radioParams = null;

        /// <summary>
        /// The saved title is always the literal text. The date argument becomes EndDate, and the
        /// start date comes from the control. ToArray copies the lists, but the ModemSpectrum items
        /// inside are shared.
        /// </summary>
        public override SpectrumInfoBase GetSpectrumToSave(IReceiverSpectrumInfo staticInfo, DateTime date, string title = "Radio spectrum")
        {
            return new ReceiverRadioSpectrum()
            {
                title = "Radio spectrum",
                date = this.DynSpecControl.StartDate,
                EndDate = date,
                Spectrums = this.DynSpecControl.SpectrumData.Cast<ModemSpectrum>().ToArray(),
                MaxSpectrum = this._maxSpectrum.Cast<ModemSpectrum>().ToArray(),
                MeanSpectrum = this._meanSpectrum.Cast<ModemSpectrum>().ToArray(),
                Settings = this._radioParams
            };
        }

        public override SpectrumInfoBase LoadSpectrumFromFile(string filePath)
        {
            // Returns null unless the file deserialises to a ReceiverRadioSpectrum. A non-empty
            // LastSpectrum replaces Spectrums.
            var result = ConvertUtils.JsonDeserializeFromFile(typeof(ReceiverRadioSpectrum), filePath) as ReceiverRadioSpectrum;
            if (result == null)
            {
                return null;
            }
            if (result != null && result.LastSpectrum != null && result.LastSpectrum.Length > 0)
            {
                result.Spectrums = result.LastSpectrum;
            }
            return result;
        }

        public override async Task Complete()
        {
            // Finishes only after the block has been marked complete and has processed every
            // queued batch.
            await this.SpecAction.Completion;
        }
    }
}
