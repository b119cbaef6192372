// Stand-in for the ComponentOne C1ProgressBar control, which no package registry serves.
using System.Windows.Controls;

namespace C1.WPF
{
    /// <summary>A plain progress bar.</summary>
    public class C1ProgressBar : ProgressBar
    {
    }
}
