/*
 * Bindable record of a named, labelled string value with an error text and a list of items,
 * raising PropertyChanged for Value, Error and IsChanged.
 */
namespace ParametersBuilder
{
    #region

    using System.Collections.Generic;
    using System.ComponentModel;

    #endregion

    internal class ControlSet : INotifyPropertyChanged
    {
        #region Fields

        private string _value;

        private string _error;

        private bool _isChanged;

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public string Name { get; set; }

        public string Label { get; set; }

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Unlike ControlBase.Value there is no equality check: every assignment, even of
                // the same string, sets IsChanged and raises both notifications.
                _value = value;
                IsChanged = true;
                RaisePropertyChanged("Value");
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }

            set
            {
                _error = value;
                RaisePropertyChanged("Error");
            }
        }

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }

            set
            {
                _isChanged = value;
                RaisePropertyChanged("IsChanged");
            }
        }

        /// <summary>
        /// Items, Name and Label are plain auto-properties and raise no notification.
        /// </summary>
        public List<string> Items { get; set; }

        #endregion

        #region Methods

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
