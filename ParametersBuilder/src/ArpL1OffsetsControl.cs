/*
 * Shows the easting, northing and height offsets for an antenna type. When a watched control
 * reports a change, its value becomes the antenna type, and that type renames the offsets control
 * from a stored template. Once the offsets control gets a non-empty Value, the "{x,y,z}" text is
 * parsed into three bindable properties. Init must run first, because it picks the offsets control
 * and stores its name as the template. The AntennaTypeChanged flag is shared state: it gates
 * IsLoaded and makes GetControls hand out the offsets control only once per change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using NetFwBase;
using Utilities;

namespace ParametersBuilder
{
  /// <summary>
  /// Interaction logic for ArpL1OffsetsControl.xaml
  /// </summary>
  public partial class ArpL1OffsetsControl : IControlContainer, INotifyPropertyChanged
  {
    public ArpL1OffsetsControl()
    {
      InitializeComponent();
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    #region IControlContainer Members

    public string Label { get; set; }

    private bool _isLoaded;


    /// <summary>
    /// Reports loaded only while the loaded flag is set and an antenna type change is pending.
    /// Loading the offsets or calling GetControls clears the pending change.
    /// </summary>
    public bool IsLoaded
    {
      get { return AntennaTypeChanged && _isLoaded; }
      set { _isLoaded = value; }
    }

    public bool IsTabContainer { get; set; }
    public TabControl TabControl { get; set; }
    public System.Collections.IEnumerable Items { get; set; }

    public bool IsCollapsed { get; set; }

    /// <summary>
    /// Returns the offsets control once per antenna type change and clears the flag, so a second
    /// call before the next change returns an empty dictionary.
    /// </summary>
    public Dictionary<string, ControlBase> GetControls()
    {

      if (AntennaTypeChanged)
      {
        AntennaTypeChanged = false;
        return new Dictionary<string, ControlBase> { { AntennaOffsets.Name, AntennaOffsets } };
      }

      return new Dictionary<string, ControlBase>();
    }

    public Dictionary<string, ControlBase> GetEditedControls()
    {
      return new Dictionary<string, ControlBase>();
    }

    public Dictionary<string, ControlBase> GetConfigurationControls()
    {
      return new Dictionary<string, ControlBase>();
    }

    public Dictionary<string, ControlBase> GetReadOnlyControls()
    {
      return new Dictionary<string, ControlBase>();
    }

    /// <summary>
    /// Goes through GetControls, so calling it also uses up the pending change.
    /// </summary>
    public Dictionary<string, ControlBase> GetDependentControls()
    {
      return GetControls();
    }

    #endregion

    double _easting;
    public double Easting
    {
      get { return _easting; }
      set
      {
        _easting = value;
        RaisePropertyChanged("Easting");
      }
    }

    double _northing;
    public double Northing
    {
      get { return _northing; }
      set
      {
        _northing = value;
        RaisePropertyChanged("Northing");
      }
    }

    double _heightOffset;
    public double HeightOffset
    {
      get { return _heightOffset; }
      set
      {
        _heightOffset = value;
        RaisePropertyChanged("HeightOffset");
      }
    }

    string _antennaType = String.Empty;
    public string AntennaType
    {
      get { return _antennaType; }
      set
      {
        // Null or empty input leaves the type, the flag and the offsets control's name untouched.
        if (String.IsNullOrEmpty(value))
        {
          return;
        }
        AntennaTypeChanged = true;
        _antennaType = value;
        // Fills the template's [ID] placeholder with the type after removing any NONE text and
        // trimming. For example, template "X [ID]" with type "ABC NONE" gives "X ABC", and type
        // "NONE" alone gives "X".
        AntennaOffsets.Name = _parTemplate.Replace("[ID]", _antennaType.Replace("NONE", "").Trim()).Trim();
        RaisePropertyChanged("AntennaType");
      }
    }

    public ControlBase AntennaOffsets { get; set; }

    bool _antennaTypeChanged = false;

    public bool AntennaTypeChanged
    {
      get { return _antennaTypeChanged; }
      set { _antennaTypeChanged = value; }
    }

    /// <summary>
    /// Takes the first control in the container's dictionary as the offsets control, so an empty
    /// container throws here. It keeps that control's current name as the template that AntennaType
    /// later fills in.
    /// </summary>
    public void Init(IControlContainer container, string name)
    {
      Label = name;
      List<ControlBase> controlBases = container.GetControls().Values.ToList();
      AntennaOffsets = controlBases[0];
      _parTemplate = AntennaOffsets.Name;
    }

    /// <summary>
    /// Reacts only to IsChanged events from the control that carries the antenna type, and takes
    /// that control's Value as the new type.
    /// </summary>
    internal void OnAntChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName != "IsChanged")
      {
        return;
      }
      var mainControl = sender as ControlBase;
      // Subscribing before AntennaType is set means a Value change raised while the type is
      // applied is already heard.
      AntennaOffsets.PropertyChanged += AntennaOffsetsPropertyChanged;
      AntennaType = mainControl.Value;
    }

    string _parTemplate;

    /// <summary>
    /// Waits for a non-empty Value on the offsets control. It then loads the parsed offsets, ends
    /// the pending change and unsubscribes. Empty values keep the handler attached.
    /// </summary>
    private void AntennaOffsetsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName != "Value")
      {
        return;
      }
      if (!string.IsNullOrEmpty(AntennaOffsets.Value))
      {
        SetAntennaOffsets(ParseOffsets(AntennaOffsets.Value));
        AntennaTypeChanged = false;
        AntennaOffsets.PropertyChanged -= AntennaOffsetsPropertyChanged;
      }
    }

    private void SetAntennaOffsets(double[] offsets)
    {
      // Zeroing first means text with fewer than three numbers leaves all three offsets at zero
      // rather than mixing old and new values.
      ClearOffsets();
      if (offsets.Length < 3)
      {
        return;
      }
      Easting = offsets[0];
      Northing = offsets[1];
      HeightOffset = offsets[2];
    }

    /// <summary>
    /// Reads the first "{a,b,c}" group in the text as invariant-culture numbers in the order
    /// easting, northing, height, so "{1.5,-2,0.25}" gives [1.5, -2, 0.25]. Null or empty input
    /// throws, text without such a group gives an empty array, and a part that is not a number
    /// makes double.Parse throw.
    /// </summary>
    public static double[] ParseOffsets(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        throw new ArgumentNullException("value");
      }

      var regular = new Regex(@"{(.+?),(.+?),(.+?)}");
      Match offsets = regular.Match(value);
      if (!offsets.Success)
      {
        return new double[] { };
      }
      return new List<double>
                                    {
                                      double.Parse(offsets.Groups[1].Value, CultureInfo.InvariantCulture), //Easting - X
                                      double.Parse(offsets.Groups[2].Value, CultureInfo.InvariantCulture), //Northing - Y
                                      double.Parse(offsets.Groups[3].Value, CultureInfo.InvariantCulture) //Height offset
                                    }.ToArray();
    }

    /// <summary>
    /// Each assignment raises its own change event, so bound views get three notifications.
    /// </summary>
    public void ClearOffsets()
    {
      Easting = 0;
      Northing = 0;
      HeightOffset = 0;
    }
  }
}
