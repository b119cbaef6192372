/*
 * Lists terrestrial stations and lets the user pick which of them feed stream 1 and stream 2. Init
 * takes a container whose controls are, in order, the station list and the stream 1 and stream 2
 * selections. List text is parsed into TerStation rows. A settled selection value sets the rows'
 * check boxes, and ticking a row writes the selection back as "all", "none" or Ids joined by "+".
 * The toolbar commands select or clear every row of a stream. The _streamUpdating flag stops row
 * events from writing back while rows are set in bulk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.WPF.Toolbar;
using Gnss.Greis;
using Utilities;

namespace ParametersBuilder
{
    /// <summary>
    /// Логика взаимодействия для TerrStationContainer.xaml
    /// </summary>
    public partial class TerStationListControl: ItemsControl, IControlContainer
    {
        private IControlContainer _container;


        public ObservableCollection<TerStation> Stations { get; set; } = new ObservableCollection<TerStation>();

        /// <summary>
        /// Each C1ToolbarCommand in Resources gets a binding on this control. The resource key is
        /// captured as a string so that Execute can tell the commands apart.
        /// </summary>
        public TerStationListControl()
        {
            InitializeComponent();
            foreach (var key in Resources.Keys)
            {
                if (Resources[key] is C1ToolbarCommand cmd)
                {
                    // The key is copied per iteration, so each lambda keeps its own key.
                    string keyStr = key.ToString();
                    CommandBindings.Add(
                        new CommandBinding(cmd, (s, e) => Execute(keyStr, e.Parameter), 
                            (s, e) => { e.CanExecute = true; }));
                }
            }
        }

        private void Execute(string key, object parameter)
        {
            try
            {
                // Any failure, such as a null parameter, is logged instead of propagated.
                switch (key)
                {
                    case "cmdSelectAll":
                        // The parameter "str1" targets stream 1, and any other value targets
                        // stream 2.
                        SelectAll(parameter.ToString());
                        break;
                    case "cmdDeselectAll":
                        DeselectAll(parameter.ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
        }

        private void DeselectAll(string stream)
        {
            var st1 = stream == "str1";
            // With an empty string, no Id matches, so every row is cleared. UpdateStreamValues
            // then writes a single value instead of one per row.
            UpdateStream(String.Empty, st1);
            UpdateStreamValues(st1);
        }

        private void SelectAll(string stream)
        {
            var st1 = stream == "str1";
            // Rows are set while the guard is on, and only afterwards is the selection control
            // written once.
            UpdateStream("all", st1);
            UpdateStreamValues(st1);
        }

        private void UpdateStreamValues(bool stream1)
        {
            if (stream1) UpdateStreamValue(sel1_Container.Content as ControlBase, true);
            else UpdateStreamValue(sel2_Container.Content as ControlBase, false);
        }

        public bool IsTabContainer { get; set; }

        public new IEnumerable Items
        {
            get => _container.Items;
            set { }
        }

        public string Label { get; set; }

        bool IControlContainer.IsLoaded { get; set; }


        public Dictionary<string, ControlBase> GetConfigurationControls()
        {
            return _container.GetConfigurationControls();
        }

        public Dictionary<string, ControlBase> GetControls()
        {
            return _container.GetControls();
        }

        public Dictionary<string, ControlBase> GetEditedControls()
        {
            return _container.GetEditedControls();
        }

        public Dictionary<string, ControlBase> GetReadOnlyControls()
        {
            return _container.GetReadOnlyControls();
        }

        public Dictionary<string, ControlBase> GetDependentControls()
        {
            return ControlContainer.GetDependentControls(Items);
        }


        public new object Content
        {
            get => _container.Content;
            set => _container.Content = value;
        }


        public void Init(IControlContainer container, string name)
        {
            _container = container;
            Label = name;
            // The order of the dictionary values is relied on, and at least three controls are
            // required.
            var items = container.GetControls().Values.ToList();
            items[0].PropertyChanged += StationListChanged;
            items[0].IsList = true;
            sel1_Container.Content = items[1];
            items[1].PropertyChanged += SelectChanged;
            sel2_Container.Content = items[2];
            items[2].PropertyChanged += SelectChanged;
        }

        private void StationListChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ControlBase.Value)) return;
            var s = sender as ControlBase; if (s == null) return;
            FillStationList(s.Value);
        }

        private void FillStationList(string val)
        {
            var cb1 = sel1_Container.Content as ControlBase;
            var cb2 = sel2_Container.Content as ControlBase;
            var stat = TerStation.ParseStationList(val);
            var stationsCash = Stations.ToList();
            foreach (var st in stat.Where(st => !stationsCash.Contains(st)))
            {
                Stations.Add(st);
                // A new row takes its check state from a selection only when that selection holds
                // a settled value; otherwise the row stays unchecked.
                if (cb1 != null && cb1.Value != null && !cb1.IsChanged)
                {
                    // A row counts as selected if the selection is "all" or contains its Id, so
                    // "1234+5678" checks Ids 1234 and 5678.
                    st.Stream1 = (cb1.Value == "all" || cb1.Value.Contains(st.Id));
                }
                if (cb2 != null && cb2.Value != null && !cb2.IsChanged)
                {
                    st.Stream2 = (cb2.Value == "all" || cb2.Value.Contains(st.Id));
                }
                // The handler is attached after the initial flags are set, so that loading does
                // not write back to the selections.
                st.PropertyChanged += StreamChanged;
            }
            foreach (var st in stationsCash.Where(st => !stat.Contains(st)))
            {
                Stations.Remove(st);
                // Removed rows are detached so they can no longer write into the selections.
                st.PropertyChanged -= StreamChanged;
            }
        }

        private void StreamChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TerStation.Stream1) ||
                e.PropertyName == nameof(TerStation.Stream2))
            {
                UpdateStreamValues(e.PropertyName == nameof(TerStation.Stream1));
            }
        }

        private void SelectChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ControlBase.IsChanged)) return;
            var s = sender as ControlBase; if (s == null || s.IsChanged) return;
            // The stream is chosen by "/1" in the control's Name; any other name means stream 2.
            UpdateStream(s.Value, s.Name.Contains("/1"));
        }

        /// <summary>
        /// This flag is true only while UpdateStream runs. Each row setter raises a notification,
        /// and without the flag every row would rewrite the selection mid-loop.
        /// </summary>
        private bool _streamUpdating;
        private void UpdateStream(string val, bool stream1)
        {
            _streamUpdating = true;
            foreach (var st in Stations)
            {
                var t = (val == "all" || val.Contains(st.Id));
                if (stream1) st.Stream1 = t;
                else st.Stream2 = t;
            }
            _streamUpdating = false;
        }

        private void UpdateStreamValue(ControlBase control, bool stream1)
        {
            if (_streamUpdating) return;
            // An empty Stations list counts as all selected and gives "all". Otherwise, with rows
            // 0101, 0202 and 0303 where only the first and third are checked, the result is
            // "0101+0303".
            if (Stations.All(x => stream1 ? x.Stream1 : x.Stream2)) control.Value = "all";
            else if (Stations.All(x => stream1 ? !x.Stream1 : !x.Stream2)) control.Value = "none";
            else
            {
                var res = Stations.Where(x => stream1 ? x.Stream1 : x.Stream2).Select(x => x.Id).ToArray();
                control.Value = string.Join("+", res);
            }

        }
    }


    public class TerStation: System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        public string Num { get; set; }

        public string Type { get; set; }

        public string Id { get; set; }

        public string Status { get; set; }

        private bool _stream1;
        public bool Stream1 
        { 
            get => _stream1; 
            set
            {
                _stream1 = value;
                // The setter raises the notification even when the value is unchanged.
                RaisePropertyChanged(nameof(Stream1));
            } 
        }

        private bool _stream2;
        public bool Stream2 
        { 
            get => _stream2;
            set
            {
                _stream2 = value;
                RaisePropertyChanged(nameof(Stream2));
            } 
        }


        public static TerStation[] ParseStationList(string value)
        {
            var res = new List<TerStation>();
            // Each match is a word type, a four-digit Id and a word status, followed by any
            // commas. For example, "A,0123,ok,B,0456,ok" gives two rows numbered "00" and "01". A
            // match always has five groups, so the check passes.
            var r = new Regex(@"((\w+),(\d{4}),(\w+),*)");
            var index = 0;
            for (var match = r.Match(value.Replace(" ", "")); match.Success; match = match.NextMatch(), index++)
            {
                if (match.Groups.Count >= 4)
                {
                    res.Add(new TerStation() { Num = index.ToString("00"), Type = match.Groups[2].Value, Id = match.Groups[3].Value, Status = match.Groups[4].Value });
                }
            }
            return res.ToArray();
        }
    }
}
