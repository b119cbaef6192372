/*
 * Shows the receiver's TCP connection status by reading the "/par/net/stat/tcpd" list parameter
 * with access R. The reply is split into up to five labelled slots, each bound to the view. The
 * parameter is display-only: its Value getter always gives an empty string, so only the setter,
 * which parses the receiver's reply, carries data.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ParametersBuilder.SingleConrols
{
    /// <summary>
    /// Логика взаимодействия для TcpStatIP.xaml
    /// </summary>
    public partial class TcpStatIP
    {
        private readonly Base _baseControl;

        public TcpStatIP()
        {
            InitializeComponent();
            // Set to a list with access R so the parameter is only read from the receiver.
            _baseControl = new Base() { Name = "/par/net/stat/tcpd", IsList = true, Access = Access.R };
            DataContext = _baseControl;
            // Content is set after construction because the view and the control each point to the
            // other.
            _baseControl.Content = this;
        }

        public List<ControlBase> GetBase()
        {
            return new List<ControlBase>() { _baseControl };
        }

        /// <summary>
        /// Holds one "ip:port" string per connection letter a to e for binding.
        /// </summary>
        private class Base : ControlBase
        {
            #region properties
            private string _portA;
            private string _portB;
            private string _portC;
            private string _portD;
            private string _portE;

            public virtual string portA
            {
                get
                {
                    return _portA;
                }

                set
                {
                    _portA = value;
                    RaisePropertyChanged("portA");
                }
            }

            public virtual string portB
            {
                get
                {
                    return _portB;
                }

                set
                {
                    _portB = value;
                    RaisePropertyChanged("portB");
                }
            }

            public virtual string portC
            {
                get
                {
                    return _portC;
                }

                set
                {
                    _portC = value;
                    RaisePropertyChanged("portC");
                }
            }

            public virtual string portD
            {
                get
                {
                    return _portD;
                }

                set
                {
                    _portD = value;
                    RaisePropertyChanged("portD");
                }
            }

            public virtual string portE
            {
                get
                {
                    return _portE;
                }

                set
                {
                    _portE = value;
                    RaisePropertyChanged("portE");
                }
            }
#endregion

            public override string Value
            {
                get
                {
                    // Always empty, since the status is never written back.
                    return string.Empty;
                }

                set
                {
                    // All slots are cleared first, so a connection missing from a new reply shows
                    // as blank.
                    portA = portB = portC = portD = portE = string.Empty;
                    Regex regex = new Regex(@"{([0-9\.]+?),([0-9]+?),([a-e]+?)}");
                    for (var match = regex.Match(value); match.Success; match = match.NextMatch())
                    {
                        var ip = match.Groups[1].Value;
                        var port = match.Groups[2].Value;
                        var param = match.Groups[3].Value;
                        var str = ip + ":" + port;
                        // A letter group longer than one character, such as "ab", matches no case
                        // and is skipped.
                        switch (param)
                        {
                            case "a":
                                {
                                    portA = str;
                                    break;
                                }
                            case "b":
                                {
                                    portB = str;
                                    break;
                                }
                            case "c":
                                {
                                    portC = str;
                                    break;
                                }
                            case "d":
                                {
                                    portD = str;
                                    break;
                                }

                            case "e":
                                {
                                    portE = str;
                                    break;
                                }
                        }
                    }
                }
            }
        }
    }
}
