/*
 * Drives a dependent control from the Value of a main control, using the rules of a
 * DependPropItem. Each rule picks the value map that lists the main value, or else an "any" map,
 * and applies it to the dependent's filter, visibility, label, value, enabled state or value
 * dictionary. When the dependent is a DictControlBase, the DictValue chosen under each main value
 * is remembered and restored when that main value returns. InitDependValueCashing must run first:
 * it stores the main control that the caching reads, applies the rules once and starts listening
 * for DictValue changes.
 */
namespace ParametersBuilder
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    using NetFwBase;

    public class DependPropControlBase : DependentControlBase
    {
        #region Fields

        private ControlBase _mainBase;

        /// <summary>
        /// The DictValue chosen while the main value was empty, held until the main value becomes
        /// non-empty.
        /// </summary>
        private string _firstVal;

        /// <summary>
        /// Maps a main control Value to the dependent DictValue last chosen under it.
        /// </summary>
        private Dictionary<string, string> _cashedValues = new Dictionary<string, string>();

        #endregion

        #region Public Methods And Operators

        private DictControlBase dictBase
        {
            get
            {
                return ControlBase as DictControlBase;
            }
        }

        public DependPropControlBase(DependPropItem dependentItem)
            : base(dependentItem)
        {
                
        }

        public override void InitDependValueCashing(ControlBase main)
        {
            _mainBase = main;
            SetDependents(DependentItem as DependPropItem, _mainBase.Value);
            ControlBase.PropertyChanged += ControlBase_PropertyChanged;          
        }

        #endregion

        #region Methods

        public void ControlBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "DictValue")
                return;
            CashDependValue();
        }

        public void CashDependValue()
        {
            // Nothing is recorded when the dependent is not a DictControlBase or has no DictValue.
            if (dictBase == null || string.IsNullOrEmpty(dictBase.DictValue))
                return;
            if (string.IsNullOrEmpty(_mainBase.Value))
            {
                _firstVal = dictBase.DictValue;
                return;
            }

            _firstVal = string.Empty;
            _cashedValues[_mainBase.Value] = dictBase.DictValue;
        }

        private void RestoreDictValue(string mainVal)
        {
            // An empty main value restores nothing. A main value with no cached entry passes null,
            // which makes DictControlBase record its current key instead.
            if (!string.IsNullOrEmpty(mainVal))
                dictBase.CashValue(_cashedValues.Keys.Contains(mainVal) ? _cashedValues[mainVal] : null);
        }

        public override void MainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value") return;

            var dependItem = DependentItem as DependPropItem;
            if (dependItem == null) return;

            var control = sender as ControlBase;
            if (control == null || ControlBase == null)
                return;
            // A value picked while the main value was empty is stored under the new main value
            // before the rules run. For example, DictValue "X" picked under "" is cached as "A" to
            // "X" when the main Value turns to "A", and is then restored.
            if (!string.IsNullOrEmpty(_firstVal))
                CashDependValue();
            // Dispatcher.Invoke runs the rules synchronously on this control's thread, which WPF
            // requires for setting properties such as Visibility; the caller waits until they
            // finish.
            Dispatcher.Invoke(() => SetDependents(dependItem, control.Value));
        }

        private      void SetDependents(DependPropItem dependItem, string mainVal)
        {
            foreach (var dependProp in dependItem.DependProps)
            {

                // Uses the first map listing this main value, and falls back to an "any" map. With
                // neither, this property is skipped and the remaining properties are still applied.
                var map = dependProp.ValueMaps.FirstOrDefault(val => val.MainValue.Contains(mainVal));

                if (map == null)
                {
                    map = dependProp.ValueMaps.FirstOrDefault(val => val.MainValue.Contains("any"));
                    if (map == null)
                        continue;
                }
                switch (dependProp.Name)
                {
                    case "Values":
                        // Unlike a missing map, a non-dictionary dependent ends the whole loop
                        // here, so later properties in the list are not applied.
                        if (dictBase == null) return;
                        // The cached value is queued before the filter changes, so the SyncDicts
                        // run by the Filter setter selects it if the filter still offers it.
                        RestoreDictValue(mainVal);
                        dictBase.Filter = map.DependValue;
                        break;
                    case "Visibility":
                        // Visible when any entry of the dependent value equals "True", otherwise
                        // collapsed.
                        ControlBase.Visibility = map.DependValue.Contains("True")
                                                     ? Visibility.Visible
                                                     : Visibility.Collapsed;
                        break;
                    case "Label":
                        // Label and Value take only the first entry of the dependent value.
                        ControlBase.Label = map.DependValue[0];
                        break;
                    case "Value":
                        ControlBase.Value = map.DependValue[0];
                        break;
                    case "Enable":
                        bool enable;
                        // bool.TryParse accepts "true" or "false" in any letter case; anything
                        // else leaves Enabled as it is.
                        if (!bool.TryParse(map.DependValue[0], out enable))
                            break;
                        ControlBase.Enabled = enable;
                        break;
                    case "AvailValues":                    
                        var data = new Dictionary<string, string>();
                        foreach (var line in map.DependValue)
                        {
                            // Each entry is split on '-': the first part is the key and the second
                            // the value, later parts are ignored, and entries without '-' are
                            // skipped. A value in invariant decimal form is re-formatted in the
                            // current culture, so "3-0.50" gives key "3" and, where the decimal
                            // separator is a point, value "0.5".
                            var keyVal = line.Split('-');
                            if (keyVal.Length > 1)
                            {
                                double num;
                                var val = keyVal[1];
                                if (double.TryParse(val, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out num))
                                    val = num.ToString();
                                data.Add(keyVal[0], val);
                            }
                        }
                        // Queued before the new dictionary is assigned, because that setter runs
                        // SyncDicts, which consumes the cached value.
                        RestoreDictValue(mainVal);
                        dictBase.AvalValueDict = data;
                        break;
                }                
            }
        }
        /// <summary>
        /// Does nothing for this control type.
        /// </summary>
        public override void SetVisibility()
        {
                
        }
        #endregion
    }
}
