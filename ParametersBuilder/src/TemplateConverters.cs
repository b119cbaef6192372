/*
 * WPF value converters and two settings controls that turn receiver value text into editable form
 * and back. StringToVisibilityOpoziteConverter hides an element when its value matches the
 * parameter, and YesNoConverter maps "y"/"n" to a check box state. YNArrayControl splits a braced
 * list such as "{y,n,y}" into one BooleanHelper per entry and rebuilds the text from them.
 * AgreggatedControl keeps the raw list and reports it as a single "y" or "n" when every entry
 * agrees.
 */
using Gnss;
using Gnss.Greis;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ParametersBuilder
{
    public class StringToVisibilityOpoziteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is always hidden, and with no parameter any other value is shown. For
            // example, value "off" with parameter "off" is Collapsed, and value "on" is Visible.
            if (value == null) return System.Windows.Visibility.Collapsed;
            if (parameter == null) return System.Windows.Visibility.Visible;
            return value.ToString() == parameter.ToString() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so the source is never written.
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// A boolean parameter's "y" or "n" as a check box's state, and the state back as "y" or "n".
    /// </summary>
    public class YesNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact string "y" checks the box; null, "Y" or a non-string reads as
            // unchecked.
            return value as string == "y";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? "y" : "n";
        }
    }

    public class YNArrayControl : ControlBase, IBoolHelperHolder
    {
        public override string Value
        {
            // Entries come out in collection order, so three helpers true, false, true give
            // "{y,n,y}".
            get => "{" + string.Join(",", BoolValues.Select(b => b.Value ? "y" : "n").ToList()) + "}";
            set
            {
                // Only the outer braces and CRLF pairs are removed, so entries keep any spaces.
                // Text with no entries, such as "{}", still yields one unchecked entry.
                var arr = value.Trim('{', '}').Replace("\r\n", "").Split(',');
                BoolValues.Clear();
                // The check boxes are numbered from the type's first index ("array [0…6] of boolean").
                var first = ParType != null && ParType.Contains("[1…") ? 1 : 0;
                foreach (var str in arr)
                {
                    // With a "[1…" type and three entries, the Numbers are 1, 2 and 3.
                    var bh = new BooleanHelper() { Value = (str == "y"), Access = Access, Number = first + BoolValues.Count };
                    bh.PropertyChanged += Val_PropertyChanged;
                    BoolValues.Add(bh);
                }
                // A freshly loaded list counts as unedited; the helpers' handlers fire only on
                // later changes.
                IsChanged = false;
            }
        }

        protected virtual void Val_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsChanged = true;
        }

        /// <summary>
        /// Name must be at least 17 characters long, or Substring throws.
        /// </summary>
        public virtual string ArLabel => Name.Substring(17).Replace("/"," ");
        public ObservableCollection<BooleanHelper> BoolValues { get; set; } = new ObservableCollection<BooleanHelper>();
        public override bool IsList => true;
    }

    public class AgreggatedControl: ControlBase
    {
        /// <summary>
        /// An empty or null list makes AllTrue and AllFalse both true, and the getter then reports
        /// "y".
        /// </summary>
        public bool AllTrue => ValueList.All(v => v == "y");

        public bool AllFalse => ValueList.All(v => v == "n");

        string[] ValueList => string.IsNullOrEmpty(_value) ? new string[0] : _value.Trim('{', '}').Replace("\r\n", "").Split(',');

        public override string Value
        {
            // "{y,y}" gives "y" and "{n,n}" gives "n", while "{y,n}" is returned in braces.
            get => AllTrue ? "y" : AllFalse ? "n" : "{" + _value.Trim('{', '}') + "}";
            set
            {
                _value = value;
                IsChanged = false;
            }
        }


        public override IGreisCommand GetPrintCommand()
        {
            return new GreisCommand(GreisCommandType.print, Name, Name + ":on", "", "") {IsList = true};
        }
    }
}
