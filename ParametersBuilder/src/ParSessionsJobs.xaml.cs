/*
 * Groups the parameter controls of one job, chosen by a numeric index, and answers the
 * IControlContainer queries over them. Init must run before the Get methods, because it replaces
 * the empty item list with the controls Helper.ParSearchControls gathers from LayoutRoot and sets
 * the job caption.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ParametersBuilder
{
    /// <summary>
    /// Interaction logic for ParSessionsJobs.xaml
    /// </summary>
    public partial class ParSessionsJobs : UserControl, IControlContainer
    {
        /// <summary>
        /// Empty until Init runs, so the Get methods return results for no controls before then.
        /// </summary>
        private List<object> _items = new List<object>();

        public ParSessionsJobs()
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
            // Assignments are discarded; only Init changes the list.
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

        public Dictionary<string, ControlBase> GetDependentControls()
        {
            return ControlContainer.GetDependentControls(Items);
        }

        #endregion

        public void Init(IControlContainer container, int index)
        {
            // Passes "/0" with the decimal index to the helper, so index 3 sends "/3", and the
            // caption reads "Job 3".
            _items = Helper.ParSearchControls(LayoutRoot, container, "/0", "/" + index.ToString());
            JobLabel.Text = "Job " + index.ToString();
        }
    }
}
