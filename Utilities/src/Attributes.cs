/*
 * Declares three empty attributes that carry only DescriptionAttribute's description text.
 */
using System.ComponentModel;

namespace Utilities
{
    public class Db : DescriptionAttribute
    {
    }

    public class DbObject : DescriptionAttribute
    {
    }

    public class XmlField : DescriptionAttribute
    {
    }
}
