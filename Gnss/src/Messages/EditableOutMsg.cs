/*
 * Output message whose value fields (Rate, Phase, Count, Flag) raise PropertyChanged on each
 * assignment and also mark the message Edited, while Added, Removed and Editing only notify. The
 * value fields use local storage that replaces the base auto-properties, so the base initializers
 * do not apply: Flag starts null rather than empty, which CustomMessageSet treats the same as
 * empty.
 */
using System.ComponentModel;


namespace Gnss.Messages
{
    [System.Serializable]
    public class EditableOutMsg : OutMsg, INotifyPropertyChanged
    {
        bool _added;
        bool _edited;
        bool _removed;
        /// <summary>
        /// Matches the base default of "1"; Phase and Count start at zero.
        /// </summary>
        string _rate = "1";
        float _phase;
        int _count;
        string _flag;
        private bool _editing;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string Rate
        {
            get => _rate;
            set
            {
                _rate = value;
                RaisePropertyChanged("Rate");
                // Set after the Rate notification, so listeners see Rate change first and Edited
                // second; assigning an unchanged value still marks the message edited.
                Edited = true;
            }
        }

        public override float Phase
        {
            get => _phase;
            set
            {
                _phase = value;
                RaisePropertyChanged("Phase");
                Edited = true;
            }
        }

        public override int Count
        {
            get => _count;
            set
            {
                _count = value;
                RaisePropertyChanged("Count");
                Edited = true;
            }
        }

        public override string Flag
        {
            get => _flag;
            set
            {
                _flag = value;
                RaisePropertyChanged("Flag");
                Edited = true;
            }
        }


        /// <summary>
        /// No setter in this class changes Added or Removed; they only notify when assigned.
        /// </summary>
        public bool Added
        {
            get { return _added; }
            set
            {
                _added = value;
                RaisePropertyChanged("Added");
            }
        }

        public bool Edited
        {
            get { return _edited; }
            set
            {
                _edited = value;
                RaisePropertyChanged("Edited");
            }
        }

        public bool Removed
        {
            get { return _removed; }
            set
            {
                _removed = value;
                RaisePropertyChanged("Removed");
            }
        }

        /// <summary>
        /// Unlike the value properties, assigning Editing does not mark the message Edited.
        /// </summary>
        public bool Editing { get => _editing;
            set
            {
                _editing = value;
                RaisePropertyChanged("Editing");
            }
        }
    }
}
