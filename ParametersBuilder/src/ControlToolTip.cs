/*
 * Plain holder for a parameter's tooltip fields. Dup makes a field-by-field copy, and ToString
 * joins the fields into CRLF-separated lines, skipping empty ones.
 */
namespace ParametersBuilder
{
    public class ControlToolTip
    {
        public string Name;

        public string Description;

        public string Access;

        public string Type;

        public string Values;

        public string DefaultValue;

        public string ReferenceDescription;

        public ControlToolTip Dup()
        {
            return new ControlToolTip
                       {
                           Name = Name,
                           Description = Description, 
                           Type = Type,
                           Access = Access,
                           Values = Values,
                           DefaultValue = DefaultValue,
                           ReferenceDescription = ReferenceDescription
                       };
        }


        public override string ToString()
        {
            // Description always comes first and Name second; Description "Rate", Name "x", Access
            // "rw" and the other fields empty give the three lines Rate, x and "Access: rw".
            var ret = Description + "\r\n" + Name;
            // These checks compare against string.Empty, so a null field still adds its label with
            // nothing after it, such as "Access: ". Only ReferenceDescription uses IsNullOrEmpty
            // and is skipped when null.
            if (Access != string.Empty)
            {
                ret += "\r\nAccess: " + Access;
            }

            if (DefaultValue != string.Empty)
            {
                ret += "\r\nDefault Value: " + DefaultValue;
            }

            if (Type != string.Empty)
            {
                ret += "\r\nType: " + Type;
            }

            if (Values != string.Empty)
            {
                ret += "\r\nValues: " + Values;
            }

            if (!string.IsNullOrEmpty(ReferenceDescription))
            {
                // Tab characters are removed from the reference text.
                ret += "\r\n" + ReferenceDescription.Replace("\t", string.Empty); 
            }

            return ret;
        }
    }
}
