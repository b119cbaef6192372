/*
 * Holds a fixed list of parameter name strings; readonly fixes only the array reference, so its
 * elements can still be changed.
 */
namespace NetFwBase
{
    public static class Constants
    {
        public static readonly string[] NotSortParams =
        {
            "inf",
            "ppp",
            "link",
            "raw",
            "scan",
            "dev",
            "ctrl"
        };
    }
}
