/*
 * Keeps an index control in step with an editable array. When the array's Index changes, the
 * control shows that index counted from one. When the control's Value changes, it is turned back
 * into a zero-based index and passed to the array's CheckFreq along with the control's IsChanged
 * flag. The control's Error and IsChanged are copied onto the array.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NetFwBase;
using Utilities;

namespace ParametersBuilder
{
  internal class ArrayIndexControlBase : ValueEventControlBase
  {
    readonly ArrayIndexItem _arrayIndexItem;
    private readonly EditableArrayControlBase _arrayControl;

    public ArrayIndexControlBase(EditableArrayControlBase arrayControl, ArrayIndexItem arrayIndexItem)
    {
      _arrayControl = arrayControl;
      _arrayControl.PropertyChanged += IndexPropertyChanged;
      _arrayIndexItem = arrayIndexItem;
    }

    private void IndexPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName != "Index")
      {
        return;
      }
      // Shows the zero-based index counted from one, so index 0 appears as "1".
      ControlBase.Value = (_arrayControl.Index + 1).ToString();
    }
    #region Overrides of ValueEventControlBase

    public override void OwnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          case "Value":
            // Converts back to zero-based, so "3" becomes 2. A value that is not an integer
            // throws, is logged below and is not passed on.
            _arrayControl.CheckFreq(int.Parse(ControlBase.Value) - 1, ControlBase.IsChanged);
            break;
          case "Error":
            _arrayControl.Error = ControlBase.Error;
            break;
          case "IsChanged":
            _arrayControl.IsChanged = ControlBase.IsChanged;
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.TraceError(ex);
      }
    }

    #endregion

    /// <summary>
    /// Does nothing until a control is attached; after that, the item's Visibility flag picks
    /// Visible or Collapsed.
    /// </summary>
    public void SetVisibility()
    {
      if (ControlBase == null)
      {
        return;
      }
      ControlBase.Visibility = _arrayIndexItem.Visibility
                                 ? Visibility.Visible
                                 : Visibility.Collapsed;
    }
  }
}
