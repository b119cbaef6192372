using System.Collections.Generic;
using NetInterfaces;

namespace NetFwBase
{
    /// <summary>
    /// Parameters that hold values from a available list (scanned SSID list for instance)
    /// </summary>
    public class AvailValuesItem : GroupItem
    {
        public AvailValuesItem(GroupItem groupItem) : base(groupItem)
        {
        }

        #region Properties
        /// <summary>
        /// Values is never set by the markup reader and stays null until other code fills it.
        /// </summary>
        public string MainItem { get; set; }
        public List<WifiAccessPoint> Values { get; set; }
        public bool Visibility { get; set; }
        #endregion
    }
}
