/*
 * Fills the choice list of a main control from a second control. Each Value on the second control
 * is split into CRLF lines, parsed into Wi-Fi access points and set as the main control's
 * available values. A non-empty Error on the second control empties that list. The class also
 * watches the main control's Value so that IsChanged is restored when a value it saw before comes
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NetFwBase;
using NetInterfaces;

namespace ParametersBuilder
{
	internal class AvailValuesControlBase : ValueEventControlBase
	{
		readonly ControlBase _mainControl;
		AvailValuesItem _availValuesItem;

		string _mainValue;

		bool _mainIsChanged;

		public AvailValuesControlBase(AvailValuesItem availValues, ControlBase mainControl)
		{
			_availValuesItem = availValues;
			_mainControl = mainControl;
			_mainControl.PropertyChanged += _mainControl_PropertyChanged;
		}

		/// <summary>
		/// When the main control gets back the last non-empty value seen, its IsChanged flag is
		/// reset to what it was when that value was recorded. Null or empty values are never
		/// recorded.
		/// </summary>
		void _mainControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				if (_mainValue == _mainControl.Value)
				{
					_mainControl.IsChanged = _mainIsChanged;
				}
				if (!string.IsNullOrEmpty(_mainControl.Value))
				{
					_mainValue = _mainControl.Value;
					_mainIsChanged = _mainControl.IsChanged;
				}
			}
		}

		#region Overrides of ValueEventControlBase

		public override void OwnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Value":
					// A null Value leaves the current choices as they are, and empty lines are
					// dropped before parsing.
					if (ControlBase.Value != null)
					{
						List<WifiAccessPoint> aps =
							WifiAccessPoint.ParseReplyToWiFiAccessPointsList(
								ControlBase.Value.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
						_mainControl.AvailableObjValues = aps.Cast<object>().ToList();
					}
					break;
				case "Error":
					// A null or empty error leaves the choices in place.
					if (!string.IsNullOrEmpty(ControlBase.Error))
					{
						_mainControl.AvailableObjValues = new List<object>();
					}
					break;
			}
		}

		#endregion

		/// <summary>
		/// Does nothing until a control is attached; otherwise, the item's Visibility flag picks
		/// Visible or Collapsed.
		/// </summary>
		public virtual void SetVisibility()
		{
      if (ControlBase == null)
      {
        return;
      }
			ControlBase.Visibility = _availValuesItem.Visibility
			                           ? Visibility.Visible
			                           : Visibility.Collapsed;
		}
	}
}
