/*
 * Edits a per-satellite yes/no array parameter and keeps it in step with a tri-state aggregate.
 * The aggregate, AggregateValue.All, is true when every item is y, false when every item is n, and
 * null when they are mixed. Item edits recompute the aggregate, and a definite aggregate pushes
 * its value to every item. EditedFromCollection flags on the aggregate and on each item stop these
 * two updates from echoing each other. Replies arrive either as numbered "n=y" pairs, which also
 * fix SatNumbers, or as a plain positional list. Saving sends one whole-array y/n value when the
 * aggregate is definite, and otherwise one set command per changed satellite.
 */
using Gnss;
using Gnss.Greis;
using NetInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ParametersBuilder
{
    public class YNSatArrayControl : YNArrayControl
    {
        private bool _enabled = true;
        private string _label = string.Empty;
        private int[] _satNumbers;

        public YNSatArrayControl()
        {
        }

        /// <summary> This value using for disable/enable control </summary>
        public AllBoolValues AggregateValue { get; private set; } = new AllBoolValues();

        /// <summary>
        /// Must run after Access and Enabled are set and before items are added: only helpers added
        /// after the CollectionChanged handler is attached get Val_PropertyChanged.
        /// </summary>
        public void Init()
        {
            AggregateValue.Access = Access;
            AggregateValue.Enabled = Enabled;

            AggregateValue.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "All")
                {
                    UpdateBoolValues(AggregateValue.All);
                }
            };

            BoolValues.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (var ext in e.NewItems)
                        {
                            ((INotifyPropertyChanged)ext).PropertyChanged += Val_PropertyChanged;
                        }

                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (var ext in e.OldItems)
                        {
                            ((INotifyPropertyChanged)ext).PropertyChanged -= Val_PropertyChanged;
                        }

                        break;
                }
            };

            Label = string.Empty;
        }

        /// <summary>
        /// The flag keeps the "All" handler from pushing the recomputed value back into the items.
        /// </summary>
        private void UpdateAllValue()
        {
            AggregateValue.EditedFromCollection = true;
            AggregateValue.All = Getll();
            AggregateValue.EditedFromCollection = false;
        }

        /// <summary>
        /// An empty collection gives true, because All holds for no items.
        /// </summary>
        private bool? Getll()
        {
            if (BoolValues == null)
            {
                return null;
            }

            //если все то y
            if (BoolValues.All(v => v.Value))
            {
                return true;
            }

            //если нет ничего то n
            if (BoolValues.All(v => !v.Value))
            {
                return false;
            }

            //если какие-то значения y, остальные n, то null
            return null;
        }

        /// <summary>
        /// Method update all values in collection of booleans
        /// </summary>
        /// <param name="val">Current value: null, true or false</param>
        private void UpdateBoolValues(bool? val)
        {
            // Skips changes that UpdateAllValue made itself.
            if (AggregateValue.EditedFromCollection)
            {
                return;
            }

            if (!val.HasValue)
            {
                //если коллекция показывает состояния всех y или n, но все галки поставлены (не было при старте) - меняем
                bool? all = Getll();
                // If the user cycles the aggregate to null while all items still agree, it is
                // flipped to the opposite value. For example, all true leads to All = false, and
                // the handler then clears every item.
                if (all.HasValue)
                {
                    AggregateValue.All = !all;
                }

                return;
            }

            // Only items that differ are touched. Each is flagged so that its own change does not
            // recompute the aggregate mid-loop.
            foreach (var bHelper in BoolValues.Where((b) => (b.Value != val.Value)))
            {
                bHelper.EditedFromCollection = true;
                bHelper.Value = val.Value;
            }
        }

        /// <summary>
        /// Command id in CommandSet, for example /par/dev/info/telneren/sn
        /// </summary>
        public string Sig
        {
            get
            {
                // Gives the part after the last '/', e.g. "/par/a/b" gives "b"; with no '/' the
                // index is -1 and the whole name is returned.
                var commandSignatureIndex = Name.LastIndexOf("/");
                if (commandSignatureIndex >= Name.Length)
                {
                    return Name;
                }

                return Name.Substring(commandSignatureIndex + 1);
            }
        }

        /// <summary>
        /// Labels of up to three characters are kept as they are; longer ones are cut to their
        /// first four characters in lowercase.
        /// </summary>
        public string LabelShort { get { return base.Label.Length <= 3 ? base.Label : base.Label.Substring(0, 4).ToLower(); } }

        public int[] SatNumbers { get { return _satNumbers; } set { _satNumbers = value; RaisePropertyChanged("SatNumbers"); } }

        /// <summary> Formated value zero index based, ignoring null elements</summary>
        public override string Value
        {
            get
            {
                // A uniform array is sent as a single "y" or "n"; a mixed one as "{y,n,...}" in
                // collection order.
                if (AggregateValue.All.HasValue)
                {
                    return AggregateValue.All.Value ? "y" : "n";
                }

                return "{" + string.Join(",", BoolValues.Select((b) => b.Value ? "y" : "n").ToList()) + "}";
            }

            set
            {
                // Text with '=' such as "x={3=y,5=n}" takes the part after the first '=' and
                // parses numbered pairs "3=y" and "5=n". Text without '=' is positional and mapped
                // onto SatNumbers.
                var val = value;
                if (value.Contains("="))
                {
                    val = value.Substring(value.IndexOf('=') + 1);
                }

                var vals = val.Trim(new char[] { '{', '}' }).Replace("\r\n", string.Empty).Split(',');
                if (value.Contains("="))
                {
                    ListOnParse(vals);
                }
                else
                {
                    ListParse(vals);
                }

                // Parsed receiver values count as unchanged.
                IsChanged = false;
                AfterSetValue();
            }
        }

        public override bool Enabled
        {
            get { return _enabled; }

            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
                AggregateValue.Enabled = value;
                // Disabling also sets the aggregate to false.
                if (!_enabled)
                {
                    AggregateValue.All = false;
                }
            }
        }

        /// <summary> Value indent in user interface</summary>
        public override string Label { get { return _label; } set { _label = value; RaisePropertyChanged("Label"); } }

        private void ListOnParse(string[] list)
        {
            foreach (string satnum in list)
            {
                var titemInfo = satnum.Split('=');
                int num;
                // Entries that are not "number=value" are skipped; any value other than "y" counts
                // as n.
                if (titemInfo.Length == 2 && int.TryParse(titemInfo[0], out num))
                {
                    UpdateList(num, (titemInfo[1] == "y"));
                }
            }

            // SatNumbers is rebuilt from every helper, so it follows the order in which satellites
            // were first seen.
            SatNumbers = BoolValues.Select((b) => b.Number).ToArray();
        }

        private void ListParse(string[] list)
        {
            int i = 0;
            foreach (string satnum in list)
            {
                // Entries beyond the known satellite numbers are ignored. SatNumbers must already
                // be set, as only the numbered form fills it.
                if (SatNumbers.Length > i)
                {
                    UpdateList(SatNumbers[i++], (satnum == "y"));
                }
            }
        }

        private void UpdateList(int num, bool val)
        {
            var numHelper = BoolValues.FirstOrDefault((b) => b.Number == num);
            if (numHelper == null)
            {
                // A satellite first seen in a reply is added as unchanged, copying this control's
                // access and enabled state.
                var help = new BooleanHelper() { Value = val, Number = num, IsChanged = false, Access = Access, Enabled = Enabled };
                BoolValues.Add(help);
            }
            else
            {
                if (numHelper.Value != val)
                {
                    // Flagged so that Val_PropertyChanged ignores this one change and the
                    // aggregate is recomputed once in AfterSetValue.
                    numHelper.EditedFromCollection = true;
                    numHelper.Value = val;
                    numHelper.IsChanged = false;
                    numHelper.Enabled = Enabled;
                }
            }
        }

        protected override void Val_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Val_PropertyChanged(sender, e);
            var helper = sender as BooleanHelper;
            if (helper == null)
            {
                return;
            }

            // The flag covers one change only and is reset here.
            if (helper.EditedFromCollection)
            {
                helper.EditedFromCollection = false;
                return;
            }

            UpdateAllValue();
        }

        private void AfterSetValue()
        {
            // Raised after parsing so bindings refresh both the formatted value and the item list,
            // then the aggregate is recomputed.
            RaisePropertyChanged("Value");
            RaisePropertyChanged("BoolValues");
            UpdateAllValue();
        }

        public override IGreisCommand[] GetSaveCommand()
        {
            var commands = new List<GreisCommand>();

            var all = AggregateValue.All;
            if (all.HasValue)
            {
                // With a definite aggregate the base command sends the single y/n Value, so
                // per-item change flags are only cleared.
                foreach (var item in BoolValues.Where((v) => v.IsChanged))
                {
                    item.IsChanged = false;
                    item.EditedFromCollection = false;
                }

                return base.GetSaveCommand();
            }
            else
            {
                foreach (var item in BoolValues.Where((v) => v.IsChanged))
                {
                    // Each changed satellite gets its own set command on "<Name>/<number>".
                    var comm = Name + "/" + item.Number;
                    commands.Add(new GreisCommand(GreisCommandType.set, comm, comm, (item.Value ? "y" : "n"), string.Empty));

                    item.IsChanged = false;
                    item.EditedFromCollection = false;
                }

                IsChanged = false;
                return commands.ToArray();
            }
        }

        public override IGreisCommand GetPrintCommand()
        {
            // While no satellite numbers are known, a list command with IsList is used instead of
            // the base print command.
            if (SatNumbers == null || SatNumbers.Length == 0)
            {
                return new GreisCommand(GreisCommandType.list, Name, Name, string.Empty, string.Empty) { IsList = true };
            }

            return base.GetPrintCommand();
        }
    }
}
