/*
 * Keeps the spectrum plot's display settings (Y range, mid line, AGC, harmonic markers) and passes
 * each change to the control held in SpecContol, which does the drawing. Loading runs
 * LoadFromFile, then LoadSpectrumFromFile and the JSON read, then CompeteLoading, then FileLoaded.
 * FileLoaded gives the spectrum to the control and then reapplies every stored setting. Saving and
 * PDF paths rely on the FilePath and SpectrumFolder set while loading or when creating a folder.
 * Paging through a folder of cached spectra is handed to a SpectrumsNavigation, and each paging
 * call does nothing when none is set.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using GnssSpectraData;
using LocalResources.Properties;
using SpectraInterfaces;
using Utilities;
using SpectrumInitParams = SpectraInterfaces.SpectrumInitParams;

namespace GnssSpectraControls
{
	/// <summary>
	/// Model Get file names, Save data
	/// </summary>
	public class SpectraViewModel :INotifyPropertyChanged, ISpectrumControl, ISpectrumPlotControl, IFilter, IFileLoader, AuxControls.INavigatable
	{
		#region ISpectrumPlotControl

		/// <summary>
		/// Nearly every display, load and filter call goes straight to this control. It must be
		/// assigned before a setting changes to a new value or a file loads, or those calls throw
		/// NullReferenceException.
		/// </summary>
		public ISpectrumControl SpecContol { get; set; }

		public string FileName { get; set; }
		public string SpectrumFolder { get; set; } 

		/// <summary>
		/// A new value reapplies the whole Y range at once through FixYAxis. Setting the same value
		/// returns early, so the plot is not updated for nothing.
		/// </summary>
		public int YMin
		{
			get => _yMin;
			set
			{
				if (_yMin == value)
				{
					return;
				}

				_yMin = value;
				FixYAxis();
			}
		}

		public int YMax
		{
			get => _yMax;
			set
			{
				if (_yMax == value)
				{
					return;
				}

				_yMax = value;
				FixYAxis();
			}
		}

		/// <summary>
		/// The default fixed range runs from -60 to 5, used whenever YFix is turned on without
		/// changing the limits.
		/// </summary>
		private int _yMin = -60;
		private int _yMax = 5;

		public bool YFix
		{
			get => _yFix;
			set
			{
				if (_yFix == value)
				{
					return;
				}

				_yFix = value;
				FixYAxis();
			}
		}

		private bool _yFix;

		/// <summary>
		/// Mid and IsAgc hold the wanted visibility so that AjustPresentation can reapply it to the
		/// control after each load.
		/// </summary>
		public bool Mid
		{
			get => _mid;
			set
			{
				if (_mid == value)
				{
					return;
				}

				_mid = value;
				ShowMid();
			}
		}

		private bool _mid = true;

		public bool IsAgc
		{
			get => _isAgc;
			set
			{
				if (_isAgc == value)
				{
					return;
				}

				_isAgc = value;
				ShowAgc();
			}
		}

		private bool _isAgc = true;

		public bool Filt { get; set; } 
		public int NOut { get; set; } 
		/// <summary>
		/// After every load, AddHarmonic() passes all ten entries to the control, each with its own
		/// Checked flag. Two are checked by default.
		/// </summary>
		public Utilities.DoubleOption[] Harmonics { get; } =
		{
			new DoubleOption() {Checked = false, Description = "F1", Value = 0.375},
			new DoubleOption() {Checked = false, Description = "F2", Value = 19.2},
			new DoubleOption() {Checked = false, Description = "F3", Value = 25},
			new DoubleOption() {Checked = true, Description = "F4", Value = 30.875},
			new DoubleOption() {Checked = false, Description = "F5", Value = 60},
			new DoubleOption() {Checked = false, Description = "F6", Value = 1.5},
			new DoubleOption() {Checked = false, Description = "F7", Value = 20},
			new DoubleOption() {Checked = true, Description = "F8", Value = 26},
			new DoubleOption() {Checked = false, Description = "F9", Value = 31},
			new DoubleOption() {Checked = false, Description = "F10", Value = 61}
		};

		/// <summary>
		/// Unlike the Y settings, this raises PropertyChanged even when the value is unchanged.
		/// </summary>
		public int ActivePlot
		{
			get => _activePlot;
			set
			{
				_activePlot = value;
				RaisePropertyChanged(nameof(ActivePlot));
			}
		}

		public SpectrumMode FilterMode { get; set; }

		public int FilterResolution { get; set; } = 2;

		public IReceiverSpectrumInfo ReceiverInfo
		{
			get => _receiverInfo;
			set
			{
				_receiverInfo = value;
				RaisePropertyChanged(nameof(ReceiverInfo));
			}
		}

		public SpectrumsNavigation Navigation
		{
			get => _navigation;
			set
			{
				_navigation = value;
				RaisePropertyChanged(nameof(Navigation));
			}
		}

		public SpectrumInitParams InitParams
		{
			get => _initParams;
			set
			{
				_initParams = value;
				RaisePropertyChanged(nameof(InitParams));
			}
		}

		private IReceiverSpectrumInfo _receiverInfo;
		public int _activePlot = 2;
		private SpectrumsNavigation _navigation;

		/// <summary>
		/// PdfPath is taken from the static LastPathFolder when the instance is built. Later
		/// changes to LastPathFolder do not update it.
		/// </summary>
		private SpectrumInitParams _initParams = new SpectrumInitParams
		{
			PdfPath = LastPathFolder
		};

		/// <summary>
		/// This is static, so every instance shares it. It starts at the user's Pictures folder and
		/// is replaced by the directory of each saved plot path.
		/// </summary>
		public static string LastPathFolder { get; set; } =  Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

		public DateTime Date
		{
			get => _date;
			protected set
			{
				_date = value;
				RaisePropertyChanged(nameof(Date));
			}
		}

		private DateTime _date;
		public string FilePath { get; private set; }

		#region Implementation of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		internal void ApplyFilter()
		{
			ApplyFilter(FilterMode, FilterResolution);
		}

		/// <summary>
		/// With no navigation it returns FileName. Otherwise it joins the first four characters of
		/// the folder name to the current file's name without its extension. Example: folder
		/// C:\data\Rx12345 and current 007.json give "Rx12_007". Folder names shorter than four
		/// characters are used whole.
		/// </summary>
		public string GetSaveToName()
		{
			if (Navigation == null)
			{
				return FileName;
			}
			string reportNumber = Navigation.CurrentPath();
			string folderNamber = string.Empty;

			if (!string.IsNullOrEmpty(reportNumber))
			{
				folderNamber = Path.GetFileNameWithoutExtension(reportNumber);
			}

			var folder = Path.GetFileName(SpectrumFolder);

			string savePath = folder;
			if (folder != null && folder.Length >= 4)
			{
				savePath = folder.Substring(0, 4);
			}

			return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", savePath, folderNamber);
		}

		#endregion
            
		#region Implementation of IFileLoader

		/// <summary>
		/// A null result means the file could not be read or parsed. In that case the model is left
		/// as it was.
		/// </summary>
		public virtual void LoadFromFile(string filePath)
		{
			var spectrumInfoBase = LoadSpectrumFromFile(filePath);
			if (spectrumInfoBase == null)
			{
				return;
			}
			CompeteLoading(spectrumInfoBase, filePath);
		}

		public virtual SpectrumInfoBase LoadSpectrumFromFile(string filePath)
		{
			return DeserializeReceiverSpectrumsJson(filePath);
		}

		/// <summary>
		/// FileName and FilePath are set before FileLoaded runs, so the save and PDF-path methods
		/// can see the new file.
		/// </summary>
		protected void CompeteLoading(SpectrumInfoBase receiverSpectra, string filePath)
		{
			FileName = Path.GetFileNameWithoutExtension(filePath);
			FilePath = filePath;
			FileLoaded(receiverSpectra);
		}

		/// <summary>
		/// Clearing first drops any earlier navigation. Clearing SpectrumFolder and Navigation
		/// afterwards makes the file stand alone: GetSaveToName returns FileName, and SaveToAll
		/// falls back to SaveToFile.
		/// </summary>
		internal void GetFromFile(string fileName)
		{
			ClearAll();
		    LoadFromFile(fileName);
		    SpectrumFolder = string.Empty;
		    Navigation = null;
		}

		/// <summary>
		/// Any exception while reading gives null. So does a result that is not a ReceiverSpectrum.
		/// </summary>
		protected virtual ReceiverSpectrum DeserializeReceiverSpectrumsJson(String filePath)
		{
			try
			{
				return ConvertUtils.JsonDeserializeFromFile(typeof(ReceiverSpectrum), filePath) as ReceiverSpectrum;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public virtual void FileLoaded(SpectrumInfoBase receiverSpectrum)
		{
		    NewMethod(receiverSpectrum);
			AjustPresentation();
		}

		private void NewMethod(SpectrumInfoBase receiverSpectrum)
		{
		    SpecContol.FileLoaded(receiverSpectrum);
		}

		/// <summary>
		/// Runs after the control has the new spectrum, so the stored Y range, mid, AGC and
		/// harmonic settings are laid onto the new plots.
		/// </summary>
		private void AjustPresentation()
		{
			FixYAxis();
			ShowMid();
			ShowAgc();
			AddHarmonic();
		}

		#endregion
        #region Implementation of IFileLoade

        /// <summary>
        /// Does nothing until a load has set FilePath.
        /// </summary>
        public virtual void SaveToFile()
		{
			if (string.IsNullOrEmpty(FilePath))
			{
				return;
			}
			AuxControls.UIUtilities.SaveToFile(FilePath, GetSaveToName(), "Spm file|*.spm");
		}

		public virtual string GetPdfReportPath()
		{
			if (string.IsNullOrEmpty(FilePath))
			{
				return string.Empty;
			}
			return AuxControls.UIUtilities.GetSaveFilePath(Path.GetFileNameWithoutExtension(FilePath), Resources.SpectrumsString, LastPathFolder, "PDF file|*.pdf");
		}
		#endregion

		#region Implementation of IFileSaver

		/// <summary>
		/// When SpectrumFolder is empty or missing, it saves the single loaded file instead of
		/// copying the folder.
		/// </summary>
		public virtual void SaveToAll()
		{
			if (!Directory.Exists(SpectrumFolder))
			{
				SaveToFile();
				return;
			}
            AuxControls.UIUtilities.CopyFolderContentToFolder(SpectrumFolder);
		}
		#endregion	
		#region Implementation of ISpectrumControl

		/// <summary>
		/// LastPathFolder changes only after the control has saved. If the save throws, it keeps
		/// its old value.
		/// </summary>
		public virtual void SavePlots(String path)
		{
		    SpecContol.SavePlots(path);
		    LastPathFolder = Path.GetDirectoryName(path);
		}

		public async Task SavePlotsAsync(String path)
		{
		    await SavePlotsAsync(path, SpecContol);
		}

        public virtual async Task SavePlotsAsync(String path, ISpectrumControl control)
        {
            await control.SavePlotsAsync(path);
            LastPathFolder = Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Returns an empty string when no folder path comes back. Otherwise it creates a subfolder
        /// named after folder if needed. Example: D:\out and "Rx1" give D:\out\Rx1.
        /// </summary>
        public static string GetPath(string folder)
        {
            string folderPath = AuxControls.UIUtilities.GetNewSaveFolderPath(folder);
            if (string.IsNullOrEmpty(folderPath))
            {
                return string.Empty;
            }
            string path = Path.Combine(folderPath, folder);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        #region Implementation of ISpectrumViewPlot
        public void SelectBand(string b)
		{
		    SpecContol.SelectBand(b);
		}

		public void UpdateBand(string b)
		{
		    SpecContol.UpdateBand(b);
		}

		public void Clear()
		{
		    SpecContol.Clear();
		}

		#endregion
		#region AJM SelectedIndex

		/// <summary>
		/// Index 0 shows only AJM, 1 only the filtered plot, and 2 both. Any other index changes
		/// nothing.
		/// </summary>
		public void SelectAjmPlot(Int32 index)
		{
		    switch (index)
			{
				case 0:
					ShowAjm(true);
					ShowFilt(false);
					break;
				case 1:
					ShowFilt(true);
					ShowAjm(false);
					break;
				case 2:
					ShowAjm(true);
					ShowFilt(true);
					break;
			}
		}
		#endregion

		#region Harmonic

		public void AddHarmonic(DoubleOption harmonic)
		{
		    SpecContol.AddHarmonic(harmonic);
		}

		public void AddHarmonic()
		{
			foreach (var harmonic in Harmonics)
			{
				SpecContol.AddHarmonic(harmonic);
			}
		}

		public void InitHarmonics(DoubleOption[] harmonics)
		{
		    SpecContol.InitHarmonics(harmonics);
		}

		/// <summary>
		/// When the value changes, the IsAgc setter already calls ShowAgc(), so the control gets
		/// the same visibility twice.
		/// </summary>
		public void ShowAgc(Boolean visibility)
		{
			IsAgc = visibility;
		    SpecContol.ShowAgc(visibility);
		}

		public void ShowAgc()
		{
		    SpecContol.ShowAgc(IsAgc);
		}

		public void ShowFilt(Boolean visibility)
		{
		    SpecContol.ShowFilt(visibility);
		}

		public void ShowAjm(Boolean visibility)
		{
		    SpecContol.ShowAjm(visibility);
		}

		public void ShowMid(Boolean visibility)
		{
		    SpecContol.ShowMid(visibility);
		}

		public void ShowMid()
		{
		    SpecContol.ShowMid(Mid);
		}

		#endregion

		#region derived implementation

		public void ShowPlots(SpectrumInfoBase receiverSpectrums)
		{
		    SpecContol.ShowPlots(receiverSpectrums);
		}

		#endregion
		#endregion

		#region Implementation of IFilter

		public void ApplyFilter(SpectrumMode mode, int resolution)
		{
		    SpecContol.ApplyFilter(mode, resolution);
		}

		public void ClearFilters()
		{
		    SpecContol.ClearFilters();
		}

		#endregion

		#region Implementation of IPlotYControl

		public void FixYAxis()
		{
			FixYAxis(YFix, YMin, YMax);
		}

		public void FixYAxis(Boolean fix, Int32 min, Int32 max)
		{
		    SpecContol.FixYAxis(fix, min, max);
		}

		#endregion

		#region Implementation of INavigatable

		/// <summary>
		/// Each navigation method does nothing when Navigation is null. The queries then return 0
		/// or false.
		/// </summary>
		public void Load(Int32 number)
		{
			if (Navigation == null)
			{
				return;
			}
			Navigation.Load(number);
		}

		public void LoadFirst()
		{
			if (Navigation == null)
			{
				return;
			}
			Navigation.LoadFirst();
		}

		public void LoadLast()
		{
			if (Navigation == null)
			{
				return;
			}
			Navigation.LoadLast();
		}

		public void LoadNext()
		{
			if (Navigation == null)
			{
				return;
			}
			Navigation.LoadNext();
		}

		public void LoadPrevious()
		{
			if (Navigation == null)
			{
				return;
			}
			Navigation.LoadPrevious();
		}

		public Boolean IsLast()
		{
			return Navigation != null && Navigation.IsLast();
		}

		public Boolean IsFirst()
		{
			return Navigation != null && Navigation.IsFirst();
		}

		public Int32 Count()
		{
			if (Navigation == null)
			{
				return 0;
			}
			return Navigation.Count();
		}

		public Int32 CurrentNumber()
		{
			if (Navigation == null)
			{
				return 0;
			}
			return Navigation.CurrentNumber();
		}
		#endregion

		#region Implementation of INavigatableSpectrums


		/// <summary>
		/// Plots are cleared before the new navigation is built. LoadCurrent then loads the entry
		/// at the given number from folder.
		/// </summary>
		public void SetNewCashNavigation(string folder, int number)
		{
		    SpecContol.Clear();
			Navigation = new SpectrumsNavigation(this, folder, number);
			Navigation.LoadCurrent();
		}

		/// <summary>
		/// Rebuilds navigation over SpectrumFolder at the current number, which is 0 when no
		/// navigation exists.
		/// </summary>
		public void SetNewCashNavigation()
		{
			if (string.IsNullOrEmpty(SpectrumFolder))
			{
				return;
			}
			SetNewCashNavigation(SpectrumFolder, CurrentNumber());
		}

		#endregion

		#region cache

		/// <summary>
		/// ClearAll also drops Navigation, while UnloadAll keeps it so paging can go on.
		/// </summary>
		public virtual void ClearAll()
		{
			Clear();
			ReceiverInfo = null;
		    Navigation = null;
		}

        public virtual void UnloadAll()
        {
            Clear();
            ReceiverInfo = null;
        }

        /// <summary>
        /// The id names the folder when name is empty. The result becomes SpectrumFolder, the
        /// folder CashToFile writes into.
        /// </summary>
        public void CreateSpectrFolder(string rootFolder, string name, string id)
		{
			var folderName = string.IsNullOrEmpty(name) ? id : name;
			var folder = Path.Combine(rootFolder, folderName);
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			SpectrumFolder = folder;
		}

		/// <summary>
		/// Writes the GetSpectrumToSave result as JSON to SpectrumFolder\cashName. An empty or null
		/// name skips the write.
		/// </summary>
		public virtual void CashToFile(string cashName, ReceiverSpectrumInfoBase staticInfo, DateTime date, string title = "GNSS Spectrum")
		{
			if (string.IsNullOrEmpty(cashName))
			{
				return;
			}

			ConvertUtils.JsonSerializeToFile(GetSpectrumToSave(staticInfo, date, title), Path.Combine(SpectrumFolder, cashName));
		}
        #endregion

        /// <summary>
        /// This base version ignores its arguments and returns an empty ReceiverSpectrum. Being
        /// virtual, a subclass can return real content.
        /// </summary>
        public virtual SpectrumInfoBase GetSpectrumToSave(IReceiverSpectrumInfo staticInfo, DateTime date, string title = "GNSS Spectrum")
		{
            return new ReceiverSpectrum();
		}
		#region Implementation of IFileSaver

		/// <summary>
		/// Returns a task that is already complete, so awaiting it does nothing.
		/// </summary>
		public virtual Task Complete()
		{
			return Task.FromResult<object>(null);
		}

		#endregion
	}
}
