/*
 * Builds the editor for one receiver port's message output, backed by two ControlBase objects that
 * GetBase hands out together. The list control reads "/par/out/dev/<port>:on" and passes every new
 * Value to the nested Base. Base parses that text into messages and matches it against the known
 * message sets. It then shows the result as a set name in Output plus a Period. If no set matches,
 * Base keeps the raw text as a user-defined output. Edits flow back the other way: GetSaveCommand
 * and ApplyConfiguration turn Output and Period into commands that first disable the port's output
 * and then enable the chosen messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AuxControls;
using Gnss;
using Gnss.Greis;
using Gnss.Messages;
using NetFwBase;
using NetInterfaces;
using LocalResources;

namespace ParametersBuilder.SingleConrols
{
    /// <summary>
    /// Логика взаимодействия для PortOutput.xaml
    /// </summary>
    public partial class PortOutput
    {
        /// <summary>
        /// Bound as the DataContext and holds the editable state; the list control only feeds it.
        /// </summary>
        private readonly Base _baseControl;
        private readonly ControlBase _outListControl;
        /// <summary>
        /// Set once the control is loaded; the generator handler depends on it.
        /// </summary>
        private ComboBox _comboBox;

        public PortOutput(NetFwBase.GroupItem item, INotifyPropertyChanged imodeControl)
        {
            InitializeComponent();
            // Marked as standalone and given Content so the container can place this view itself.
            _baseControl = new Base(item.Path)
            {
                IsStandAlone = true,
                Name = "OutPort:" + item.Path,
                Label = item.Path,
                Content = this
            };
            DataContext = _baseControl;
            // Read-only carrier of the receiver's current message list for this port; its Value
            // text is the input Base parses.
            _outListControl = new OutControlBase()
            {
                Name = "/par/out/dev/" + item.Path + ":on",
                IsList = true,
            };

            // Every Value change on the list control, including the first reply, reaches Base
            // through this subscription.
            _outListControl.PropertyChanged += _baseControl.OutListControlPropertyChanged;
            if (imodeControl != null)
            {
                // Only an "Enabled" change on a ControlBase is acted on; any other sender or
                // property is ignored.
                imodeControl.PropertyChanged += EnabledChanged;
            }
        }

        private void EnabledChanged(object sender, PropertyChangedEventArgs e)
        {
            var control = sender as ControlBase;
            if (control == null)
            {
                return;
            }

            if (e.PropertyName == "Enabled")
            {
                IsEnabled = control.Enabled;
                _baseControl.Enabled = control.Enabled;
            }
        }

        public List<ControlBase> GetBase()
        {
            // Both are returned so the caller registers the visible editor and the list that fills
            // it.
            return new List<ControlBase>() { _baseControl, _outListControl };
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // The combo box lives in the template, so it can only be found after loading; if it is
            // missing, item tooltips are never set.
            var combo = output.FindChild<ComboBox>("avalCombo");
            if (combo == null)
            {
                return;
            }

            _comboBox = combo;
            combo.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Containers exist only once generation reaches ContainersGenerated, so earlier status
            // changes are skipped.
            if (_comboBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            foreach (var item in _comboBox.Items.Cast<Object>().Select(item => (ComboBoxItem)_comboBox.ItemContainerGenerator.ContainerFromItem(item)).Where(container => container.Content != null))
            {
                // Each visible set name gets its description as a tooltip, or the name itself when
                // no set matches.
                item.ToolTip = _baseControl.GetMessageDescription(item.Content.ToString());
            }
        }

        /// <summary>
        /// Composite parameter for one port: Output picks a message set by name and Period scales
        /// its rate.
        /// </summary>
        private class Base : ControlBase
        {
            private readonly string _port;
            /// <summary>
            /// Holds the "none" set and the base correction sets, the only sets that can be matched
            /// against a reply, described or built as a custom request.
            /// </summary>
            private readonly List<OutMsgSet> _msgSet = new List<OutMsgSet>();
            /// <summary>
            /// Source of the base correction sets and the predefined sets.
            /// </summary>
            private readonly PortsOutput _outputs = new PortsOutput();
            private string _error;

            public Base(string port)
            {
                _port = port;

                Output = new ControlBase();
                Period = new ControlBase();

                Output.PropertyChanged += CPropertyChanged;
                Period.PropertyChanged += CPropertyChanged;

                var sets = new List<string>();

                // The "none" set comes first in both the name list and _msgSet, so it is the first
                // candidate when matching.
                var noneSet = new OutMsgSet(SetType.None);
                sets.Add(noneSet.Name);
                _msgSet.Add(noneSet);

                foreach (var baseSet in _outputs.BaseCorrectionSets)
                {
                    sets.Add(baseSet.Name);
                    _msgSet.Add(baseSet);
                }

                // Predefined sets are only added as choices; GetSaveCommand finds them again by
                // name in _outputs.
                foreach (var predefSet in _outputs.PredifSets)
                {
                    sets.Add(predefSet.Name);
                }

                Output.AvailableValues = sets;

                if (ToolTip == null || string.IsNullOrEmpty(ToolTip.ToString()))
                {
                    ToolTip = Constants.OutputTooltip + _port;
                }
            }

            public ControlBase Output { get; set; }

            public ControlBase Period { get; set; }

            /// <summary>
            /// Gives the matching set's SetMaxLength divided by the period, cut to an int, e.g.
            /// 9600 with period "0.5" gives 19200. A Period that does not parse counts as 1, and no
            /// matching set gives 0, so the caller adds no traffic line.
            /// </summary>
            private int CalculateLength()
            {
                double period;
                if (!double.TryParse(Period.Value, out period))
                {
                    period = 1;
                }

                return (int)_msgSet.Where(set => set.Name == Output.Value).Select(set => set.SetMaxLength / period).FirstOrDefault();
            }

            private string GetDescription()
            {
                return _msgSet.Where(set => set.Name == Output.Value).Select(set => set.Description).FirstOrDefault();
            }

            private void CPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Reacts only when Output or Period becomes changed, not when the flag is cleared.
                if (e.PropertyName != "IsChanged" || !((ControlBase)sender).IsChanged)
                {
                    return;
                }

                // Re-enables Period, which SetUserDefined disables, as soon as the user edits
                // either part.
                Period.Enabled = true;
                SetToolTip();
            }

            private void SetToolTip()
            {
                // With no period or the "none" choice, the tooltip falls back to the generic port
                // text.
                if (Period.Value == null || Output.Value == Constants.OutputNone)
                {
                    ToolTip = Constants.OutputTooltip + _port;
                }
                else
                {
                    ToolTip = GetDescription();
                    var speed = CalculateLength();
                    if (speed > 0)
                    {
                        ToolTip = ToolTip + "\r\n Max traffic: " + speed + " bit/s.";
                    }
                }
            }

            public void OutListControlPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != "Value")
                {
                    return;
                }

                // Clears any earlier error before a new reply is parsed.
                Error = "";

                var outCollection = new List<OutMsg>();

                var value = ((ControlBase)sender).Value;

                // Drops everything up to the first '=' so that only the braced message list
                // remains.
                var ind = value.IndexOf("=") + 1;
                if (ind > 0)
                {
                    value = value.Substring(ind);
                }

                // Each match is type/id={rate,second}, e.g. "T/M1={0.5,x}" gives type "T", id "M1"
                // and rate "0.5". The second value is not kept.
                var regex = new System.Text.RegularExpressions.Regex(@"([A-Za-z0-9]+?)/([A-Za-z0-9]+?)={(.+?),(.+?)}");
                for (var match = regex.Match(value); match.Success; match = match.NextMatch())
                {
                    var type = match.Groups[1].Value;
                    // Enum.Parse throws when the type text does not name a MessageType member.
                    var outType = (MessageType)Enum.Parse(typeof(MessageType), type);
                    var msgId = match.Groups[2].Value;
                    var rate = match.Groups[3].Value;
                    outCollection.Add(new OutMsg() { Type = outType, MsgID = msgId, Rate = rate, IsDefaultRate = false });
                }

                // Text that holds no recognisable message entries, other than an empty "{}", is
                // kept verbatim as a user-defined output.
                if (outCollection.Count == 0 && value != "{}")
                {
                    SetUserDefined(value);
                }
                else
                {
                    foreach (var set in _msgSet)
                    {
                        double period;
                        // Compare decides whether the parsed messages form this set and reports
                        // the period it implies.
                        if (set.Compare(outCollection, out period))
                        {
                            Output.Value = set.Name;
                            // Values taken from the receiver are shown without being marked as
                            // edits, so no save is triggered.
                            Output.IsChanged = false;
                            Period.Value = period.ToString();
                            Period.IsChanged = false;
                            Period.Enabled = true;
                            
                            break;
                        }

                        SetUserDefined(value);
                    }
                }

                // The tooltip shows the message list text the receiver reported, plus the traffic
                // estimate when one can be computed.
                if (Output.Value != Constants.OutputNone)
                {
                    ToolTip = value;
                    if (CalculateLength() > 0)
                    {
                        ToolTip = ToolTip + "\r\n Max traffic: " + CalculateLength() + " bit/s.";
                    }
                }
                else
                {
                    ToolTip = Constants.OutputTooltip + _port;
                }
            }

            /// <summary>
            /// Shows the "user defined" choice with Period fixed to "1" and locked. The raw text,
            /// without line breaks, is kept in Value, which ApplyConfiguration later sends back as
            /// an em command.
            /// </summary>
            private void SetUserDefined(string value)
            {
                Output.Value = Constants.UserDefined;
                Output.IsChanged = false;
                Period.Value = "1";
                Period.IsChanged = false;
                Period.Enabled = false;
                Value = value.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            public override bool IsChanged
            {
                // Changed state is derived only from the two sub-controls; assigning true has no
                // effect, and false clears both.
                get { return Output.IsChanged || Period.IsChanged; }
                set
                {
                    if (!value)
                    {
                        Output.IsChanged = false;
                        Period.IsChanged = false;
                    }
                }
            }

            public override string Error
            {
                get
                {
                    return _error;
                }

                set
                {
                    // This exact error text is not stored while the chosen set name contains
                    // "TELNEREN".
                    if (value.Equals("{2,,wrong 2nd parameter}", StringComparison.Ordinal)
                        && Output.Value.Contains("TELNEREN"))
                    {
                        return;
                    }

                    _error = value;
                    RaisePropertyChanged("Error");
                }
            }

            public override List<IGreisCommand> ApplyConfiguration()
            {
                // Save commands come first, so the port is disabled before any message is
                // re-enabled.
                var list = GetSaveCommand().ToList();
                if (Output.Value == Constants.UserDefined)
                {
                    // A user-defined list is re-sent as received, with each '=' turned into ':',
                    // e.g. "a/b={1,0}" becomes "a/b:{1,0}".
                    list.Add(new GreisCommand(GreisCommandType.em, "em ", "dev/" + _port, Value.Replace("=", ":"), string.Empty));
                }

                //add comment
                foreach (var command in list)
                {
                    // Every command is tagged with the port and an _em or _dm suffix, chosen by
                    // whether its text contains "em,".
                    if (command.GetCommand.Contains("em,"))
                    {
                        command.Comment = _port + "_em";
                    }
                    else
                    {
                        command.Comment = _port + "_dm";
                    }
                }

                return list;
            }

            public override IGreisCommand[] GetSaveCommand()
            {
                var setValue = Output.Value;
                var predefSet = _outputs.PredifSets.FirstOrDefault(s => s.Name == setValue);

                // The list always starts with a dm_port command for this port, so a "none" or
                // user-defined choice yields that command alone here.
                var retList = new List<IGreisCommand>() { new GreisCommand(GreisCommandType.dm_port, Name, string.Empty, "dev/" + _port, string.Empty) };
                if (predefSet != null)
                {
                    // A predefined set builds its own em commands with rate "1"; Period is not
                    // used.
                    retList.AddRange(predefSet.BuildEm("dev/" + _port, "1"));
                }
                else
                {
                    foreach (var set in _msgSet.Where((s) => s.Name == setValue))
                    {
                        // The "none" set adds nothing, so the port's output just stays disabled.
                        if (set.Type != SetType.None)
                        {
                            retList.Add(new GreisCommand(GreisCommandType.em, Name, "dev/" + _port, set.BuildCustomRequest(Period.Value), string.Empty));
                        }
                    }
                }

                return retList.ToArray();
            }

            private void DispatchedStatus(string data)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Error = data;
                    }));
            }

            public string GetMessageDescription(string name)
            {
                // The first set with this name wins; names outside _msgSet, such as predefined
                // sets, come back unchanged.
                foreach (var set in _msgSet.Where(set => set.Name == name))
                {
                    return set.Description;
                }

                return name;
            }
        }
    }
}
