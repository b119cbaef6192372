/*
 * Declares two enums: a condition's comparison (equal or not equal) and its level (block or
 * confirmation).
 */
namespace NetFwBase
{
	public enum Condition { Equal, NotEqual }
	public enum ConditionLevel { Block, Confirmation }
}
