/*
 * Decides whether a dependent parameter may be applied by comparing a condition control's value
 * with the value the item expects, testing for either equality or inequality. When the comparison
 * fails, it builds a message naming the parameter and the unmet condition. The item's level then
 * decides the outcome: show an error and refuse, ask the user, or apply anyway.
 */
using System.Globalization;
using AuxControls;
using NetFwBase;

namespace ParametersBuilder
{
    public class ConditionController
    {
        private readonly ConditionItem _conditionItem;

        public ConditionController(ConditionItem dependentItem, ControlBase conditionControl)
        {
            _conditionItem = dependentItem;
            _conditionControl = conditionControl;
        }

        private readonly ControlBase _conditionControl;

        public bool CheckCondition(string title)
        {
            bool conditionResult = false;
            string operation = string.Empty;
            // Double quotes and outer spaces are removed from both sides first, so a quoted "ON"
            // matches a bare ON.
            string conditionValue = _conditionControl.Value.Replace("\"", "").Trim();
            string mainValue = _conditionItem.MainValue.Replace("\"", "").Trim();
            // A condition other than Equal or NotEqual leaves the result false and the operator
            // empty, so it always falls through to the level check below.
            switch (_conditionItem.Condition)
            {
                case Condition.Equal:
                    conditionResult = conditionValue == mainValue;
                    operation = "=";
                    break;
                case Condition.NotEqual:
                    operation = "ǂ";
                    conditionResult = conditionValue != mainValue;
                    break;
            }
            if (conditionResult)
            {
                return true;
            }
            // The message shows the item's main value as stored, with its quotes still in place.
            string message = string.Format(CultureInfo.CurrentUICulture, "Parameter {0} will not apply so {1}{2}{3}", title, _conditionControl.Label, operation, _conditionItem.MainValue);
            // Block always refuses, Confirmation applies only on Yes, and any other level applies
            // anyway.
            switch (_conditionItem.Level)
            {
                case ConditionLevel.Block:
                    UIUtilities.ShowErrorMessageBox(message);
                    return false;
                case ConditionLevel.Confirmation:
                    return UIUtilities.ShowConfirmationMessageBox(message) == System.Windows.MessageBoxResult.Yes;
              
                default:
                    return true;
            }
        }
    }
}
