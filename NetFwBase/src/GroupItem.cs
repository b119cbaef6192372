/*
 * Common base for every markup item. XmlMarkupReader parses the shared attributes once into a
 * plain GroupItem, and each subclass takes them over through the protected copy constructor.
 * Defaults here stand whenever the markup leaves an attribute empty.
 */
namespace NetFwBase
{
    /// <summary>
    /// Corresponding children parameter group of web interface
    /// </summary>
    public class GroupItem : Resetable
    {
        #region Properties
        public string Path { get; set; }
        public string Handler { get; set; }
        /// <summary>
        /// Setters are internal, so only code in this assembly, such as XmlMarkupReader, can change
        /// the layout defaults "0", "0" and "1".
        /// </summary>
        public string Column { get; internal set; } = "0";
        public string Row { get; internal set; } = "0";
        public string ColumnSpan { get; internal set; } = "1";
        public string HorAlign { get; set; }
        public string[] HandlerModels { get; set; } = new string[0];
        public string Style { get; set; }
        public string[] StyleModels { get; set; } = new string[0];
        public bool IsList { get; set; }
        public string Label { get; set; }
        public string ToolTip { get; set; }
        #endregion
        #region Constructors
        public GroupItem()
        {
        }

        /// <summary>
        /// The arrays are assigned by reference, so the new item shares its HandlerModels,
        /// StyleModels and ResetExclude arrays with the source item.
        /// </summary>
        protected GroupItem(GroupItem groupItem)
        {
            Path = groupItem.Path;
            Handler = groupItem.Handler;
            Reset = groupItem.Reset;
            ResetExclude = groupItem.ResetExclude;
            Label = groupItem.Label;
            Column = groupItem.Column;
            Row = groupItem.Row;
            ColumnSpan = groupItem.ColumnSpan;
            HorAlign = groupItem.HorAlign;
            HandlerModels = groupItem.HandlerModels;
            Style = groupItem.Style;
            StyleModels = groupItem.StyleModels;
            IsList = groupItem.IsList;
        }

        #endregion
    }
}
