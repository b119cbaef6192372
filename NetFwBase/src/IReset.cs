/*
 * Declares a reset value, an exclusion list, and a per-model check for whether a reset is
 * required.
 */
namespace NetFwBase
{
	public interface IReset
	{
		string Reset { get; set; }
		string[] ResetExclude { get; set; }
		bool ResetRequired(string model);
	}
}
