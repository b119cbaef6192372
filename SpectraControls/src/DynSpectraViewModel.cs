/*
 * Loads full receiver spectra from JSON and turns each epoch's satellite tracking data into
 * per-band signal summaries on an antenna's spectrum bands. EpochUpdate first runs GetSignalInfo
 * for GPS, GLONASS, Galileo and BeiDou, which groups signal-to-noise values by signal slot and
 * writes a summary onto every band whose name starts with that system's prefix. It then runs
 * GetWideSignalInfo, which adds up the satellite counts already written on narrower bands into
 * each complex band, so it must run after the per-system pass. The devices and conditions given to
 * InitAdditional are kept and attached to the receiver info when a spectrum is saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gnss;
using GnssSpectraData;
using GnssSpectraControls;
using DorvoTor;
using SpectraInterfaces;
using Utilities;
namespace SpectraControls
{
	public class DynSpectraViewModel : DynSpectraViewModelStatusable, IDynSpectraInterface
	{
		private Device[] _devices;
		/// <summary>
		/// Null when the control does not implement ISpectrumDynControl, and InitAdditional needs
		/// it to be non-null.
		/// </summary>
		public ISpectrumDynControl FullDynSpecControl => SpecContol as ISpectrumDynControl;
		public override void LoadFromFile(string filePath)
		{
			// Null when the file could not be read (the error is already reported) or holds no
			// ReceiverSpectrumFull; the current state is then left as it is.
			ReceiverSpectrumFull receiverSpectrumFull = this.LoadFullSpectrumFromFile(filePath);
			if (receiverSpectrumFull == null)
			{
				return;
			}
			base.ReceiverInfo = receiverSpectrumFull.receiver_info;
			base.Date = receiverSpectrumFull.date;
			base.CompeteLoading(receiverSpectrumFull, filePath);
		}
		private ReceiverSpectrumFull LoadFullSpectrumFromFile(string filePath)
		{
			return this.DeserializeReceiverSpectrumsJson(filePath) as ReceiverSpectrumFull;
		}
		protected override ReceiverSpectrum DeserializeReceiverSpectrumsJson(string filePath)
		{
			ReceiverSpectrum result;
			try
			{
				// Reads the file as ReceiverSpectrumFull instead of the plain ReceiverSpectrum the
				// base reads. On failure, SetMessage(ex) ends the status activity as an error and
				// null is returned.
				result = (ConvertUtils.JsonDeserializeFromFile(typeof(ReceiverSpectrumFull), filePath) as ReceiverSpectrumFull);
			}
			catch (Exception ex)
			{
				this.SetMessage(ex);
				result = null;
			}
			return result;
		}
		/// <summary>
		/// The control is set up first, and the conditions and devices are then kept for
		/// GetSpectrumToSave.
		/// </summary>
		public void InitAdditional(SpectrumCondition conditions, Device[] devices, DateTime date, string title = "GNSS Spectrum")
		{
			this.FullDynSpecControl.InitAdditional(conditions, devices, date, title);
			base._conditions = conditions;
			this._devices = devices;
		}
		public override SpectrumInfoBase GetSpectrumToSave(IReceiverSpectrumInfo staticInfo, DateTime date, string title = "GNSS Spectrum")
		{
			ReceiverSpectrum receiverSpectrum = base.GetSpectrumToSave(staticInfo, date, title) as ReceiverSpectrum;
			// Devices are attached only when the info is a ReceiverSpectrumInfo; any other info
			// type leaves receiver_info as the base set it.
			if (staticInfo is ReceiverSpectrumInfo)
			{
				((ReceiverSpectrumInfo)staticInfo).devices = this._devices;
				receiverSpectrum.receiver_info = staticInfo;
			}
			return receiverSpectrum;
		}
		public void SetDate(DateTime date)
		{
			// When the control is not a dynamic one, the date is not passed on.
			if (this.SpecContol is ISpectrumDynControl)
			{
				((ISpectrumDynControl)this.SpecContol).SetDate(date);
			}
		}
		/// <summary>
		/// Returns null when the band is none of the W1, W2 or W3 bands, and the caller stops on
		/// that. The query is lazy, so it reads the bands' summaries only when it is enumerated.
		/// </summary>
		private IEnumerable<SpectrumData> GetWideBands(SpectrumData[] specData, string band)
		{
			IEnumerable<SpectrumData> result = null;
			if (SpectrumData.W1(band))
			{
				result = from sp in specData
				where SpectrumData.InW1Band(sp.BandToLower)
				select sp;
			}
			else if (SpectrumData.W2(band))
			{
				result = from sp in specData
				where SpectrumData.InW2Band(sp.BandToLower)
				select sp;
			}
			else if (SpectrumData.W3(band))
			{
				result = from sp in specData
				where SpectrumData.InW3Band(sp.BandToLower)
				select sp;
			}
			return result;
		}
		/// <summary>
		/// Gives lowercase prefixes that are compared case-insensitively with StartsWith. An
		/// unmapped system gives the empty string, which would match every band.
		/// </summary>
		private string GetBand(SatSystem sys)
		{
			switch (sys)
			{
			case SatSystem.GPS:
				return "gps";
			case SatSystem.GLO:
				return "gl";
			case SatSystem.GAL:
				return "gal";
			case SatSystem.BDS:
				return "bei";
			case SatSystem.LBAND:
				return "lband";
			default:
				return string.Empty;
			}
		}
		/// <summary>
		/// Each list holds one signal slot: list for Sn1 (C/A), list2 for Sn2 (P), list4 for Sn3,
		/// list3 for Sn4 and list5 for Sn5. A band in slot k therefore reads Sn(k+1). For example,
		/// slot 3 uses list3, which holds Sn4.
		/// </summary>
		private void GetSignalInfo(IEnumerable<SatInfo> satStatuses, SatSystem sys, int ant)
		{
			List<SignalInfo> list = new List<SignalInfo>();
			List<SignalInfo> list2 = new List<SignalInfo>();
			List<SignalInfo> list3 = new List<SignalInfo>();
			List<SignalInfo> list4 = new List<SignalInfo>();
			List<SignalInfo> list5 = new List<SignalInfo>();
			foreach (SatInfo current in satStatuses)
			{
				// A satellite with no elevation is skipped completely, and any value equal to the
				// no-data sentinel is dropped on its own.
				if (current.Elev != TelnerenMessageBin.NoSByteDataVal)
				{
					if (current.Sn1 != TelnerenMessageBin.NoDataByteVal)
					{
						list.Add(new SignalInfo(current.Sn1, current.Elev, sys, SignalCode.ca));
					}
					if (current.Sn2 != TelnerenMessageBin.NoDataByteVal)
					{
						list2.Add(new SignalInfo(current.Sn2, current.Elev, sys, SignalCode.p));
					}
					if (current.Sn3 != TelnerenMessageBin.NoDataByteVal)
					{
						list4.Add(new SignalInfo(current.Sn3, current.Elev, sys, SignalCode.p));
					}
					if (current.Sn4 != TelnerenMessageBin.NoDataByteVal)
					{
						list3.Add(new SignalInfo(current.Sn4, current.Elev, sys, SignalCode.ca));
					}
					if (current.Sn5 != TelnerenMessageBin.NoDataByteVal)
					{
						list5.Add(new SignalInfo(current.Sn5, current.Elev, sys, SignalCode.ca));
					}
				}
			}
			string band = this.GetBand(sys);
			SpectrumSummary spectrumSummary = new SpectrumSummary();
			EpochSignalSummary epochSignalSummary = new EpochSignalSummary();
			EpochSignalSummary epochSignalSummary2 = new EpochSignalSummary();
			EpochSignalSummary epochSignalSummary3 = new EpochSignalSummary();
			// An antenna index that has no spectra ends the call quietly, after the lists are
			// already built.
			if (base._antSpecs.Length <= ant)
			{
				return;
			}
			// ToList takes a snapshot of the matching bands before their Summary is replaced.
			foreach (SpectrumDataWrapper current in (from d in base._antSpecs[ant].SpectrumData
			where d.BandToLower.StartsWith(band, true, CultureInfo.InvariantCulture)
			select d).ToList<SpectrumDataWrapper>())
			{
				// These come back null when their list is empty, which is why the assignments
				// below use ?? new EpochSignalSummary().
				epochSignalSummary = DynSpectraViewModel.GetEpochSignalSummary(list);
				epochSignalSummary2 = DynSpectraViewModel.GetEpochSignalSummary(list2);
				int slotForBand = current.SlotForBand;
				// For a slot outside 0–4, epochSignalSummary3 keeps the value from the previous
				// band in this loop, or an empty summary for the first band.
				if (slotForBand != 0)
				{
					if (slotForBand != 1)
					{
						if (slotForBand != 2)
						{
							if (slotForBand == 3)
							{
								epochSignalSummary3 = DynSpectraViewModel.GetEpochSignalSummary(list3);
							}
							else if (slotForBand == 4)
							{
								epochSignalSummary3 = DynSpectraViewModel.GetEpochSignalSummary(list5);
							}
						}
						else
						{
							epochSignalSummary3 = DynSpectraViewModel.GetEpochSignalSummary(list4);
						}
					}
					else
					{
						epochSignalSummary3 = epochSignalSummary2;
					}
				}
				else
				{
					epochSignalSummary3 = epochSignalSummary;
				}
				// A two-signal band carries both the C/A (Sn1) and P (Sn2) summaries. Any other
				// band carries only the summary for its slot.
				if (current.Is2SignalBand)
				{
					spectrumSummary = new SpectrumSummary
					{
						signal_summary = (epochSignalSummary ?? new EpochSignalSummary()),
						signal_summary_p = (epochSignalSummary2 ?? new EpochSignalSummary())
					};
				}
				else
				{
					spectrumSummary = new SpectrumSummary
					{
						signal_summary = (epochSignalSummary3 ?? new EpochSignalSummary())
					};
				}
				current.CashEpochInfo();
				current.Summary = spectrumSummary;
			}
		}
		/// <summary>
		/// Order matters: GetWideSignalInfo reads the Summary values that the four GetSignalInfo
		/// calls have just written.
		/// </summary>
		public void EpochUpdate(AntSatellites sat, int ant = 0)
		{
			this.GetSignalInfo(sat.gps, SatSystem.GPS, ant);
			this.GetSignalInfo(sat.glo, SatSystem.GLO, ant);
			this.GetSignalInfo(sat.gal, SatSystem.GAL, ant);
			this.GetSignalInfo(sat.compass, SatSystem.BDS, ant);
			this.GetWideSignalInfo(ant);
		}
		/// <summary>
		/// Only sat_count is summed, and the averages stay at their defaults. For example, matching
		/// bands with 7 and 5 satellites give a complex band a sat_count of 12.
		/// </summary>
		private void GetWideSignalInfo(int ant)
		{
			SpectrumSummary spectrumSummary = new SpectrumSummary();
			if (base._antSpecs.Length <= ant)
			{
				return;
			}
			SpectrumDataWrapper[] spectrumData = base._antSpecs[ant].SpectrumData;
			foreach (SpectrumDataWrapper current in (from d in spectrumData
			where d.IsComplexBand
			select d).ToList<SpectrumDataWrapper>())
			{
				IEnumerable<SpectrumData> wideBands = this.GetWideBands(spectrumData, current.Band);
				if (wideBands == null)
				{
					// break, not continue, so the complex bands that remain in this epoch keep
					// their old summaries.
					break;
				}
				EpochSignalSummary epochSignalSummary = new EpochSignalSummary();
				foreach (SpectrumData current2 in from sp in wideBands
				where sp.Summary != null && sp.Summary.signal_summary != null
				select sp)
				{
					epochSignalSummary.sat_count += current2.Summary.signal_summary.sat_count;
				}
				spectrumSummary = new SpectrumSummary
				{
					signal_summary = (epochSignalSummary ?? new EpochSignalSummary())
				};
				current.CashEpochInfo();
				current.Summary = spectrumSummary;
			}
		}
		public void EpochUpdate(Dictionary<char, AntSatellites> mulltiSatellites)
		{
			// The antenna index is the position of each entry in the dictionary's enumeration
			// order, not its char key.
			int num = 0;
			foreach (AntSatellites sat in mulltiSatellites.Values)
			{
				this.EpochUpdate(sat, num);
				num++;
			}
		}
		/// <summary>
		/// Throws when the collection is null and returns null when it is empty. GetSnLoss is
		/// called on each signal before SnLoss is averaged. For example, Sn 40 and 44 with El 30
		/// and 50 give sat_count 2, av_sn 42 and av_el 40.
		/// </summary>
		private static EpochSignalSummary GetEpochSignalSummary(ICollection<SignalInfo> signals)
		{
			if (signals == null)
			{
				throw new ArgumentNullException("signals");
			}
			if (signals.Count == 0)
			{
				return null;
			}
			foreach (SignalInfo current in signals)
			{
				current.GetSnLoss();
			}
			return new EpochSignalSummary
			{
				sat_count = (double)signals.Count,
				av_sn = signals.Average((SignalInfo sn) => sn.Sn),
				av_el = signals.Average((SignalInfo sn) => sn.El),
				av_sn_loss = signals.Average((SignalInfo sn) => sn.SnLoss)
			};
		}
	}
}
