namespace ParametersBuilder
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    using NetFwBase;

    /// <summary>
    /// Sets the wrapped control's value from the main control's value through the item's value map.
    /// </summary>
    public class DependentControlBase : ControlBaseDecorator
    {
        public DependentItem DependentItem { get; private set; }

        public DependentControlBase(DependentItem dependentItem)
        {
            DependentItem = dependentItem;
        }

        /// <summary>
        /// Nothing is cached for a plain dependent item.
        /// </summary>
        public virtual void InitDependValueCashing(ControlBase main)
        {
        }

        /// <summary>
        /// A main value with no map leaves the dependent value as it is.
        /// </summary>
        public virtual void MainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var main = sender as ControlBase;
            if (e.PropertyName != "Value" || main == null || ControlBase == null)
                return;
            var map = DependentItem.ValueMap.FirstOrDefault(m => m.MainValue == main.Value);
            if (map != null)
                ControlBase.Value = map.DependValue;
        }

        public virtual void SetVisibility()
        {
            if (ControlBase == null)
                return;
            ControlBase.Visibility = DependentItem.Visibility ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
