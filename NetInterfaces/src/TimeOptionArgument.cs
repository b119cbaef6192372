/*
 * Holds a time value with enabled and use-date flags; CopySettings copies all three.
 */
using System;

namespace NetInterfaces
{
	public class TimeOptionArgument : EditedSettings
	{
		public DateTime Value { get; set; }

		public bool IsEnabled { get; set; }
		
		public bool UseDate { get; set; }

		public override EditedSettings CopySettings()
		{
			return CopySettingProperties(new TimeOptionArgument()) as TimeOptionArgument;
		}
	}
}
