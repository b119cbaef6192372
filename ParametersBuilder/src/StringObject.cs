using System.ComponentModel;

namespace ParametersBuilder
{
    /// <summary>
    /// One entry of an editable array, as its list box shows it.
    /// </summary>
    public class StringObject : INotifyPropertyChanged
    {
        private string _value;
        private bool _editing;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value
        {
            get { return _value; }
            set { _value = value; RaisePropertyChanged("Value"); }
        }

        public bool Editing
        {
            get { return _editing; }
            set { _editing = value; RaisePropertyChanged("Editing"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        public bool Deleted { get; set; }

        /// <summary>
        /// The array's name: the radio buttons of one array share it as their group.
        /// </summary>
        public string Name { get; set; }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
