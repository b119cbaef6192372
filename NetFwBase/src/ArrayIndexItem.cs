/*
 * GroupItem variant with an array item name and a visibility flag that defaults to false.
 */
namespace NetFwBase
{
    public class ArrayIndexItem : GroupItem
    {
        public string ArrItem { get; set; }
        public bool Visibility { get; set; }

        public ArrayIndexItem(GroupItem groupItem) : base(groupItem)
        {
        }
    }
}
