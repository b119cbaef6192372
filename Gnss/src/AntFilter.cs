/*
 * A filter entry named by a char, whose Checked flag starts true.
 */
namespace Gnss
{
    public class AntFilter
    {
        public AntFilter()
        {
            Checked = true;
        }

        public char Name { get; set; }
        public bool Checked { get; set; }
    }
}
