/*
 * Selection control over a key-to-value dictionary, where Value is the key and DictValue the shown
 * value, translated through AvalValueDict in both directions. FilteredValues is the observable
 * list offered for selection. SyncDicts reconciles it in place whenever the dictionary or the key
 * Filter changes, and also sets Enabled and moves DictValue to an offered entry. CashValue queues
 * a value for the next SyncDicts to select.
 */
namespace ParametersBuilder
{
    #region

    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;

    #endregion

    public class DictControlBase : ControlBase
    {
        #region Fields

        private string _dictValue;

        private string _label;

        private Dictionary<string, string> _avalValueDict;

        private List<string> _filter;
        #endregion

        #region Properties

        public ObservableCollection<string> FilteredValues { get; private set; } = new ObservableCollection<string>();

        public List<string> Filter
        {
            get => _filter;

            set
            {
                if (_filter == value)
                    return;
                _filter = value;
                RaisePropertyChanged("Filter");
                // Keeps the dictionary values whose key is in the filter; with
                // {"0":"Off","1":"On"} and filter ["1"], only "On" is offered. The early return
                // compares list references, so a new list with the same keys still re-syncs.
                SyncDicts(AvalValueDict.Where(k => _filter.Contains(k.Key)).ToDictionary(pk => pk.Key, pk => pk.Value).Values.ToList());
            }
        }

        public Dictionary<string, string> AvalValueDict
        {
            get => _avalValueDict;
            set
            {
                _avalValueDict = value;
                SyncDicts(AvalValueDict.Values.ToList());
            }
        }

        public string DictValue
        {
            get => _dictValue;
            set
            {
                // A repeated DictValue still goes through while the queued key differs from the
                // current Value, and the queued key is cleared either way.
                if (_dictValue == value && Value == _cashedKey)
                {
                    return;
                }
                _cashedKey = null;
                _dictValue = value;

                RaisePropertyChanged("DictValue");
                IsChanged = true;
                RaisePropertyChanged("Value");
            }
        }

        public override string Value
        {
            // SingleOrDefault gives a null key when no entry holds DictValue, and throws if two
            // keys share that value.
            get => AvalValueDict.SingleOrDefault(p => p.Value == DictValue).Key;

            // An unknown key sets DictValue to null.
            set => DictValue = AvalValueDict.SingleOrDefault(p => p.Key == value).Value;
        }

        public override string Label
        {
            get
            {
                return _label;
            }

            set
            {
                _label = value;

                RaisePropertyChanged("Label");
            }
        }

        #endregion
        private string _cashedKey;
        private string _cashedValue;
        public void CashValue(string cashedValue)
        {
            _cashedValue = cashedValue;
            // With no value given, the current key is recorded; otherwise the key that holds the
            // given value. DictValue's early-return check compares against it.
            _cashedKey = string.IsNullOrEmpty(cashedValue) 
                ? Value
                : AvalValueDict.SingleOrDefault(p => p.Value == cashedValue).Key;
        }

        #region Methods

        private void SyncDicts(List<string> values)
        {
            // Removals go through a snapshot list. Existing entries keep their order, and new
            // values are appended in the given order.
            foreach (var itemsValue in FilteredValues.Where(f => !values.Contains(f)).ToList())
            {
                FilteredValues.Remove(itemsValue);
            }

            foreach (var value in values)
            {
                if (!FilteredValues.Contains(value))
                {
                    FilteredValues.Add(value);
                }
            }

            Enabled = FilteredValues.Count > 0;
            // A queued value takes precedence over the current one. If the result is not offered,
            // the first offered entry is chosen, so DictValue "Auto" with only "On" offered
            // becomes "On". With nothing offered, DictValue stays as it is and the control is
            // disabled.
            DictValue = !string.IsNullOrEmpty(_cashedValue) ? _cashedValue : _dictValue;
            if (Enabled && !FilteredValues.Contains(DictValue))
            {
                DictValue = FilteredValues[0];
            }
            // The queued value is used only once.
            _cashedValue = null;
        }
        #endregion
    }
}
