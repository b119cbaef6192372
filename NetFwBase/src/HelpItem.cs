namespace NetFwBase
{
    public class HelpItem : GroupItem
    {
        public HelpItem(GroupItem groupItem) : base(groupItem)
        {
        }

        #region Properties
        /// <summary>
        /// Value of enabled MainItem param
        /// </summary>
        public string CheckValue { get; set; }
        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }
        #endregion
    }
}
