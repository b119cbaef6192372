/*
 * Shows a terrestrial beam list and marks the current beam. Init takes a container whose first
 * control holds the current beam and whose second holds the beam list. When the list's Value
 * changes, the text is parsed into TerBeam rows in Beams. When the current-beam control settles,
 * each row whose Name occurs in that value gets Current set. Most IControlContainer members
 * forward to the wrapped container, so Init must run before they are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Utilities;

namespace ParametersBuilder
{
    /// <summary>
    /// Логика взаимодействия для TerrastarBeamControl.xaml
    /// </summary>
    public partial class TerrastarBeamControl: ItemsControl, IControlContainer
    {
        /// <summary>
        /// Null until Init; the forwarding members throw a NullReferenceException before then.
        /// </summary>
        private IControlContainer _container;
        public ObservableCollection<TerBeam> Beams { get; set; } = new ObservableCollection<TerBeam>();

        public TerrastarBeamControl()
        {
            InitializeComponent();
        }

        public bool IsTabContainer { get; set; }

        /// <summary>
        /// Reads through to the wrapped container, and assignments are ignored.
        /// </summary>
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
            // The dictionary's value order is relied on: index 0 is the current beam and index 1
            // is the list. Fewer than two controls throws.
            var items = container.GetControls().Values.ToList();
            items[1].IsList = true;
            items[1].PropertyChanged += BaemListChanged;
            // FillBeamList later reads the current-beam control back from this container.
            curBeam_Container.Content = items[0];  
            items[0].PropertyChanged += CurrentBeamChanged;
        }

        private void CurrentBeamChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ControlBase.IsChanged)) return;
            // The handler acts only when IsChanged turns false, as when a value is loaded, so
            // edits in progress do not move the mark.
            var s = sender as ControlBase; if (s == null || s.IsChanged) return;
            UpdateCurrentBeam(s.Value);
        }

        private void UpdateCurrentBeam(string val)
        {
            foreach (var st in Beams)
            {
                // This is a substring test, so the value "E10" marks both "E10" and a beam named
                // "E1".
                st.Current = val.Contains(st.Name);
            }
        }

        private void BaemListChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ControlBase.Value)) return;
            var s = sender as ControlBase; if (s == null) return;
            // The handler reacts to Value changes only; other property notifications from the list
            // control are ignored.
            FillBeamList(s.Value);
        }

        private void FillBeamList(string val)
        {
            var stat = TerBeam.ParseBeamList(val);
            var stationsCash = Beams.ToList();
            // TerBeam keeps reference equality, so each reparse adds every parsed beam and then
            // removes every earlier one.
            foreach (var st in stat.Where(st => !stationsCash.Contains(st)))
            {
                Beams.Add(st);
            }
            // The removal loop iterates over the snapshot, so Beams can be modified while the loop
            // runs.
            foreach (var st in stationsCash.Where(st => !stat.Contains(st)))
            {
                Beams.Remove(st);
            }
            // The parsed beams are new objects, so they are marked again from the settled
            // current-beam value.
            var cur = curBeam_Container.Content as ControlBase;
            if (cur != null && cur.Value != null && !cur.IsChanged) UpdateCurrentBeam(cur.Value);
        }

        private void beam_dg_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Current gets no generated grid column of its own.
            if (e.PropertyName == "Current")
            {
                e.Column.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }


    public class TerBeam: System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        public string Num { get; set; }

        public string Freq { get; set; }

        public string Rate { get; set; }

        public string Name { get; set; }

        public string Reg { get; set; }
        
        public string SVLong { get; set; }
        public string Access { get; set; }
        public string Elev { get; set; }

        private bool _current;
        public bool Current 
        { 
            get => _current; 
            set
            {
                _current = value;
                RaisePropertyChanged(nameof(Current));
            }

        }


        /// <summary>
        /// Num is the zero-based match index as two digits, so the first beam is "00" and the
        /// second is "01".
        /// </summary>
        public static TerBeam[] ParseBeamList(string value)
        {
            var res = new List<TerBeam>();
            // Groups: 2 freq and 3 rate are digits, 4 name, 5 a single word character, 6 SVLong, 7
            // access digits, 8 elev, which may be empty. Lazy, so each beam of a one-line list is a match.
            var r = new Regex(@"({(\d+),(\d+),(.+?),(\w),(.+?),(\d+),(.*?)})");
            var index = 0;
            // Spaces are removed and "{{"/"}}" are collapsed. For example, "{ {1,2,AB,x,3W,4,5} }"
            // becomes "{1,2,AB,x,3W,4,5}", which is one match.
            for (var match = r.Match(value.Replace(" ","").Replace("{{","{").Replace("}}","}")); match.Success; match = match.NextMatch(), index++)
            {
                // A match always has nine groups (group 0 plus the eight captures), so both checks
                // pass and Elev is always set. Elev is empty when its field is blank.
                if (match.Groups.Count >= 8)
                {
                    var item = new TerBeam() { 
                        Num = index.ToString("00"), 
                        Freq = match.Groups[2].Value, 
                        Rate = match.Groups[3].Value, 
                        Name = match.Groups[4].Value, 
                        Reg = match.Groups[5].Value, 
                        SVLong = match.Groups[6].Value, 
                        Access = match.Groups[7].Value };
                    if (match.Groups.Count >= 9)
                    {
                        item.Elev = match.Groups[8].Value;
                    }
                    res.Add(item);
                }
            }
            return res.ToArray();
        }
    }
}
