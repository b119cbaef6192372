/*
 * WPF content presenter that also carries one configuration parameter: its name, its string value,
 * display metadata and access mode. Most setters raise PropertyChanged so bindings refresh.
 * Writing Value marks the control as changed, and ValueObj feeds Value through ToString, so both
 * paths end in the same change flag. From Name and Value it builds GREIS set and print commands
 * and plain modem command strings, which subclasses can override. Replace and ReplaceThis rename a
 * control by substring substitution and give it its own copy of the tooltip.
 */
namespace ParametersBuilder
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;

    using Gnss.Greis;

    #endregion

    public class ControlBase : ContentPresenter, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Protected, so subclasses can write it directly, which skips the change flag and the
        /// notifications of the Value setter.
        /// </summary>
        protected string _value;

        private string _error;

        protected bool _isChanged;

        private bool _enabled = true;

        private List<string> _availableValues;

        private List<object> _availableObjValues;

        private readonly Dictionary<string, ControlBase> _controls = new Dictionary<string, ControlBase>();

        /// <summary>
        /// Written only through ValueObj, whose setter keeps Value in step with it.
        /// </summary>
        private object _valueObj;

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties
        public string Resource { get; set; }
        /// <summary>
        /// Grid placement is kept as strings; the defaults put the control in column 0, row 0,
        /// spanning one column.
        /// </summary>
        public string GridColumn { get; set; } = "0";

        public string GridRow { get; set; } = "0";

        public string GridColumnSpan { get; set; } = "1";

        public virtual string Label { get; set; }

        public string Name { get; set; }

        public virtual string Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Assigning the same string does nothing: IsChanged is not set and no notification
                // is raised.
                if (_value == value)
                {
                    return;
                }

                _value = value;
                // IsChanged is set before the Value notification, so handlers already see the flag
                // as true; nothing in this class clears it again.
                IsChanged = true;
                RaisePropertyChanged("Value");
            }
        }
        
        public List<string> AvailableValues
        {
            get => _availableValues;

            set
            {
                _availableValues = value;
                RaisePropertyChanged("AvailableValues");
            }
        }

        public bool IsStandAlone { get; set; }

        /// <summary>
        /// Returns the keys of _controls as a new list, so callers can change the list without
        /// touching the map.
        /// </summary>
        public List<string> GetList()
        {
            return _controls.Select(pair => pair.Key).ToList();
        }

        public virtual string Error
        {
            get
            {
                return _error;
            }

            set
            {
                _error = value;
                RaisePropertyChanged("Error");
            }
        }

        public virtual bool Enabled
        {
            get
            {
                return _enabled;

            }

            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// ControlContainer.getControls in edited mode keeps only the controls whose flag is true.
        /// </summary>
        public virtual bool IsChanged
        {
            get
            {
                return _isChanged;
            }

            set
            {
                _isChanged = value;
                RaisePropertyChanged("IsChanged");
            }
        }

        /// <summary>
        /// Copied onto the print command built by GetPrintCommand.
        /// </summary>
        public virtual bool IsList { get; set; } = false;

        public string Comment { get; set; }

        /// <summary>
        /// The constructor sets this to Rw. ControlContainer.GetConfigurationControls keeps only Rw
        /// controls, and GetReadOnlyControls filters nested entries on R.
        /// </summary>
        public Access Access { get; set; }

        public string Condition { get; set; }

        public string ConditionValue { get; set; }

        public bool ResetRequired { get; set; }

        public string ParType { get; set; }

        public string Units { get; set; }

        public string Description { get; set; }

        public bool UseObsolete { get; set; }

        public List<object> AvailableObjValues
        {
            get => _availableObjValues;

            set
            {
                _availableObjValues = value;
                RaisePropertyChanged("AvailableObjValues");
            }
        }

        public object ValueObj
        {
            get => _valueObj;

            set
            {
                // Null is ignored, so ValueObj cannot be cleared once it is set. The comparison is
                // reference equality on object, so an equal number in a new box still counts as a
                // change.
                if (value == null || _valueObj == value)
                {
                    return;
                }

                _valueObj = value;

                RaisePropertyChanged("ValueObj");
                // Value is updated after the ValueObj notification, so its own no-op check,
                // IsChanged and notification follow; for example, ValueObj 5 gives Value "5".
                Value = _valueObj.ToString();
            }
        }

        public bool Blocked { get; set; } = false;

        #endregion

        #region Public Methods And Operators

        public ControlBase()
        {
            Access = Access.Rw;
        }

        /// <summary>
        /// Builds a renamed clone. Only Label, AvailableValues (the same list instance), Style and
        /// a duplicated tooltip carry over, and Access goes back to the constructor default Rw.
        /// string.Replace substitutes every occurrence, so Name "0/10" with search "0" and replace
        /// "1" becomes "1/11". ToolTip must hold a ControlToolTip, or the cast throws.
        /// </summary>
        public ControlBase Replace(string search, string replace)
        {   
            var toolTip = ((ControlToolTip)ToolTip).Dup();
            var newName = Name.Replace(search, replace);
            toolTip.Name = newName;

            var controlBase = new ControlBase
                                  {
                                      Label = Label,
                                      Name = newName,
                                      AvailableValues = AvailableValues,
                                      ToolTip = toolTip,
                                      Style = Style
                                  };

            // The clone is set as its own Content.
            controlBase.Content = controlBase;
            return controlBase;
        }

        /// <summary>
        /// Renames this control in place. The tooltip is duplicated first, so any other control
        /// that shares the old tooltip object keeps its name.
        /// </summary>
        public void ReplaceThis(string search, string replace)
        {
            var toolTip = ((ControlToolTip)ToolTip).Dup();
            var newName = Name.Replace(search, replace);
            toolTip.Name = newName;
            Name = newName;
            ToolTip = toolTip;
        }

        /// <summary>
        /// The base behaviour is one set command carrying Name and Value; overrides may return
        /// several commands.
        /// </summary>
        public virtual IGreisCommand[] GetSaveCommand()
        {
            var ret = new List<IGreisCommand> { new GreisCommand(GreisCommandType.set, Name, Name, Value, string.Empty) };

            return ret.ToArray();
            
        }

        public virtual IGreisCommand GetPrintCommand()
        {
            return new GreisCommand(GreisCommandType.print, Name, Name, string.Empty, string.Empty)
                       {
                           IsList = IsList
                       };
        }

        /// <summary>
        /// Base controls contribute no configuration commands.
        /// </summary>
        public virtual List<IGreisCommand> ApplyConfiguration()
        {
            return new List<IGreisCommand>();
        }
    
        public virtual List<string> GetModemSendCommand()
        {
            // For this name, values 42 and 2 are each translated into two fixed command strings.
            // Any other LINK PROT value falls through to the generic form below.
            if (Name == "LINK PROT")
            {
                if (Value == "42")
                {
                    return new List<string> { "LINK PROT 2", "LINK RTR 1" };
                }

                if (Value == "2")
                {
                    return new List<string> { "LINK PROT 2", "LINK RTR 0" };
                }
            }

            // LINK SCRAM with value 1 is sent as 255; other values use the generic form.
            if (Name == "LINK SCRAM" && Value == "1")
            {
                return new List<string> { Name + " 255" };
            }


            // The generic form is the name, one space, then the value; Name "LINK X" with Value
            // "5" gives "LINK X 5", and a null Value leaves a trailing space.
            return new List<string> { Name + " " + Value };
        }

        public virtual string GetModemPrintCommand()
        {
            return Name;
        }

        /// <summary>
        /// The base returns the string Value itself; subclasses may convert it to a typed object
        /// for ValueObj.
        /// </summary>
        public virtual object ValueToValueObj()
        {
            return Value;
        }

        #endregion

        #region Methods

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
