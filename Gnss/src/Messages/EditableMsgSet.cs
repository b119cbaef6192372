/*
 * Adds change notification to a message set: assigning Editing raises PropertyChanged so that
 * bound views can react. CanRestore defaults to true, and subclasses override it.
 */
using System.ComponentModel;


namespace Gnss.Messages
{
    public class EditableMsgSet : MsgSet, INotifyPropertyChanged
    {
        bool _editing;
        public event PropertyChangedEventHandler PropertyChanged;


        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override bool Editing
        {
            get { return _editing; }
            set
            {
                _editing = value;
                // Raised on every assignment, even when the value does not change.
                RaisePropertyChanged("Editing");
            }
        }
        public virtual bool CanRestore
        {
            get { return true; }
        }
        public EditableMsgSet() { }
    }
}
