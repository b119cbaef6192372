/*
 * Holds three doubles and an enabled flag; the copy preallocates three slots for the base copier
 * to fill.
 */
namespace NetInterfaces
{
	public class DoubleOptionArgument : EditedSettings
	{
		public double[] Values { get; set; } = new double[3];

		public bool IsEnabled { get; set; }

		public override EditedSettings CopySettings()
		{
			return CopySettingProperties(new DoubleOptionArgument{Values = new double[3]}) as DoubleOptionArgument;
		}
	}
}
