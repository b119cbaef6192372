/*
 * Groups the parameter controls of one serial port, chosen by a zero-based index, and answers the
 * IControlContainer queries over them. Init must run first: it gathers the controls under
 * LayoutRoot through Helper.ParSearchControls and stores them as the item list, and every Get
 * method hands that list to the matching ControlContainer helper.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace ParametersBuilder
{
    /// <summary>
    /// Interaction logic for ParPortSer.xaml
    /// </summary>
    public partial class ParPortSer : ItemsControl, IControlContainer
    {
        /// <summary>
        /// Starts empty, so every Get method returns results for no controls until Init replaces
        /// this list.
        /// </summary>
        private List<object> _items = new List<object>();
        public ParPortSer()
        {
            InitializeComponent();
       
        }

        #region IControlContainer Members

        public string Label { get; set; }
        public object Content { get; set; }
        public bool IsLoaded
        { get; set; }
        public bool IsTabContainer { get; set; }
        public TabControl TabControl { get; set; }
        public IEnumerable Items
        {
            get { return _items; }
            // Assignments are discarded; the list can only be replaced by Init.
            set { ;}
        }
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

        public void Init(IControlContainer container, int index)
        {
            // Passes "/a" together with the letter for this index to the helper, so index 1 sends
            // "/b".
            _items = Helper.ParSearchControls(LayoutRoot, container, "/a", "/" + IndexToChar(index));
            
            Group.Header = "Serial " + IndexToChar(index);
            Label = "Serial " + IndexToChar(index);
        }

        static char IndexToChar(int index)
        {
            // Maps 0 to 'a', 1 to 'b' and 2 to 'c'; the code adds no range check, so larger
            // indexes run past 'z'.
            return (char)(index + 97); // 97 is a 'a' in ASCII
        }

        public Dictionary<string, ControlBase> GetDependentControls()
        {
            return ControlContainer.GetDependentControls(Items);
        }
        #endregion
    }

   
}
