/*
 * Pairs an int Value with an Option that starts as a new instance.
 */
using Utilities;

// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
    public class IntOption
    {
        public int Value { get; set; }
        public Option Option { get; set; } = new Option();
    }
}
