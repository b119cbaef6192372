using System.Collections.Generic;

namespace NetFwBase
{
    /// <summary>
    /// Container of Group, GroupItem and other elements
    /// </summary>
    public class Category : Resetable, IContainer
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Panel { get; set; }

        /// <summary>
        /// Always false for a category; any value set from the file is dropped.
        /// </summary>
        public bool GetRecursively
        {
            get { return false; }
            set { } // ignore parameter in file
        }

        public string Handler { get; set; }

        public List<object> Items { get; set; }

        /// <summary>
        /// The type code "c" is a public field, not a property.
        /// </summary>
        public string Type = "c";
    }
}
