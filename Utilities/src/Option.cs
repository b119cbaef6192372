/*
 * Plain data holder pairing a description text with a checked flag.
 */
namespace Utilities
{
    public class Option
    {
        public bool Checked { get; set; }
        public string Description { get; set; }
    }
}
