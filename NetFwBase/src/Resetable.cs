/*
 * ResetRequired is true only if Reset parses as true and the lowercased model is not in
 * ResetExclude; model "AB" with exclude ["ab"] gives false.
 */
using System.Linq;

namespace NetFwBase
{
    public class Resetable: IReset
    {
        public string Reset { get; set; }

        public bool ResetRequired(string model)
        {
            bool reset;
            return !string.IsNullOrEmpty(Reset) && bool.TryParse(Reset, out reset) && reset && !ResetExclude.Contains(model.ToLower());
        }

        public string[] ResetExclude { get; set; } = new string[0];
    }
}
