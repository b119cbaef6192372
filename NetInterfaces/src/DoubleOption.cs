// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
    /// <summary>
    /// Pairs a double Value with an Option; Description and Checked read and write through Option,
    /// so setting Option to null makes them throw.
    /// </summary>
    public class DoubleOption
    {
        public double Value { get; set; }
        public Option Option { get; set; } = new Option();

        public string Description
        {
            get => Option.Description;
            set => Option.Description = value;
        }

        public bool Checked
        {
            get => Option.Checked;
            set => Option.Checked = value;
        }
    }
}
