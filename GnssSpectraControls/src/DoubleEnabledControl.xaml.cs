using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utilities;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;

namespace GnssSpectraControls
{
    /// <summary>
    /// Логика взаимодействия для DoubleEnabledControl.xaml
    /// </summary>
    public partial class DoubleEnabledControl : System.Windows.Controls.ItemsControl
    {
        /// <summary>
        /// Last option this control announced; an edit of another option first unchecks it and
        /// re-announces it, so only one option stays checked.
        /// </summary>
        private DoubleOption _harm;

        public DoubleEnabledControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The check box has already written Checked: the option is announced to switch its lines on or off.
        /// </summary>
        private void EnabledChecked(object sender, RoutedEventArgs e)
        {
            var option = DataContext as DoubleOption;
            if (option == null) return;
            ChangedCommand.ItemChangedCommand.Execute(option, this);
        }

        /// <summary>
        /// Runs on LostFocus, not on every keystroke.
        /// </summary>
        private void TextBoxTextChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            var option = DataContext as DoubleOption;
            if (option == null) return;

            if (_harm != null && !ReferenceEquals(_harm, option))
            {
                _harm.Checked = false;
                ChangedCommand.ItemChangedCommand.Execute(_harm, null);
            }

            ChangedCommand.ItemChangedCommand.Execute(option, null);

            _harm = option;
        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            var option = DataContext as DoubleOption;
            if (option == null) return;

            // Announcing the unchecked state before the new value gives listeners a clear
            // off-then-on transition.
            option.Checked = false;
            ChangedCommand.ItemChangedCommand.Execute(option, null);

            var tb = sender as TextBox;
            if (tb == null) return;

            double value;
            // The result is ignored; unparsable text, or a minus sign that these styles reject,
            // sets the value to 0, which the chart draws no harmonic lines for.
            double.TryParse(tb.Text, System.Globalization.NumberStyles.AllowDecimalPoint,
                System.Globalization.CultureInfo.InvariantCulture, out value);

            option.Value = value;
            option.Checked = true;
            ChangedCommand.ItemChangedCommand.Execute(option, null);
            _harm = option;
        }
    }
}
