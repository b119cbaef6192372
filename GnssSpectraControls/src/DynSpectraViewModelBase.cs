/*
 * Sends the dynamic model's chart work to a dynamic chart control instead of writing into the
 * collections here. After the base InitDyn, each antenna's SpectrumData is registered with the
 * control under its index. The max hooks and chart pushes forward to the control, and the
 * single-antenna band path pushes after buffering. Complete sends the remaining buffered points
 * with the flag set to true, one antenna after another.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GnssSpectraData;
using SpectraInterfaces;

namespace GnssSpectraControls
{
    // Модель обновления отображения с поддержкой интерфейса динамического обновления
    public class DynSpectraViewModelBase : DynSpectraModelBase
    {
        // Управляющий элемент графика
        public ISpectrumDynBaseControl DynSpecControl { get { return SpecContol as ISpectrumDynBaseControl; } }
    
        // Инициализация модели
        public override void InitDyn(ISpectrumParams spectrumParams, int nAver)
        {
            base.InitDyn(spectrumParams, nAver);
            // m counts antennas from 0 in _antSpecs order, so the control gets the same index as
            // the model's arrays.
            var m = 0;
            foreach (var antSpec in _antSpecs)
            {
                DynSpecControl.InitDyn(antSpec.SpectrumData, nAver, m);
                m++;
            }
        }

        // Инициализация модели
        public override void InitDyn(ISpectrumParams spectrumParams, string[] bandsToCollect, int nAver)
        {
            base.InitDyn(spectrumParams, bandsToCollect, nAver);
            var m = 0;
            foreach (var antSpec in _antSpecs)
            {
                DynSpecControl.InitDyn(antSpec.SpectrumData, nAver, m);
                m++;
            }
        }

        // Установка максимумов
        protected override void SetMax()
        {
            // InitMax calls this once per antenna.
            DynSpecControl.SetMax();
        }

        // Установка максимума для спектра одной частоты
        protected override void SetMaxBand(BandSpectrumValue value)
        {
            // The control receives only the band name.
            DynSpecControl.SetMax(value.Band);
        }

        // Добавление спектра на график
        protected override void AddPointsToControl(AntSpectra antSpec)
        {
            // Passes false here, and Complete passes true.
            DynSpecControl.AddPointsDyn(antSpec.SpectrumData, antSpec.TmpPoints, false);
            if(antSpec.TmpPointsToPaste != null)
            {
                DynSpecControl.AddWideRanges(antSpec.SpectrumData, antSpec.TmpPointsToPaste);
            }
        }

        // Добавление спектра в одноантенной конфигурации
        public override bool AddSingleAnt(GnssSpectraData.BandSpectrumValue[] value)
        {
            // A null or empty value makes the base return false, and then nothing is sent to the
            // control.
            if (base.AddSingleAnt(value))
            {
                AddPointsToControl(_antSpecs[0]);
                return true;
            }
            return false;
        }

        // Завершение спектра
        public override async Task Complete()
        {
            if (_antSpecs.Count() == 1)
            {
                // An antenna is flushed only when its first band buffer holds points. Points
                // buffered in other bands while the first is empty are not sent here.
                if (_antSpecs[0].TmpPoints.Count() > 0 && _antSpecs[0].TmpPoints[0].Count() > 0)
                { await DynSpecControl.AddPointsDyn(_antSpecs[0].SpectrumData, _antSpecs[0].TmpPoints, true); }
            }
            else
                foreach (var antSpec in _antSpecs)
                {
                    if (antSpec.TmpPoints.Count() > 0 && antSpec.TmpPoints[0].Count() > 0)
                    { await DynSpecControl.AddPointsDyn(antSpec.SpectrumData, antSpec.TmpPoints, true); }
                }
        }

        // Получение данных спектра для сохранения
        public override SpectrumInfoBase GetSpectrumToSave(IReceiverSpectrumInfo staticInfo, DateTime date, string title = "GNSS Spectrum")
        {
            // Builds the same result as the base implementation: Spectrums for one antenna and
            // AntSpectra for several.
            var spectrum = new ReceiverSpectrum
            {
                title = title,
                date = date,
                receiver_info = staticInfo as ReceiverSpectrumInfoBase
            };
            spectrum.conditions = _conditions;
            if (_antSpecs.Length == 1)
                spectrum.Spectrums = _antSpecs[0].SpectrumData;
            else
                spectrum.AntSpectra = _antSpecs.Select(a => a.SpectrumData).ToArray();
            return spectrum;
        }

        public void InitParamtDyn(ISpectrumParams spectrumParams)
        {
        }
    }
}
