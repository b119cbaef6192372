/*
 * A control container that keeps its child containers in a private list alongside the visual
 * GroupList, with Add putting each child into both. The control queries hand that private list to
 * ControlContainer's static helpers, so only children passed to Add are searched.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ParametersBuilder
{
    /// <summary>
    /// Interaction logic for ListContainer.xaml
    /// </summary>
    public partial class ListContainer : ItemsControl, IControlContainer
    {
        private readonly List<object> _items = new List<object>();

        public ListContainer()
        {
            InitializeComponent();
        }

        public string Label { get; set; }
        public object Content { get; set; }
        /// <summary>
        /// Hides FrameworkElement.IsLoaded with a plain flag that the tab code sets, not the
        /// element's own load state.
        /// </summary>
        public new bool IsLoaded { get; set; }
        public bool IsTabContainer { get; set; }
        public TabControl TabControl { get; set; }
        /// <summary>
        /// Hides ItemsControl.Items so callers see only the list filled by Add; the setter ignores
        /// its value.
        /// </summary>
        public new IEnumerable Items { get { return _items; } set { } }
        public bool IsCollapsed { get; set; }

        public Dictionary<string, ControlBase> GetControls()
        {
            return ControlContainer.getControls(Items, false);
        }

        public Dictionary<string, ControlBase> GetEditedControls()
        {
            return ControlContainer.getControls(Items, true);
        }

        public Dictionary<string, ControlBase> GetConfigurationControls()
        {
            return ControlContainer.GetConfigurationControls(Items);
        }

        public Dictionary<string, ControlBase> GetReadOnlyControls()
        {
            return ControlContainer.GetReadOnlyControls(Items);
        }

        public Dictionary<string, ControlBase> GetDependentControls()
        {
            return ControlContainer.GetDependentControls(Items);
        }

        public void Add(IControlContainer container)
        {
            GroupList.Items.Add(container);
            _items.Add(container);
        }
    }
}
