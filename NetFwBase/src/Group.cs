/*
 * Container of child markup objects in Items, with a settable GetRecursively flag; its Type field
 * starts as "g", where Category's starts as "c".
 */
using System.Collections.Generic;

namespace NetFwBase
{
    /// <summary>
    /// Container of GroupItem and other elements
    /// </summary>
    public class Group : Resetable, IContainer
    {
        public string Name { get; set; }
        public string Panel { get; set; }
        public string Path { get; set; }
        public bool GetRecursively { get; set; }
        public string Handler { get; set; }

        public List<object> Items { get; set; }

        public string Type = "g";
    }
}
