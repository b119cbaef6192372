/*
 * Holds a checked flag and its description text.
 */
namespace NetInterfaces
{
	public class Option
	{
		public bool Checked { get; set; }

		public string Description { get; set; }
	}
}
