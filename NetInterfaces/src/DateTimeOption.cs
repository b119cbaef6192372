/*
 * Pairs a date with an option flag and shows the date in the current culture's short-date form.
 */
using System;

namespace NetInterfaces
{
	public class DateTimeOption
	{
		public DateTime Value { get; set; }

		public override string ToString()
		{
			return Value.ToShortDateString();
		}

		public Option Option { get; set; } = new Option();
	}
}
