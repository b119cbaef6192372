/*
 * Code-behind for a user control whose data context is a fresh ModemSpectrumParams.
 */
using System.Windows.Controls;
using ModemSpectraData;
namespace SpectraControls
{
	public partial class RadioConditionControl : UserControl
	{
		public RadioConditionControl()
		{
			this.DataContext = new ModemSpectrumParams();
			this.InitializeComponent();
		}
	}
}
