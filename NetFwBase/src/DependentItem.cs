/*
 * Models an item tied to another item named by MainItem. ValueMap holds raw comma-separated
 * MapValue pairs read from markup.
 */
using System.Collections.Generic;

namespace NetFwBase
{
    /// <summary>
    /// Parameter element that depends on the value of MainItem.
    /// </summary>
    public class DependentItem : GroupItem
    {
        public DependentItem(GroupItem groupItem) : base(groupItem)
        {
        }

        #region Properties
        public string MainItem { get; set; }
        public List<MapValue> ValueMap { get; set; }
        public bool Visibility { get; set; }
        #endregion
    }

    public class MapValue
    {
        public string MainValue { get; set; }
        public string DependValue { get; set; }
        public bool Confirmation { get; set; }
    }

    /// <summary>
    /// List counterpart of MapValue, produced by DependProperty.GetValueMaps with each
    /// comma-separated part as its own entry.
    /// </summary>
    public class ListMapValue
    {
        public List<string> MainValue { get; set; }
        public List<string> DependValue { get; set; }
        public bool Confirmation { get; set; }
    }
}
