/*
 * Wraps the base view model's load, save, plot and clear operations with progress reporting on an
 * optional IActivityState, and skips every report when Status is null. A load reports Started,
 * sends any exception to FinishError and reports Finished through FileLoaded after the base has
 * handled the loaded spectrum. Save operations set a message before they start and Finished after
 * they end.
 */
using System;
using System.Threading.Tasks;
using GnssSpectraControls;
using GnssSpectraData;
using Utilities;
using SpectraInterfaces;
using LocalResources.Properties;
using NetInterfaces;
namespace SpectraControls
{
	public class DynSpectraViewModelStatusable : DynSpectraViewModelBase, IDynSpectraInterface, IStatusable
	{
		public IActivityState Status { get; set; }
		/// <summary>
		/// Ends the activity as an error with the exception's message.
		/// </summary>
		public void SetMessage(Exception ex)
		{
			if (this.Status != null)
			{
				this.Status.FinishError(ex.Message);
			}
		}
		/// <summary>
		/// SetMessage(string) and SetStatus both write Info, so each call replaces the last. After
		/// the two calls in LoadFromFile, Info holds the Started text.
		/// </summary>
		public void SetMessage(string message)
		{
			if (this.Status != null)
			{
				this.Status.Info = message;
			}
		}
		public void SetStatus(string status)
		{
			if (this.Status != null)
			{
				this.Status.Info = status;
			}
		}
		public void ClearStatuses()
		{
			if (this.Status != null)
			{
				this.Status.ClearAction();
				this.Status.Info = string.Empty;
			}
		}
		public override void LoadFromFile(string filePath)
		{
			this.SetMessage(Resources.LoadingFromCashString);
			this.SetStatus(EventCode.Started.ToString());
			try
			{
				base.LoadFromFile(filePath);
			}
			catch (Exception ex)
			{
				this.SetMessage(ex);
			}
		}
		/// <summary>
		/// Reads the file as plain ReceiverSpectrum. On failure, it reports the error and returns
		/// null.
		/// </summary>
		protected override ReceiverSpectrum DeserializeReceiverSpectrumsJson(string filePath)
		{
			ReceiverSpectrum result;
			try
			{
				result = (ConvertUtils.JsonDeserializeFromFile(typeof(ReceiverSpectrum), filePath) as ReceiverSpectrum);
			}
			catch (Exception ex)
			{
				this.SetMessage(ex);
				result = null;
			}
			return result;
		}
		public override void FileLoaded(SpectrumInfoBase receiverSpectrum)
		{
			base.FileLoaded(receiverSpectrum);
			this.SetMessage(Resources.LoadedFromCashString);
			this.SetStatus(EventCode.Finished.ToString());
		}
		public override void SaveToFile()
		{
			base.SaveToFile();
			this.SetStatus(EventCode.Finished.ToString());
		}
		public override string GetPdfReportPath()
		{
			this.SetMessage(Resources.Saving);
			return base.GetPdfReportPath();
		}
		public override void SaveToAll()
		{
			this.SetMessage(Resources.Saving);
			base.SaveToAll();
			this.SetStatus(EventCode.Finished.ToString());
		}
		public override void SavePlots(string path)
		{
			this.SetMessage(Resources.SavingPlots);
			base.SavePlots(path);
			this.SetStatus(EventCode.Finished.ToString());
		}
		/// <summary>
		/// Delegates to the given control rather than to the base. If the await throws,
		/// LastPathFolder and the Finished status are not set.
		/// </summary>
		public override async Task SavePlotsAsync(string path, ISpectrumControl control)
		{
			this.SetMessage(Resources.SavingPlots);
			await control.SavePlotsAsync(path);
			// LastPathFolder is static, so every view model shares the remembered folder.
			SpectraViewModel.LastPathFolder = System.IO.Path.GetDirectoryName(path);
			this.SetStatus(EventCode.Finished.ToString());
		}
		public override void ClearAll()
		{
			base.ClearAll();
			this.ClearStatuses();
		}
		/// <summary>
		/// Statuses are cleared only after the base has unloaded.
		/// </summary>
		public override void UnloadAll()
		{
			base.UnloadAll();
			this.ClearStatuses();
		}
	}
}
