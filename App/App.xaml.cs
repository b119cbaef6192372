using System.Windows;
using System.Windows.Threading;
using AuxControls;

namespace App
{
    public partial class ToolApp : Application
    {
        /// <summary>
        /// A job of a screen's handler that fails (the receiver gone, a channel closed) shows its
        /// error instead of ending the program.
        /// </summary>
        private void ShowError(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            UIUtilities.ShowErrorMessageBox(e.Exception.Message);
            e.Handled = true;
        }
    }
}
