/*
 * Creates a single static routed command, owned by DoubleEnabledListBox, which option controls
 * execute to announce a changed option.
 */
using System.Windows.Input;

namespace GnssSpectraControls
{
    public class ChangedCommand
    {
        public static RoutedCommand ItemChangedCommand { get; set; }

        static ChangedCommand()
        {
            ItemChangedCommand = new RoutedCommand("ItemChangedCommand", typeof(DoubleEnabledListBox));
        }
    }
}
