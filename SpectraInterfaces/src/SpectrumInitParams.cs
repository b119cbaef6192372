/*
 * Defines collection modes and the settings passed to spectrum initialization: mode, period,
 * averaging mode and count, driver, looping and plot-saving options.
 */
using System.Collections;
using System.ComponentModel;

namespace SpectraInterfaces
{
    /// <summary>
    /// Values are explicit, so y equals zero and is the default of an unassigned CollectMode, while
    /// Mode starts as on.
    /// </summary>
    public enum CollectMode { on = 1, always = 2, y = 0 }

    public class SpectrumInitParams : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public const int MinNAver = 5;

        /// <summary>
        /// Builds a new array on every read; its smallest entry, MinNAver, equals NAver's default
        /// of 5.
        /// </summary>
        public IEnumerable NAverRange => new[] { MinNAver, 10, 20, 30, 50, 100 };

        public CollectMode Mode { get; set; } = CollectMode.on;
        public int Period { get; set; } = 60;

        public SpectrumMode MAver { get; set; }
        public int NAver { get; set; } = MinNAver;

        public char ModemDriver { get; set; }

        public bool IsLoop { get; set; }

        public bool IsSavePlots { get; set; }

        private string _pdfPath;
        public string PdfPath
        {
            get { return _pdfPath; }
            set
            {
                _pdfPath = value;
                // Only PdfPath notifies listeners; setting any other property raises no
                // PropertyChanged event.
                RaisePropertyChanged("PdfPath");
            }
        }
    }
}
