/*
 * Edits a Cartesian position as four child controls: a datum code plus X, Y and Z. The nested base
 * control is the data context. Its Value getter formats the children into "{SYS,X,Y,Z}" text, and
 * its setter splits such text back into them. A child that becomes changed marks the whole control
 * changed, and clearing the parent's flag clears every child. The outer control reads the children
 * into a Cartesian object, lets callers set the datum choices and checks that all four fields are
 * filled.
 */
using System.Globalization;
using System.Windows.Controls;
using Utilities;

namespace ParametersBuilder
{
  /// <summary>
  /// Interaction logic for Cartesian.xaml
  /// </summary>
  public partial class CartesianPositionControl : UserControl
  {
    private readonly CartesianBaseControl _baseControl;


    #region ICartesianPositionControl Members

    /// <summary>
    /// Parses X, Y and Z with the invariant culture, so an empty or malformed field throws here,
    /// unlike Value, which falls back to zero. CheckControls rules out empty fields beforehand but
    /// not malformed ones.
    /// </summary>
    public Cartesian Cartesian
    {
      get
      {
        var cartesian = new Cartesian
        {
          X = double.Parse(_baseControl.X.Value, CultureInfo.InvariantCulture),
          Y = double.Parse(_baseControl.Y.Value, CultureInfo.InvariantCulture),
          Z = double.Parse(_baseControl.Z.Value, CultureInfo.InvariantCulture),


        };
        cartesian.EllipsoidString= _baseControl.Sys.Value;
        return (cartesian);

      }
    }


    #endregion

    #region Constructors

    public CartesianPositionControl(object toolTip, string name)
    {
      _baseControl = new CartesianBaseControl(toolTip) { Name = name };
      DataContext = _baseControl;
      InitializeComponent();
    }

    public ControlBase GetBase()
    {
      return _baseControl;
    }

    public void SetDatums(System.Collections.Generic.List<string> datums)
    {
      _baseControl.Sys.AvailableValues = datums;
    }

    public bool CheckControls()
    {
      return _baseControl.CheckControls();
    }
    #endregion

    public static string SetCartesian(Cartesian cartesian)
    {
      return SetCartesian(cartesian.EllipsoidString, cartesian.X, cartesian.Y, cartesian.Z);
    }

    /// <summary>
    /// Uses the invariant culture. X and Y always get a sign and eight decimals, Z gets a sign and
    /// four, and the fifth slot is always empty. For example, SYS "W84" with x 1.5, y -2 and z 3
    /// gives "{W84,+1.50000000,-2.00000000,+3.0000}".
    /// </summary>
    private static string SetCartesian(string sys, double x, double y, double z)
    {
      //Value (System,X,Y,Z,Scal)
      //System 3 Character String
      //X Double
      //Y Double
      //Z Double
      //Scal (optional) Boolean true means Scale and Rotate site using ITRF to given datum
      return string.Format(CultureInfo.InvariantCulture, "{{{0},{1:+0.00000000;-0.00000000},{2:+0.00000000;-0.00000000},{3:+0.0000;-0.0000}{4}}}", sys, x, y, z, string.Empty);
    }

    public class CartesianBaseControl : ControlBase
    {
      public ControlBase Sys { get; set; }
      public ControlBase X { get; set; }
      public ControlBase Y { get; set; }
      public ControlBase Z { get; set; }

      private readonly System.Collections.Generic.List<ControlBase> _list = new System.Collections.Generic.List<ControlBase>();

      public CartesianBaseControl(object toolTip)
      {
        ToolTip = toolTip;
        Sys = new ControlBase();
        X = new ControlBase();
        Y = new ControlBase();
        Z = new ControlBase();
        // Replaces the list from the field initializer so that it holds these four children, which
        // the IsChanged setter clears.
        _list = new System.Collections.Generic.List<ControlBase> { Sys, X, Y, Z };
        foreach (ControlBase controlBase in _list)
        {
          controlBase.PropertyChanged += c_PropertyChanged;
        }
        Sys.AvailableValues = new System.Collections.Generic.List<string>();
        // Z starts out with an error set before any value is entered.
        Z.Error = "error";
      }

      /// <summary>
      /// Only a child turning changed spreads to the parent; a child set back to unchanged leaves
      /// the parent's flag as it is.
      /// </summary>
      private void c_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName != "IsChanged")
        {
          return;
        }
        var controlBase = sender as ControlBase;
        if (controlBase == null)
        {
          return;
        }
        if (!controlBase.IsChanged)
        {
          return;
        }
        IsChanged = true;
      }

      public override string Value
      {
        get
        {
          // Empty or unparsable coordinates become zero through TryParse, so bad coordinate text
          // does not throw here. The datum text passes through unchanged.
          double x;
          double.TryParse(X.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x);
          double y;
          double.TryParse(Y.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out y);
          double z;
          double.TryParse(Z.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out z);
          return SetCartesian(Sys.Value, x, y, z);
        }
        set
        {
          // Parsed text with fewer than four parts is ignored and leaves the children unchanged.
          // Plus signs are removed, so the fields hold plain numbers such as "1.5".
          string[] items = ParseUtils.ParseCartesian(value);
          if (items.Length < 4)
            return;
          this.Sys.Value = items[0];
          X.Value = items[1].Replace("+", "");
          Y.Value = items[2].Replace("+", "");
          Z.Value = items[3].Replace("+", "");
        }
      }

      public override bool IsChanged
      {
        get
        {
          return _isChanged;
        }
        set
        {
          _isChanged = value;
          // Setting false also clears all four children; setting true does not touch them.
          if (!value)
          {
            foreach (ControlBase controlBase in _list)
            {
              controlBase.IsChanged = false;
            }
          }
          RaisePropertyChanged("IsChanged");
        }
      }

      /// <summary>
      /// Checks only that all four texts are non-empty, not that the numbers parse.
      /// </summary>
      public bool CheckControls()
      {
        return (!string.IsNullOrEmpty(Sys.Value) && !string.IsNullOrEmpty(X.Value) && !string.IsNullOrEmpty(Y.Value) && !string.IsNullOrEmpty(Z.Value));
      }
    }
  }
}
