/*
 * Two WPF template selectors choose a checkbox DataTemplate for an item. Each looks the template
 * up in the resources reachable from the container element, and chooses by the item's type and its
 * Access value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ParametersBuilder
{
    /// <summary>
    /// Класс для выбора темплейта для BooleanHelper
    /// </summary>
    public class CheckboxTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Picks "ActiveCheckBox" for a BooleanHelper with Rw access, "ReadOnlyCheckBox" for any
        /// other access, and "DefaultCheckBoxTemplate" for items of another type or null items;
        /// FindResource throws if the key cannot be found.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;

            // Without a FrameworkElement container there is no resource scope to search, so no
            // template is chosen.
            if (element == null) return null;
            var checkbox = item as BooleanHelper;
            if (checkbox == null)
            {
                return element.FindResource("DefaultCheckBoxTemplate") as DataTemplate;
            }
            else if (checkbox.Access == Access.Rw)
            {
                return element.FindResource("ActiveCheckBox") as DataTemplate;
            }
            return element.FindResource("ReadOnlyCheckBox") as DataTemplate;
        }
    }

    public class AllCheckboxTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Same decision as CheckboxTemplateSelector, but keyed on AllBoolValues items and the
        /// "ActiveAllCheckBox" and "ReadOnlyAllCheckBox" keys.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;

            if (element == null) return null;
            var checkbox = item as AllBoolValues;
            if (checkbox == null)
            {
                return element.FindResource("DefaultCheckBoxTemplate") as DataTemplate;
            }
            else if (checkbox.Access == Access.Rw)
            {
                return element.FindResource("ActiveAllCheckBox") as DataTemplate;
            }
            return element.FindResource("ReadOnlyAllCheckBox") as DataTemplate;
        }
    }
}
