using System.Collections.ObjectModel;
using System.Linq;

namespace ParametersBuilder
{
    /// <summary>
    /// Edits an array parameter ("{a,b,c}") entry by entry, keeping between Min and Max entries (Max 0
    /// means no limit). Index is the checked entry, which an ArrayIndexControlBase writes, one-based,
    /// to its own parameter.
    /// </summary>
    public class EditableArrayControlBase : ControlBase, IEditableArrayControl
    {
        private int _index = -1;

        /// <summary>
        /// Takes the place of the control it wraps, so it takes over its name, label and tooltip.
        /// </summary>
        public EditableArrayControlBase(ControlBase control)
        {
            Name = control.Name;
            Label = control.Label;
            ToolTip = control.ToolTip;
            Access = control.Access;
            ParType = control.ParType;
            IsList = control.IsList;
            Content = this;
        }

        public ObservableCollection<StringObject> Items { get; } = new ObservableCollection<StringObject>();

        public int Min { get; set; }

        public int Max { get; set; }

        public int Index
        {
            get { return _index; }
            private set { _index = value; RaisePropertyChanged("Index"); }
        }

        /// <summary>
        /// A value read from the receiver replaces the entries; it is not an edit, so IsChanged stays.
        /// </summary>
        public override string Value
        {
            get { return "{" + string.Join(",", Items.Select(i => i.Value)) + "}"; }
            set
            {
                Items.Clear();
                foreach (var s in (value ?? string.Empty).Trim().Trim('{', '}').Split(',').Where(s => s.Trim().Length > 0))
                    Items.Add(new StringObject { Name = Name, Value = s.Trim() });
                CheckFreq(_index, false);
                RaisePropertyChanged("Value");
            }
        }

        public void AddNew()
        {
            if (Max > 0 && Items.Count >= Max)
                return;
            Items.Add(new StringObject { Name = Name, Value = string.Empty, Editing = true });
            IsChanged = true;
        }

        /// <summary>
        /// Removes the entries marked Deleted while more than Min remain.
        /// </summary>
        public void Delete()
        {
            foreach (var item in Items.Where(i => i.Deleted).ToList())
            {
                item.Deleted = false;
                if (Items.Count > Min)
                    Items.Remove(item);
            }
            IsChanged = true;
        }

        /// <summary>
        /// Index follows the entry whose radio button was checked.
        /// </summary>
        public void SetIndex()
        {
            var selected = Items.FirstOrDefault(i => i.IsSelected);
            if (selected != null)
                Index = Items.IndexOf(selected);
        }

        /// <summary>
        /// Checks the entry at index (the index parameter's value) without raising Index back.
        /// </summary>
        public void CheckFreq(int index, bool isChanged)
        {
            _index = index;
            for (var i = 0; i < Items.Count; i++)
                Items[i].IsSelected = i == index;
        }
    }
}
