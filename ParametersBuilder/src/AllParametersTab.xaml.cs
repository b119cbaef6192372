/*
 * Shows a tree of parameter tabs built from XML markup and keeps each leaf tab in step with the
 * receiver set as its data context. Setting Receiver drops the cached MarkupBuilder and rebuilds
 * the tabs through LoadedHandler and InitParams. Each tab selection raises OnParamSetChangedEvent,
 * which the constructor wires to ReadParams, so the selected tab's parameters are printed from the
 * receiver. ApplyParams sends the save commands of edited controls and then reads the same tab
 * back. Tab containers hold a nested TabControl as their Content, so lookup, selection and
 * clearing recurse through those levels, while the remaining handlers serve editable arrays,
 * push-action combos, radio buttons and Wi-Fi lists in the templates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using AuxControls;
using Controllers.Receiver;
using Gnss.Greis;
using Gnss.RcModels;
using NetInterfaces;
using Utilities;
using TextBlock = System.Windows.Controls.TextBlock;

namespace ParametersBuilder
{
    /// <summary>
    /// Interaction logic for AllParametersTab.xaml
    /// </summary>
    public partial class AllParametersTab
    {
        /// <summary>
        /// Created on the first InitParams and reset to null whenever Receiver changes, so the next
        /// InitParams builds from the current model; the Lazy postpones loading both XML files
        /// until Value is first read.
        /// </summary>
        private Lazy<MarkupBuilder> _builder;

        public AllParametersTab()
        {
            InitializeComponent();
            // Ties every selection reported by TabControlSelectionChanged to a read of that set;
            // the handler is an async lambda, so raising the event does not wait for the read to
            // finish.
            OnParamSetChangedEvent += async (s, e) => await ReadParams(e.ParamSet);
        }

        /// <summary>
        /// Relative to the executing assembly's folder, because GetParamsBuilder combines it with
        /// that directory.
        /// </summary>
        public string Markup { get; set; } = Path.Combine("Resources", "ParamsMarkup.xml");
        /// <summary>
        /// Kept as the fallback when a receiver reports no model, since the Receiver setter uses
        /// value.Model ?? Model.
        /// </summary>
        public string Model { get; set; } = "Unknown";

        public RcModelProperties ModelProps { get; set; }
        /// <summary>
        /// When set, LoadedHandler picks a model-dependent first tab and may collapse some tab
        /// items.
        /// </summary>
        public bool ModemParams { get; set; }
        public bool IsMultiAnt { get; set; }
        public IActivityState Status { get; set; } = new ActivityState();

        public event EventHandler<ParamSetChangedArgs> OnParamSetChangedEvent;

        /// <summary>
        /// The receiver whose parameters the tabs show: its model picks the markup variants, and each
        /// tab selected is read from it. Another receiver gets its tabs built anew (now if shown,
        /// else when next loaded).
        /// </summary>
        public IGnssViewModel Receiver
        {
            get => DataContext as IGnssViewModel;
            set
            {
                DataContext = value;
                // A null receiver only clears the data context; the built tabs, model and builder
                // stay as they were.
                if (value == null)
                    return;
                Model = value.Model ?? Model;
                ModelProps = RcModelPropertiesCreator.Create(Model);
                IsMultiAnt = value.IsMultiAnt;
                // Dropping the builder and the tabs' data context makes the next InitParams build
                // a fresh tree; LoadedHandler rebuilds at once only when the control is visible
                // and no tab is selected.
                _builder = null;
                tabControl.DataContext = null;
                // Both arguments are unused by the handler, so null event args are acceptable
                // here.
                LoadedHandler(this, null);
            }
        }

        /// <summary>
        /// Prints every parameter of the set; each reply is tagged with its control's name. Values
        /// read are no edits, so the flags are cleared once all are set (dependents follow mains).
        /// </summary>
        public async Task ReadParams(IControlContainer set)
        {
            if (set == null || Receiver == null)
                return;
            // Stand-alone controls are left out of the batch print and keep whatever values they
            // have.
            var controls = set.GetControls().Values.Where(c => !c.IsStandAlone).ToList();
            Receiver.StartAction(RcParameterAction.Reading);
            IGreisReply[] replies;
            try
            {
                // All print commands go out in one request; replies are matched back by Comment
                // equal to the control's Name, so a control without a matching reply keeps its
                // previous Value and Error.
                replies = await Receiver.GetParams(controls.Select(c => c.GetPrintCommand()).ToArray());
            }
            catch (Exception ex)
            {
                // Called from selection events: a lost receiver is reported, not thrown.
                Receiver.FinishError(ex.Message);
                return;
            }
            foreach (var c in controls)
            {
                var reply = replies.FirstOrDefault(r => r.Comment == c.Name);
                // A failed reply puts its raw text into Error and leaves Value unchanged.
                if (reply != null && reply.Ok)
                    c.Value = reply.Reply?.Trim();
                else if (reply != null)
                    c.Error = reply.Raw?.Trim();
            }
            // Runs only after every value has been set, so values coming from the receiver leave
            // no control marked as edited; controls whose reply failed are cleared too.
            controls.ForEach(c => c.IsChanged = false);
            Receiver.FinishAction(OperationResult.Success);
        }

        /// <summary>
        /// Writes the edited parameters of the selected tab, shows the receiver's error if any, and
        /// reads the tab back.
        /// </summary>
        public async Task ApplyParams()
        {
            var set = SelectedTabSet;
            if (set == null || Receiver == null)
                return;
            // Each edited control may yield several save commands; SelectMany flattens them in
            // control order.
            var commands = set.GetEditedControls().Values.SelectMany(c => c.GetSaveCommand()).ToArray();
            // With nothing edited there is no write, no status change and no read-back.
            if (commands.Length == 0)
                return;
            Receiver.StartAction(RcParameterAction.Writing);
            // A null or empty string from SendCommands means success; any other text is the
            // receiver's error and is both recorded and shown in a message box.
            var error = await Receiver.SendCommands(commands);
            if (string.IsNullOrEmpty(error))
                Receiver.FinishAction(OperationResult.Success);
            else
            {
                Receiver.FinishError(error);
                UIUtilities.ShowErrorMessageBox(error);
            }
            // The read-back runs after an error as well, replacing edited values with what the
            // receiver now holds and clearing the change flags.
            await ReadParams(set);
        }

        /// <summary>
        /// Reads the innermost selected tab; ReadParams returns at once when nothing is selected.
        /// </summary>
        private async void ReadClick(object sender, RoutedEventArgs e) => await ReadParams(SelectedTabSet);

        private async void ApplyClick(object sender, RoutedEventArgs e) => await ApplyParams();

        public MarkupBuilder GetParamsBuilder(string basePath, string markupPath, ResourceDictionary resources, string model, List<string> bltPorts)
        {
            // Both XML paths are resolved against the directory of the executing assembly, not the
            // working directory.
            var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (location == null)
                return null;
            var fwBase = XDocument.Load(Path.Combine(location, basePath));
            var markup = XDocument.Load(Path.Combine(location, markupPath));
            return new MarkupBuilder(fwBase, markup, resources, model, bltPorts, IsMultiAnt);
        }

        public void InitParams()
        {
            // A new Lazy is made only when none exists, so repeated calls reuse the loaded markup;
            // ModelProps must already be set, because its BltPorts is read when the Lazy runs.
            if (_builder == null)
                _builder = new Lazy<MarkupBuilder>(() => 
                    GetParamsBuilder(Path.Combine("Resources", "FwBase.xml"), Markup, Resources, Model, ModelProps.BltPorts));

            // BuildTab runs on every call and creates new containers, so each InitParams replaces
            // the whole tab tree.
            tabControl.DataContext = _builder.Value.BuildTab();
        }

        /// <summary>
        /// Returns the first RefPositionHandler among the container's items, or null when there is
        /// none or enumerating the items throws.
        /// </summary>
        private static RefPositionHandler GetRefPosition(IControlContainer controlContainer)
        {
            try
            {
                return controlContainer.Items.OfType<RefPositionHandler>()
                    .Select(item => item).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IControlContainer SelectedTabSet => GetTab(tabControl);

        public bool Expanded { get; set; }

        /// <summary>
        /// Descends through tab containers, whose Content is a TabControl, to the selected leaf
        /// set; returns null as soon as any level has no selection.
        /// </summary>
        private static IControlContainer GetTab(Selector tab)
        {
            if (tab.SelectedItem == null)
                return null;
            var container = (IControlContainer) tab.SelectedItem;
            if (!container.IsTabContainer)
                return container;
            return GetTab((TabControl) container.Content);
        }

        public List<IControlContainer> GetAllTabs()
        {
            return GetAllTabs(tabControl);
        }

        /// <summary>
        /// Flattens the tab tree depth first into leaf containers in item order; items that are not
        /// IControlContainer are skipped, and any exception is logged while the leaves found so far
        /// are returned.
        /// </summary>
        public static List<IControlContainer> GetAllTabs(ItemsControl tab)
        {
            var res = new List<IControlContainer>();
            try
            {
                foreach (var container in tab.Items.OfType<IControlContainer>())
                {
                    if (container.IsTabContainer)
                        res.AddRange(GetAllTabs((ItemsControl)container.Content));
                    else
                        res.Add(container);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            return res;
        }

        private void TabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made while the control is hidden start no receiver reads.
            if (!IsVisible || e.AddedItems.Count == 0)
                return;
            // SelectionChanged bubbles up from inner selectors as well; when the added item is not
            // a container, a source TabControl supplies its DataContext instead, and any other
            // source is ignored.
            var container = e.AddedItems[0] as IControlContainer;
            if (container == null)
            {
                var tab = e.OriginalSource as TabControl;
                if (tab != null)
                    container = tab.DataContext as IControlContainer;
                else
                    return;
            }
            OnParamSetChangedEvent?.Invoke(this, new ParamSetChangedArgs { ParamSet = container });
        }

        public void SelectTab(string tab)
        {
            SelectTab(tabControl, tab);           
        }

        /// <summary>
        /// Searches depth first for a leaf whose Label equals inTab and selects it in its own
        /// selector; when the match lies in a nested container, that container becomes the
        /// selection of the top-level tabControl. Returns whether a match was found.
        /// </summary>
        public bool SelectTab(Selector tab, string inTab)
        {
            foreach (var item in tab.Items)
            {
                var cont = item as ControlContainer;
                // The first item that is not a ControlContainer ends the search at this level with
                // no match.
                if (cont == null)
                    return false;
                if (cont.Content is Selector)
                {
                    if (!SelectTab(cont.Content as Selector, inTab))
                        continue;
                    tabControl.SelectedItem = cont;
                    return true;
                }
                if (cont.Label != inTab)
                    continue;
                tab.SelectedItem = item;
                return true;
            }
            return false;
        }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // Builds only when visible and nothing is selected yet, so reloading an already built
            // control keeps its selection.
            if (!IsVisible || tabControl.SelectedIndex > -1)
                return;
            InitParams();
            // With ModemParams set, some model strings start on tab index 1 or 2 instead; for one
            // model prefix, tab items whose header contains " d" are collapsed before falling
            // through to index 0.
            if (ModemParams)
            {
                if (Model == "TRIUMPH2")
                {
                    tabControl.SelectedIndex = 1;
                    return;
                }
                if (Model.StartsWith("ALPHA"))
                {
                    tabControl.SelectedIndex = 2;
                    return;
                }
                if (Model.StartsWith("TRIUMPH3"))
                {

                    foreach (var child in UiHelper.GetChildren(tabControl, true))
                    {
                        var i = child as TabItem;
                        if (i != null && i.Header.ToString().Contains(" d"))
                            i.Visibility = Visibility.Collapsed;
                    }
                }
            }
            // Changing the selection from none raises SelectionChanged, which reads the first tab
            // from the receiver.
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Marks every container, nested ones included, as not loaded; null items are skipped.
        /// </summary>
        private void ClearParams(ItemsControl control)
        {
            foreach (var paramsTab in control.Items.Cast<IControlContainer>().Where(paramsTab => paramsTab != null))
            {          
                paramsTab.IsLoaded = false;
                if (paramsTab.IsTabContainer)
                    ClearParams(paramsTab.Content as TabControl);
            }
        }

        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            // Runs when the control unloads, so every tab is treated as not loaded afterwards.
            ClearParams(tabControl);
        }

        private void TextBlockMouseMove(object sender, MouseEventArgs e)
        {
            var tblock = sender as TextBlock;
            // An empty tooltip is filled with the text block's own text on hover; a null tooltip
            // stays null.
            if (tblock != null && tblock.ToolTip != null && string.IsNullOrEmpty(tblock.ToolTip.ToString()))
                tblock.ToolTip = tblock.Text;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {    
        }

        /// <summary>
        /// Disables the other children of the StackPanel that holds the combo while the enclosing
        /// control's value is "on", and enables them for any other value.
        /// </summary>
        private void PushActionSelectionChanged(object sender, RoutedEventArgs e)
        {
            var combo = sender as ComboBox;
            if (combo == null) return;
            var control = UiHelper.FindVisualParent<ControlBase>(combo);
            var other = UiHelper.FindVisualParent<StackPanel>(combo).Children.Cast<UIElement>()
                .Where(child => child != control);
            foreach (var el in other)
                el.IsEnabled = control.Value != "on";
        }

        public void SelectedTab(int index)
        {
            tabControl.SelectedIndex = 1;
        }

        private void AddArrayClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            // Acts only when the ancestor ControlBase is an EditableArrayControlBase.
            var control = UiHelper.FindVisualParent<ControlBase>(button) as EditableArrayControlBase;
            if (control == null) return;
            control.AddNew();
        }

        private void DeleteTemplateClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            // The row's StringObject is flagged as deleted before Delete is called on the
            // enclosing array control, so the flag is already set when Delete runs.
            var item = UiHelper.FindVisualParent<ListBoxItem>(button);
            var so = item.DataContext as StringObject;
            if (so != null)
                so.Deleted = true;
            var control = UiHelper.FindVisualParent<ControlBase>(button) as EditableArrayControlBase;
            if (control == null) return;
            control.Delete();
        }

        private static void SetEditing(DependencyObject elem, bool val)
        {
            // Sets Editing on the StringObject behind the ListBoxItem that holds elem; other data
            // contexts are left alone.
            var item = UiHelper.FindVisualParent<ListBoxItem>(elem);
            var so = item.DataContext as StringObject;
            if (so != null)
                so.Editing = val;
        }

        private void EditTemplateClick(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it from bubbling to handlers above the button.
            e.Handled = true;
            var button = sender as Button;
            if (button == null) return;
            SetEditing(button, true);
        }

        private void OkTemplateClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            SetEditing(button, false);
            // The search for the array control starts from the ListBox, outside the item template
            // that holds the button.
            var control = UiHelper.FindVisualParent<ControlBase>(UiHelper.FindVisualParent<ListBox>(button)) as EditableArrayControlBase;
            if (control == null) return;
            // Marks the array as changed once an edit is confirmed; a later ReadParams clears the
            // flag again.
            control.IsChanged = true;
        }

        private void FreqChecked(object sender, RoutedEventArgs e)
        {
            // A checked radio button inside an array's ListBox calls SetIndex on the enclosing
            // array control.
            var listBox = UiHelper.FindVisualParent<ListBox>(sender as RadioButton);
            if (listBox == null) return;
            var control = UiHelper.FindVisualParent<ControlBase>(listBox) as EditableArrayControlBase;
            if (control == null) return;
            control.SetIndex();
        }

        private void WifiComboBox_Selected(object sender, SelectionChangedEventArgs e)
        {
            var wifiCombo = sender as ComboBox;
            if (wifiCombo == null)
                return;
            var control = UiHelper.FindVisualParent<ControlBase>(wifiCombo);
            if (control == null)
                return;
            // The first added item is cast to WifiAccessPoint, and its Ssid becomes the enclosing
            // control's Value; a selection that removes items without adding any changes nothing.
            if (e.AddedItems.Count > 0)
            {
                var ap = (WifiAccessPoint)e.AddedItems[0];
                control.Value = ap.Ssid;
            }
        }

        private void ComboBox_TextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
