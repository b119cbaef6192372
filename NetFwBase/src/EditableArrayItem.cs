/*
 * GroupItem variant with integer Min and Max bounds, each zero when its markup attribute fails to
 * parse.
 */
namespace NetFwBase
{
    public class EditableArrayItem : GroupItem
    {
        public EditableArrayItem(GroupItem groupItem) : base(groupItem)
        {
        }

        #region Properties
        public int Min { get; set; }
        public int Max { get; set; }
        #endregion
    }
}
