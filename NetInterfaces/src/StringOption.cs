/*
 * Pairs a string value with an option flag and description.
 */
namespace NetInterfaces
{
	public class StringOption
	{
		public string Value { get; set; }

		public Option Option { get; set; } = new Option();
	}
}
