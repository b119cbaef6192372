using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NetFwBase;

namespace ParametersBuilder
{
    public partial class MarkupBuilder
    {
        /// <summary>
        /// A leaf category becomes one container, shown through its panel style. It is its own Content,
        /// and its Items (groups and controls) are what the Get*Controls walkers read.
        /// </summary>
        private IControlContainer GetContent(Category cat)
        {
            var items = GetItems(cat);
            var res = new ControlContainer { Label = cat.Name, Items = items, ItemsSource = items, Style = (Style) _resources[cat.Panel] };
            res.Content = res;
            return res;
        }

        /// <summary>
        /// A container without items of its own lists every parameter at its path. A group becomes a
        /// container in its panel style, which its handler may replace or drop.
        /// </summary>
        private List<object> GetItems(IContainer container)
        {
            var items = new List<object>();
            if (container.Items.Count == 0 && !string.IsNullOrEmpty(container.Path))
                AddToPanel(items, FindParamsByNode(FindNodeByPath(container.Path), container.GetRecursively));
            foreach (var item in container.Items)
            {
                if (item is Group group)
                {
                    var groupItems = GetItems(group);
                    var box = new ControlContainer { Label = group.Name, Items = groupItems, ItemsSource = groupItems, Style = (Style) _resources[group.Panel] };
                    var handled = GroupHandler.ParseHandler(group.Handler, group, box, _model, _bltPorts);
                    if (handled != null)
                        items.Add(handled);
                }
                else if (item is GroupItem groupItem)
                    AddItem(items, groupItem);
            }
            return items;
        }

        /// <summary>
        /// Adds the controls of one markup item, then tunes them by the item's kind. The order
        /// matters: the Tune/Handle methods act on the last control in the panel, and the WithHelp
        /// styles read the Resource that StyleGroupItem records.
        /// </summary>
        private void AddItem(List<object> panel, GroupItem item)
        {
            var pars = FindParamsByNode(FindNodeByPath(item.Path), false).ToList();
            var first = panel.Count;
            AddToPanel(panel, pars);
            var controls = panel.Skip(first).Cast<ControlBase>().ToList();
            if (item is EditableArrayItem && controls.Count > 0)
            {
                GroupHandler.HandleEditableArrayItem(panel, (EditableArrayItem) item, controls.Last());
                controls[controls.Count - 1] = (ControlBase) panel.Last();
            }
            var handler = !string.IsNullOrEmpty(item.Handler) && (item.HandlerModels.Length == 0 || item.HandlerModels.Contains(_model));
            var style = !string.IsNullOrEmpty(item.Style) && (item.StyleModels.Length == 0 || item.StyleModels.Contains(_model));
            for (var i = 0; i < controls.Count; i++)
            {
                var c = controls[i];
                if (!string.IsNullOrEmpty(item.Label))
                    c.Label = item.Label;
                c.GridColumn = item.Column;
                c.GridRow = item.Row;
                c.GridColumnSpan = item.ColumnSpan;
                c.IsList |= item.IsList;
                c.ResetRequired = item.ResetRequired(_model);
                if (style)
                    GroupHandler.StyleGroupItem(c, item.Style);
                if (handler)
                    GroupHandler.HandleGroupItem(c, pars[i], item.Handler, _model);
            }
            if (handler)
                GroupHandler.HandleGroupItem(panel, item);
            if (controls.Count == 0)
                return;

            if (item is DependentItem dependentItem)
            {
                var dependent = item is DependPropItem ? new DependPropControlBase((DependPropItem) item) : new DependentControlBase(dependentItem);
                GroupHandler.TuneDependentItem(panel, dependent);
                var main = panel.OfType<ControlBase>().FirstOrDefault(c => c.Name == dependentItem.MainItem);
                if (main != null)
                    dependent.InitDependValueCashing(main);
            }
            else if (item is ConditionItem)
                GroupHandler.HandleConditionItem(panel.OfType<ControlBase>().ToList(), (ConditionItem) item);
            else if (item is HelpItem)
                GroupHandler.HandleHelpItem(controls.Last(), item);
            else if (item is ArrayIndexItem)
                GroupHandler.HandleArrayIndexItem(panel, (ArrayIndexItem) item);
            else if (item is AvailValuesItem)
                GroupHandler.HandleAvailValuesItem(panel.OfType<ControlBase>().ToList(), (AvailValuesItem) item);
            else if (item is RenewedItem)
                GroupHandler.TuneRenewedItem(panel, (RenewedItem) item);
        }
    }
}
