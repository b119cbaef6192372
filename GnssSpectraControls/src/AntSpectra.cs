/*
 * Keeps the spectrum chart data of one antenna as one wrapper and one pending point list per
 * distinct band. InitDyn or InitData rebuilds these from received parameters, copying each band's
 * minimum frequency and frequency step by index, and bands listed again after the distinct ones
 * get extra point lists keyed by band. InitBands and InitBand then set each wrapper's LastNum, and
 * the AddPointsDyn overloads append incoming values to the pending lists, padding gaps with NaN
 * points. InitDyn has to run first, since InitBands and the full-spectrum AddPointsDyn read the
 * parameters that only it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GnssSpectraData;

namespace GnssSpectraControls
{
 
    /// <summary>
    /// для хранения спектральных данных антенны
    /// </summary>
    public class AntSpectra
    {
        public List<SpectrumPoint>[] TmpPoints { get; private set; } //список точек каждого графика спектра 
        public Dictionary<string, List<SpectrumPoint>> TmpPointsToPaste { get; private set; } //список точек для выноса в днище
                                                                                              /// <summary>
                                                                                              /// массив графиков спектра
                                                                                              /// </summary>
        public SpectrumDataWrapper[] SpectrumData { get; private set; }
        AntSpectrumParams _spectrumParams;

        public string[] SpectrumBands { get; set; } // хранит имя полосы каждого графика в ряду SpectrumData
                                                    /// <summary>
                                                    /// Метод, выполняемый после приема команды eqmAntSpectrumParamsDyn,
                                                    /// задает параметры спектра и аттрибут графика: мин. частота и шаг частоты
                                                    /// </summary>
                                                    /// <param name="spectrumParams">принятые спектральные параметры</param>
        internal void InitDyn(AntSpectrumParams spectrumParams)
        {
            if (spectrumParams == null) return;

            _spectrumParams = spectrumParams;

            // Index i of SpectrumBands is paired with index i of MinFreq, FreqSteps and each
            // value's Spect, so the received Bands are expected to list every distinct band first,
            // with repeats only after them; for example, Bands [A, B, A] gives charts A and B plus
            // one repeat, A.
            SpectrumBands = spectrumParams.Bands.Distinct().ToArray();

            SpectrumData = SpectrumBands.Select(band => new SpectrumDataWrapper(band)).ToArray();
            TmpPoints = new List<SpectrumPoint>[SpectrumData.Length];

            for (int i = 0; i < SpectrumData.Length; i++)
            {
                TmpPoints[i] = new List<SpectrumPoint>();
                SpectrumData[i].MinFreqRaw = spectrumParams.MinFreq[i];
                // A missing or shorter FreqSteps array leaves the step of the remaining charts at
                // whatever the new wrapper already holds.
                if (spectrumParams.FreqSteps != null && spectrumParams.FreqSteps.Length > i)
                {
                    SpectrumData[i].FreqStepRaw = spectrumParams.FreqSteps[i];
                }
            }
            // With no repeated band, TmpPointsToPaste is not replaced and keeps its earlier
            // contents, or stays null if it was never created.
            if ((spectrumParams.Bands.Length - SpectrumData.Length) == 0) return;

            TmpPointsToPaste = new Dictionary<string, List<SpectrumPoint>>();

            for (int i = SpectrumData.Length; i < spectrumParams.Bands.Length; i++)
            {
                string band = spectrumParams.Bands[i];
                // A band repeated more than once still gets only one list.
                if (!TmpPointsToPaste.Keys.Contains(band))
                    TmpPointsToPaste.Add(band, new List<SpectrumPoint>());
            }
        }

        /// <summary>
        /// Метод, выполняемый после приема команды eqmAntSpectrumParams,
        /// задает параметры спектра и аттрибут графика: мин. частота и шаг частоты
        /// </summary>
        /// <param name="spectrumParams">принятые спектральные параметры</param>
        internal void InitData(AntSpectrumParams spectrumParams)
        {
            // Same rebuild as InitDyn, but with no null check and without storing the parameters,
            // so _spectrumParams still holds the ones from the last InitDyn call.
            SpectrumBands = spectrumParams.Bands.Distinct().ToArray();
            SpectrumData = SpectrumBands.Select(band => new SpectrumDataWrapper(band)).ToArray();
            TmpPoints = new List<SpectrumPoint>[SpectrumData.Length];

            for (int i = 0; i < SpectrumData.Length; i++)
            {
                TmpPoints[i] = new List<SpectrumPoint>();
                SpectrumData[i].MinFreqRaw = spectrumParams.MinFreq[i];
                if (spectrumParams.FreqSteps != null && spectrumParams.FreqSteps.Length > i)
                    SpectrumData[i].FreqStepRaw = spectrumParams.FreqSteps[i];
            }

            if ((spectrumParams.Bands.Length - SpectrumData.Length) == 0) return;

            TmpPointsToPaste = new Dictionary<string, List<SpectrumPoint>>();

            for (int i = SpectrumData.Length; i < spectrumParams.Bands.Length; i++)
            {
                string band = spectrumParams.Bands[i];
                if (!TmpPointsToPaste.Keys.Contains(band))
                    TmpPointsToPaste.Add(band, new List<SpectrumPoint>());
            }
        }

        internal void InitBands(int lastNum)
        {
            for (int i = 0; i < SpectrumData.Length; i++)
            {
                SpectrumData[i].MinFreqRaw = _spectrumParams.MinFreq[i];
                SpectrumData[i].LastNum = lastNum;
                if (_spectrumParams.FreqSteps != null && _spectrumParams.FreqSteps.Length > i)
                    SpectrumData[i].FreqStepRaw = _spectrumParams.FreqSteps[i];
            }

            // Only wrappers whose band has a paste list get twice lastNum: with Bands [A, B, A]
            // and lastNum 100, A's wrapper gets LastNum 200 and B's gets 100, matching the paste
            // points that AddPointsDyn numbers from lastNum upward.
            if (SpectrumData.Length < _spectrumParams.Bands.Length)
            {
                foreach (var spectrumDataWrapper in TmpPointsToPaste.Keys.SelectMany(band => SpectrumData.Where(spectrumDataWrapper => spectrumDataWrapper.Band == band)))
                    spectrumDataWrapper.LastNum = lastNum * 2;
            }
        }

        internal void InitBand(int lastNum, string band)
        {
            var sp = SpectrumData.FirstOrDefault(s => s.Band == band);
            if (sp != null)
            {
                sp.LastNum = lastNum;
                // A count of zero marks the band's chart as not available; a band with no wrapper
                // is ignored.
                sp.NotAvailable = lastNum == 0;
            }
        }

        internal void AddPointsDyn(SpectrumValue[] value, int lastNum)
        {
            if (value == null || value.Count() == 0) return;

            // Only the first chart's stored and pending counts are read, since every chart
            // receives a point for each value in this method.
            var dataCount = SpectrumData[0].SpectrumPoints.Count;
            foreach (var val in value)
            {
                // Pads every chart with NaN points until the next free position reaches val.Num;
                // with 10 stored and 2 pending points, val.Num 14 adds two NaN points, both
                // numbered 14, before the real point, while a Num at or below the position adds no
                // padding.
                while (val != null && val.Num > dataCount + TmpPoints[0].Count)
                {
                    for (int i = 0; i < SpectrumData.Length; i++)
                    {
                        TmpPoints[i].Add(new SpectrumPoint
                        {
                            Number = (int)val.Num,
                            Spec = Double.NaN,
                            AgcMin = Double.NaN,
                            AgcMax = Double.NaN
                        });
                    }
                }
                for (int i = 0; i < SpectrumData.Length; i++)
                {
                    // Chart i takes Spect[i], and an empty MinAgc or MaxAgc array gives NaN for
                    // that limit.
                    if (val != null) TmpPoints[i].Add(new SpectrumPoint
                    {
                        Number = (int)val.Num,
                        Spec = val.Spect[i],
                        AgcMin = val.MinAgc.Length != 0 ? val.MinAgc[i] : Double.NaN,
                        AgcMax = val.MaxAgc.Length != 0 ? val.MaxAgc[i] : Double.NaN
                    });
                }
                // Values past the distinct bands go to the repeat lists in the dictionary's
                // enumeration order, starting at Spect index SpectrumData.Length, and are numbered
                // val.Num + lastNum; with lastNum 100, value 5 of a repeat becomes point 105.
                if (SpectrumData.Length < _spectrumParams.Bands.Length && val != null)
                {
                    int count = SpectrumData.Length;
                    foreach (var kvp in TmpPointsToPaste)
                    {
                        kvp.Value.Add(new SpectrumPoint
                        {
                            Number = val.Num + lastNum,
                            Spec = val.Spect[count],
                            AgcMin = val.MinAgc.Length != 0 ? val.MinAgc[count] : Double.NaN,
                            AgcMax = val.MaxAgc.Length != 0 ? val.MaxAgc[count] : Double.NaN
                        });
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Метод, выполняемый после приема команды eqmAntBandSpectrumDyn
        /// </summary>
        /// <param name="value">Данные спектра и аттрибуты графика</param>
        internal void AddPointsDyn(BandSpectrumValue[] value, string band)
        {
            if (value == null || value.Count() == 0) return;
            // The band's position in SpectrumBands selects its pending list, and each value
            // contributes only its first Spect, MinAgc and MaxAgc entry.
            int bandInd = System.Array.IndexOf(SpectrumBands, band);
            if (TmpPoints.Length < bandInd + 1) return;
            foreach (var val in value)
            {
                if (val != null)
                    try
                    {
                        // Any exception while building or adding the point, such as an empty Spect
                        // or a band absent from SpectrumBands, drops that value and the loop moves
                        // on to the next one.
                        TmpPoints[bandInd].Add(new SpectrumPoint
                        {
                            Number = (int)val.Num,
                            Spec = val.Spect[0],
                            AgcMin = val.MinAgc.Length != 0 ? val.MinAgc[0] : Double.NaN,
                            AgcMax = val.MaxAgc != null && val.MaxAgc.Length != 0 ? val.MaxAgc[0] : Double.NaN
                        });
                    }
                    catch (Exception)
                    {
                    }


            }

        }
    }
}
