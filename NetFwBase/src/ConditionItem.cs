namespace NetFwBase
{
    /// <summary>
    ///  Parameter element that depends on the value of MainItem.
    /// </summary>
    public class ConditionItem : GroupItem
    {
        public ConditionItem(GroupItem groupItem) : base(groupItem)
        {
        }

        #region Properties
        public string MainItem { get; set; }
        public string MainValue { get; set; }
        public string OwnValue { get; set; }
        public Condition Condition { get; set; }
        public ConditionLevel Level { get; set; }
        #endregion
    }
}
