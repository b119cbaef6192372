/*
 * Collects spectrum points that arrive in batches, files them into one AntSpectra per antenna, and
 * moves each antenna's buffered points into the chart collections. Points enter through the
 * SpecAction block or a direct AddPointsDyn call, which picks the full-spectrum path
 * (AddOldPointsDyn) or the per-band path (AddNewPointsDyn, then AddBandPointsDyn) from the type of
 * the first element. Both paths run InitMax once until ResetMax or a new InitDyn clears _maxSet,
 * and then split the data by antenna count. InitDyn must run first, because the add paths use
 * _antSpecs and _spectrumParams. Statistics updates and saving or loading a ReceiverSpectrum work
 * on the same per-antenna data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using GnssSpectraData;
using SpectraInterfaces;
using Utilities;

namespace GnssSpectraControls
{
    // Модель, поддерживающая динамическое обновление
    public class DynSpectraModelBase : SpectraViewModel, IDynSpectraInterface
    {
        // Максимальные значения инициализированы
        private bool _maxSet = false;
        /// <summary>
        /// Set by InitDyn and shared by every add path: InitMax and the add methods read LastNum,
        /// and AddAllNewBandsDyn writes it, so any points that arrive before InitDyn would
        /// dereference null.
        /// </summary>
        private ISpectrumParams _spectrumParams;
        // Количество антенн
        public int AntCount { get { return _antSpecs.Length; } }
        // Спектры по всем антеннам
        protected AntSpectra[] _antSpecs = new AntSpectra[0];
        // Условия приёма спектра(количество усреднений, шаг)
        protected SpectrumCondition _conditions = new SpectrumCondition();
        // Точки спектров для обновления
        public ITargetBlock<ISpectrumValue[]> SpecAction { get; set; }
        /// <summary>
        /// Defaults to true, and the setter raises the property change even when the value is the
        /// same.
        /// </summary>
        private bool _isAvail = true;
        // Доступно ли обновление графика
        public bool IsAvail { get { return _isAvail; } set { _isAvail = value; RaisePropertyChanged("IsAvail"); } }

        // Сбрасывает максимальные значения
        public void ResetMax()
        {
            // The next batch through AddOldPointsDyn or AddBandPointsDyn reruns InitMax before it
            // adds any points.
            _maxSet = false;
        }

        // Инициализация модели
        public virtual void InitDyn(ISpectrumParams spectrumParams, int nAver)
        {
            _spectrumParams = spectrumParams;
            _conditions._n_aver = nAver;
            _maxSet = false;
            // A new block takes this spectrum's points (SpecAction).
            InitTargetBlock();
            // One AntSpectra is built per entry of BandsFreqs, so AntCount equals the length of
            // that list, and the cast expects a concrete SpectrumParams.
            var ls = new List<AntSpectra>();
            foreach (var f in (spectrumParams as SpectrumParams).BandsFreqs)
            {
                var ant = new AntSpectrumParams { MinFreq = f.MinFreq, Bands = f.Bands };
                // When FreqSteps is absent, AntSpectrumParams keeps its own default for it.
                if (f.FreqSteps != null) { ant.FreqSteps = f.FreqSteps; }
                var antSpec = new AntSpectra();
                antSpec.InitDyn(ant);
                ls.Add(antSpec);
            }
            _antSpecs = ls.ToArray();
        }

        /// <summary>
        /// Cuts each antenna down to the bands listed in bandsToCollect. Unlike the other overload,
        /// it leaves _conditions, _maxSet and SpecAction as they were.
        /// </summary>
        public virtual void InitDyn(ISpectrumParams spectrumParams, string[] bandsToCollect, int nAver)
        {
            _spectrumParams = spectrumParams;
            var ls = new List<AntSpectra>();
            foreach (var f in (spectrumParams as SpectrumParams).BandsFreqs)
            {
                var freqs = new List<double>();
                var steps = new List<double>();
                foreach (var band in bandsToCollect)
                {
                    // For example, with Bands {"L1","L2"} and bandsToCollect {"L2","L5"}, L2 gives
                    // index 1 and adds MinFreq[1], while L5 gives -1 and adds nothing, so Bands
                    // gets two names but MinFreq holds one value.
                    var num = Array.IndexOf(f.Bands, band);
                    // A band is added only when it is found and its index is below the array length,
                    // so freqs and steps can come out shorter than bandsToCollect and no longer line
                    // up with it.
                    if (num >= 0 && f.MinFreq.Length > num) { freqs.Add(f.MinFreq[num]);}
                    // When the source has no FreqSteps, steps stays empty and an empty array is
                    // stored.
                    if (num >= 0 && f.FreqSteps != null && f.FreqSteps.Length > num) { steps.Add(f.FreqSteps[num]); }
                }
                var ant = new AntSpectrumParams { MinFreq = freqs.ToArray(), FreqSteps = steps.ToArray(), Bands = bandsToCollect };
                var antSpec = new AntSpectra();
                antSpec.InitDyn(ant);
                ls.Add(antSpec);
            }
            _antSpecs = ls.ToArray();
        }

        // Инициализация блока обновления
        public void InitTargetBlock()
        {
            // With default options an ActionBlock handles one array at a time, so calls made
            // through SpecAction never overlap each other, although direct calls to the Add
            // methods can still run alongside them.
            SpecAction = new ActionBlock<ISpectrumValue[]>(x => { AddPointsDyn(x); });
        }

        // Инициализация максимальных значений для полного спектра
        public virtual bool InitMax(SpectrumValue[] value)
        {
            // Each antenna's bands are prepared for LastNum, and the SetMax hook runs once per
            // antenna. This overload always returns true, so _maxSet is set after the first batch.
            foreach (var antSpec in _antSpecs)
            {
                antSpec.InitBands(_spectrumParams.LastNum);
                SetMax();
            }
            return true;
        }

        // Инициализация максимальных значений и АРУ для спектра одной частоты
        public  virtual bool InitMax(BandSpectrumValue[] value)
        {
            foreach (var antSpec in _antSpecs)
            {
                antSpec.InitBand(_spectrumParams.LastNum, value[0].Band);
                // When LastNum is 0, only the first antenna gets InitBand before false is
                // returned, so _maxSet stays false and AddBandPointsDyn drops the batch and
                // retries on the next one.
                if (_spectrumParams.LastNum == 0) { return false; }
                // Only value[0] is used, so this relies on callers having rejected empty arrays.
                SetMaxBand(value[0]);
            }
            return true;
        }

        // Добавление полного спектра при одной антенне
        public virtual void AddSingleAnt(SpectrumValue[] value)
        {
            // With one antenna, each point's full arrays go to antenna 0 unsplit, and its buffers
            // are then pushed to the chart.
            _antSpecs[0].AddPointsDyn(value, _spectrumParams.LastNum);
            AddPointsToControl(_antSpecs[0]);
        }

        // Добавление спектра одной частоты при одной антенне
        public virtual bool AddSingleAnt(BandSpectrumValue[] value)
        {
            if (value == null || value.Count() == 0) { return false; }
            // This only buffers the points. The chart push follows in the DynSpectraViewModelBase
            // override, which acts only when this returns true.
            _antSpecs[0].AddPointsDyn(value, value[0].Band);
            return true;
        }

        // Добавление полного спектра при нескольких антеннах
        public virtual void AddMultiAnt(SpectrumValue[] value)
        {
            foreach (var point in value)
            {
                // Each point's MinAgc, MaxAgc and Spect arrays hold all antennas back to back in
                // _antSpecs order, and num is the offset where the current antenna starts. For
                // example, with band counts 3 and 2, antenna 0 takes elements 0–2 and antenna 1
                // takes elements 3–4.
                var num = 0;
                var n = 0;
                foreach (var ant in _antSpecs)
                {
                    var count = ant.SpectrumBands.Count();
                    var antValue = new SpectrumValue
                    {
                        Num = point.Num,
                        MinAgc = point.MinAgc.Skip(num).Take(count).ToArray(),
                        MaxAgc = point.MaxAgc.Skip(num).Take(count).ToArray(),
                        Spect = point.Spect.Skip(num).Take(count).ToArray()
                    };
                    ant.AddPointsDyn(new[] { antValue }, _spectrumParams.LastNum);
                    // The chart is updated once per point per antenna, not once per batch.
                    AddPointsToControl(ant);
                    n++; num += count;
                }
            }
        }

        // Добавление новых точек
        public virtual void AddPointsDyn(ISpectrumValue[] value)
        {
            if (value == null || value.Count() == 0) { return; }
            // The path is chosen from the first element alone. In a mixed array, Cast throws
            // InvalidCastException when it reaches an element of the other type.
            if (value[0] is BandSpectrumValue)
            {
                AddNewPointsDyn(value.Cast<BandSpectrumValue>().ToArray());
                return;
            }
            AddOldPointsDyn(value.Cast<SpectrumValue>().ToArray());
        }

        // Добавление точек полного спектра
        public virtual Task AddOldPointsDyn(SpectrumValue[] value)
        {
            // All work is done synchronously, and every exit returns the same completed task.
            var emptyTask = Task.FromResult<object>(null);
            if (value == null || value.Count() == 0) { return emptyTask; }
            // A false result from InitMax leaves the flag clear, so the batch is dropped and
            // initialization is tried again on the next batch.
            if (!_maxSet) { _maxSet = InitMax(value); if (!_maxSet) return emptyTask; }
            if (_antSpecs.Count() == 1)
                AddSingleAnt(value);
            else 
                AddMultiAnt(value);
            return emptyTask;
        }

        // Добавление точек полного спектра все литерные частоты
        public virtual void AddAllNewBandsDyn(BandSpectrumValue[] value)
        {
            var emptyTask = Task.FromResult<object>(null);
            if (value == null || value.Count() == 0) { return; }
            // Groups keep the order in which each band first appears. Each group clears _maxSet so
            // that its own maxima are set up again.
            var spectrums = value.GroupBy(m => m.Band);
            var count = spectrums.Count();
            foreach (var specPoints in spectrums)
            {
                _maxSet = false;
                // LastNum is written on the shared params and keeps that value after this method.
                // For example, a group of 5 points gives 4, so the single-point InitBand branch
                // applies only to a group of one.
                _spectrumParams.LastNum = specPoints.Count() - 1;
                AddNewPointsDyn(specPoints.ToArray());
            }
            // Only antenna 0 is pushed to the chart, and only after all groups have been added.
            AddPointsToControl(_antSpecs[0]);
        }

        // Добавление точек спектра одной частоты
        public virtual void AddNewPointsDyn(BandSpectrumValue[] value)
        {
            var emptyTask = Task.FromResult<object>(null);
            if (value == null || value.Count() == 0) { return; }
            // A single point while LastNum is 0 only registers the band on every antenna. Nothing
            // is added and the maxima are left alone.
            if (value.Count() == 1 && _spectrumParams.LastNum == 0)
            {
                foreach (var ant in _antSpecs)
                {
                    ant.InitBand(_spectrumParams.LastNum, value[0].Band);
                }
                return;
            }
            AddBandPointsDyn(value);
        }

        // Добавление точек спектра одной частоты
        public virtual Task AddBandPointsDyn(BandSpectrumValue[] value)
        {
            var emptyTask = Task.FromResult<object>(null);
            if (value == null || value.Count() == 0) { return emptyTask; }
            // Works like the full-spectrum path, but uses the per-band InitMax.
            if (!_maxSet) { _maxSet = InitMax(value); if (!_maxSet) return emptyTask; }
            if (_antSpecs.Count() == 1)
                AddSingleAnt(value);
            else
            {
                AddMultiAnt(value);
            }
            return emptyTask;

        }
        // Установка максимумов
        protected virtual void SetMax()
        {
        }
        // Установка максимумов
        protected virtual void SetMaxBand(BandSpectrumValue value)
        {
        }

        // Добавление спектра на график
        protected virtual void AddPointsToControl(AntSpectra antSpec)
        {
            // Buffered points are moved into the chart collections and their buffers are emptied,
            // so each point is shown once, and wide ranges go the same way when there are any.
            AddPointsToAntSpec(antSpec.SpectrumData, antSpec.TmpPoints);
            if (antSpec.TmpPointsToPaste != null)
            {
                AddWideRangesToAntSpec(antSpec.SpectrumData, antSpec.TmpPointsToPaste);
            }
        }

        // Добавление спектра на график
        private void AddPointsToAntSpec(SpectrumDataWrapper[] spectrumData, List<SpectrumPoint>[] tmpPoints)
        {
            for (var i = 0; i < spectrumData.Length; i++)
            {
                // Filt picks the adjusted or the raw collection. tmpPoints is read at the same
                // index as spectrumData, so the two must line up band for band.
                if (Filt)
                    AddBandPointsToAntSpec(spectrumData[i].SpectrumAjmPoints, tmpPoints[i]);
                else
                    AddBandPointsToAntSpec(spectrumData[i].SpectrumPoints, tmpPoints[i]);
            }
            
        }

        // Добавление спектра одной частоты на график
        private void AddBandPointsToAntSpec(SmartCollection<SpectrumPoint> spectrumPoints, List<SpectrumPoint> tmpPoints)
        {
            spectrumPoints.AddRange(tmpPoints);
            // Clearing after the copy keeps the next call from adding the same points again.
            tmpPoints.Clear();
        }

        // Добавляем широкие диапазоны на один спектр
        public void AddWideRangesToAntSpec(SpectrumDataWrapper[] spectrumData, Dictionary<string, List<SpectrumPoint>> tmpPointsToPaste)
        {
            // Each key is matched to the first band in spectrumData that has that name. The points
            // of a key with no matching band are neither copied nor cleared.
            if (tmpPointsToPaste.Count == 0) { return; }
            foreach (var item in tmpPointsToPaste)
            {
                var num = 0;
                foreach(var s in spectrumData)
                    if (s.Band == item.Key)
                    {
                        AddWideRange(spectrumData, num, item.Value);
                        break;
                    }
                    else
                        num++;
            }
        }

        // Добавляем широкие диапазоны
        private void AddWideRange(SpectrumDataWrapper[] spectrumData, int index, List<SpectrumPoint> tmpPoints)
        {
            spectrumData[index].SpectrumWidePoints.AddRange(tmpPoints);
            tmpPoints.Clear();
        }

        // Обновление статистики
        public void StatisticUpdate(SpectrumStatistic[][] statistic)
        {
            // An antenna is updated only when it has an entry and that entry's length equals its
            // band count, and all others are skipped. For example, with 2 antennas and a statistic
            // array of length 1, only antenna 0 changes.
            for (var n = 0; n < _antSpecs.Length; n++)
            {
                if (statistic.Length > n && _antSpecs[n].SpectrumData.Count() == statistic[n].Count())
                {
                    for (var m = 0; m < _antSpecs[n].SpectrumData.Length; m++)
                    {
                        _antSpecs[n].SpectrumData[m].Statistic = statistic[n][m];
                        // Runs for each band right after its Statistic is assigned.
                        _antSpecs[n].SpectrumData[m].SetAverageSummary();
                    }
                }
            }
        }

        // Получение данных спектра для сохранения
        public override SpectrumInfoBase GetSpectrumToSave(IReceiverSpectrumInfo staticInfo, DateTime date, string title = "GNSS Spectrum")
        {
            // The `as` cast leaves receiver_info null when staticInfo is not a
            // ReceiverSpectrumInfoBase.
            var spectrum = new ReceiverSpectrum
                {
                    title = title,
                    date = date,
                    receiver_info = staticInfo as ReceiverSpectrumInfoBase
                };
            spectrum.conditions = _conditions;
            // With one antenna the data goes into Spectrums, and with several it goes into
            // AntSpectra as one array per antenna. The other field is left unset.
            if (_antSpecs.Length == 1)
                spectrum.Spectrums = _antSpecs[0].SpectrumData;
            else
                spectrum.AntSpectra = _antSpecs.Select(a => a.SpectrumData).ToArray();
            return spectrum;
        }

        // Загрузка данных спектра из сохранения
        public override SpectrumInfoBase LoadSpectrumFromFile(string filePath)
        {
            var newSpectrum = ConvertUtils.JsonDeserializeFromFile(typeof(ReceiverSpectrum), filePath) as ReceiverSpectrum;
            // When reading fails or the object is not a ReceiverSpectrum, the model is left
            // untouched.
            if (newSpectrum == null) { return null; }
            // Only the receiver info and date are copied into the model, and the spectrum data is
            // just returned to the caller.
            ReceiverInfo = newSpectrum.receiver_info;
            Date = newSpectrum.date;
            return newSpectrum;
        }

        public void InitParamsDyn(ISpectrumParams spectrumParams)
        {
        }
    }
}
