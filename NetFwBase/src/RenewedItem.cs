/*
 * GroupItem variant with an obsolete path; the reader sets ObsoletePath but never
 * ObsoleteDescription.
 */
namespace NetFwBase
{
    public class RenewedItem : GroupItem
    {
        public RenewedItem(GroupItem groupItem) : base(groupItem)
        {
        }

        #region Properties
        public string ObsoletePath { get; set; }
        public string ObsoleteDescription { get; set; }
        #endregion
    }
}
