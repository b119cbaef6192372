using System.Windows;
using System.Windows.Controls;

namespace AuxControls
{
    /// <summary>
    /// A running progress indicator, shown while IsProgress is set (e.g. while a plot renders).
    /// </summary>
    public class InProgressAnimation : ProgressBar
    {
        public InProgressAnimation()
        {
            IsIndeterminate = true;
            Height = 16;
            VerticalAlignment = VerticalAlignment.Center;
            Visibility = Visibility.Collapsed;
        }

        public bool IsProgress
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
