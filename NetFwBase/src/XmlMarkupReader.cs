/*
 * Turns markup XML into a tree of plain objects by recursive descent. GetNodes walks the element
 * children of a container and sends each one, by element name, to a builder. The builders for
 * containers and dependent items call GetNodes again on their own element to fill child lists.
 * Each item builder starts from GetGroupItemFromNode, so the shared layout and reset attributes
 * are parsed in one place and then copied into the subclass by the GroupItem copy constructor.
 * Results come back typed as object, and callers cast them to the type they expect. The reader
 * keeps no state other than its root container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NetFwBase
{
    public class XmlMarkupReader
    {
        private readonly XContainer _markup;

        public XmlMarkupReader(XContainer root)
        {
            _markup = root;
        }

        public List<object> GetCategories()
        {
            return GetNodes(_markup);
        }

        /// <summary>
        /// Only element children are visited, in document order. Text, comments and elements with
        /// unlisted names are skipped, so a misspelled tag simply drops out of the result. Matching
        /// uses the full XName string, so an element in an XML namespace renders as "{uri}Name" and
        /// matches no case.
        /// </summary>
        public List<object> GetNodes(XContainer nodes)
        {
            var list = new List<object>();
            foreach (XElement node in nodes.Nodes().ToList().OfType<XElement>())
            {
                // Property and ValueMap results are meaningful only under DependPropItem and
                // DependentItem; met at any other level they are still added to the list as bare
                // DependProperty or MapValue objects.
                switch (node.Name.ToString())
                {
                    case "Category":
                        list.Add(GetCatFromNode(node));
                        break;
                    case "Group":
                        var obj = GetGroupFromNode(node);
                        list.Add(obj);
                        break;
                    case "GroupItem":
                        var grOb = GetGroupItemFromNode(node);
                        list.Add(grOb);
                        break;
                    case "DependentItem":
                        var depObj = GetDependentItemFromNode(node);
                        list.Add(depObj);
                        break;
                    case "DependPropItem":
                        var depPropObj = GetDependPropItemFromNode(node);
                        list.Add(depPropObj);
                        break;
                    case "Property":
                        var depProp = GetDependPropertiesFromNode(node);
                        list.Add(depProp);
                        break;
                    case "ValueMap":
                        var valueMap = GetValueMapFromNode(node);
                        list.Add(valueMap);
                        break;
                    case "ConditionItem":
                        var conditionItem = GetConditionItemFromNode(node);
                        list.Add(conditionItem);
                        break;
                    case "HelpItem":
                        var helpItem = GetHelpItemFromNode(node);
                        list.Add(helpItem);
                        break;
                    case "EditableArrayItem":
                        var editableArrayItem = GetEditableArrayItemFromNode(node);
                        list.Add(editableArrayItem);
                        break;
                    case "ArrayIndexItem":
                        var groupIndexItem = GetArrayIndexItemFromNode(node);
                        list.Add(groupIndexItem);
                        break;
                    case "AvailValuesItem":
                        var listItem = GetAvailValuesItemFromNode(node);
                        list.Add(listItem);
                        break;
                    case "RenewedItem":
                        var renewedItem = GetRenewedItemFromNode(node);
                        list.Add(renewedItem);
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// Main and Value are kept as raw comma-separated text and are split later by
        /// DependProperty.GetValueMaps. Confirmation is true only when it parses as true, so
        /// &lt;ValueMap Main="1,2" Value="on" Confirmation="True"/&gt; gives MainValue "1,2",
        /// DependValue "on" and Confirmation true.
        /// </summary>
        private static object GetValueMapFromNode(XElement node)
        {
            var main = XmlBaseReader.GetNodeAttribute(node, "Main");
            var value = XmlBaseReader.GetNodeAttribute(node, "Value");
            var confirmation = XmlBaseReader.GetNodeAttribute(node, "Confirmation");
            bool bConf;
            return new MapValue
            {
                MainValue = main, DependValue = value,
                Confirmation = !string.IsNullOrEmpty(confirmation) && bool.TryParse(confirmation, out bConf) && bConf
            };
        }

        private static object GetGroupItemFromNode(XElement node)
        {
            var path = XmlBaseReader.GetNodeAttribute(node, "Path");
            var handler = XmlBaseReader.GetNodeAttribute(node, "Handler");
            var reset = XmlBaseReader.GetNodeAttribute(node, "Reset");
            var style = XmlBaseReader.GetNodeAttribute(node, "Style");

            // Path, Handler, Reset and Style are stored as returned; every later attribute
            // replaces its default only when it is non-empty.
            var res = new GroupItem { Path = path, Handler = handler, Reset = reset, Style = style };

            var label = XmlBaseReader.GetNodeAttribute(node, "Label");
            if (!string.IsNullOrEmpty(label))
                res.Label = label;

            var toolTip = XmlBaseReader.GetNodeAttribute(node, "ToolTip");
            if (!string.IsNullOrEmpty(toolTip))
                res.ToolTip = toolTip;

            // Column, Row and ColumnSpan stay as text and are not checked as numbers, so
            // Column="x" is stored as "x".
            var column = XmlBaseReader.GetNodeAttribute(node, "Column");
            if (!string.IsNullOrEmpty(column))
                res.Column = column;

            var row = XmlBaseReader.GetNodeAttribute(node, "Row");
            if (!string.IsNullOrEmpty(row))
                res.Row = row;

            var columnSpan = XmlBaseReader.GetNodeAttribute(node, "ColumnSpan");
            if (!string.IsNullOrEmpty(columnSpan))
                res.ColumnSpan = columnSpan;

            var horAlign = XmlBaseReader.GetNodeAttribute(node, "HorAlign");
            if (!string.IsNullOrEmpty(horAlign))
                res.HorAlign = horAlign;

            // The three model lists split on single spaces, so "m1 m2" gives ["m1","m2"], while a
            // double space leaves an empty entry between them.
            var resetExclude = XmlBaseReader.GetNodeAttribute(node, "ResetExclude");
            if (!string.IsNullOrEmpty(resetExclude))
                res.ResetExclude = resetExclude.Split(' ');

            var handlerModels = XmlBaseReader.GetNodeAttribute(node, "HandlerModels");
            if (!string.IsNullOrEmpty(handlerModels))
                res.HandlerModels = handlerModels.Split(' ');

            var styleModels = XmlBaseReader.GetNodeAttribute(node, "StyleModels");
            if (!string.IsNullOrEmpty(styleModels))
                res.StyleModels = styleModels.Split(' ');

            // IsList keeps its default of false unless the attribute parses; bool.TryParse ignores
            // case, so "TRUE" counts.
            var list = XmlBaseReader.GetNodeAttribute(node, "IsList");
            bool isList;
            if(!string.IsNullOrEmpty(list) && bool.TryParse(list, out isList))
                res.IsList = isList;

            return res;
        }

        /// <summary>
        /// All children must be ValueMap elements, because any other recognized child yields a
        /// different type and Cast&lt;MapValue&gt; throws InvalidCastException during ToList;
        /// unrecognized children are already dropped by GetNodes.
        /// </summary>
        private object GetDependentItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);
            var mainItem = XmlBaseReader.GetNodeAttribute(node, "MainItem");
            var lst = XmlBaseReader.GetNodeAttribute(node, "IsList");
            var vis = XmlBaseReader.GetNodeAttribute(node, "Visibility");
            bool isLst, bVis;
            // The as cast never yields null here, since GetGroupItemFromNode always returns a
            // GroupItem; initializer values are applied after the copy constructor and so override
            // IsList from the base item.
            return new DependentItem(groupItem as GroupItem)
            {
                MainItem = mainItem,
                ValueMap = ((List<object>)GetNodes(node)).Cast<MapValue>().ToList(),
                IsList = !string.IsNullOrEmpty(lst) && bool.TryParse(lst, out isLst) && isLst,
                Visibility = !string.IsNullOrEmpty(vis) && bool.TryParse(vis, out bVis) && bVis
            };
        }

        /// <summary>
        /// Accepts two layouts. With a Property attribute, the element's direct ValueMap children
        /// form one DependProperty with that name. Without it, every child must be a Property
        /// element carrying its own ValueMap children. The ValueMap property inherited from
        /// DependentItem is not set here.
        /// </summary>
        private object GetDependPropItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);
            var mainItem = XmlBaseReader.GetNodeAttribute(node, "MainItem");
            var lst = XmlBaseReader.GetNodeAttribute(node, "IsList");
            var vis = XmlBaseReader.GetNodeAttribute(node, "Visibility");
            var prop = XmlBaseReader.GetNodeAttribute(node, "Property");
            bool isLst, bVis;

            List<DependProperty> props = new List<DependProperty>();

            if (!string.IsNullOrEmpty(prop))
            {
                props.Add(new DependProperty() { Name = prop, ValueMaps = DependProperty.GetValueMaps(((List<object>)GetNodes(node)).Cast<MapValue>().ToList())});
            }
            else
            {
                props = ((List<object>)GetNodes(node)).Cast<DependProperty>().ToList();
            }
            // Unlike the other builders, IsList and Visibility are true when their attribute is
            // missing or empty, and false only for "false" or text that does not parse.
            return new DependPropItem(groupItem as GroupItem, props)
            {
                MainItem = mainItem,
                IsList = string.IsNullOrEmpty(lst) || bool.TryParse(lst, out isLst) && isLst,
                Visibility = string.IsNullOrEmpty(vis) || bool.TryParse(vis, out bVis) && bVis
            };
        }

        /// <summary>
        /// Reads only ObsoletePath; any child elements are ignored.
        /// </summary>
        private object GetRenewedItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);
            var obsolete = XmlBaseReader.GetNodeAttribute(node, "ObsoletePath");
            return new RenewedItem(groupItem as GroupItem) { ObsoletePath = obsolete };
        }


        /// <summary>
        /// A missing or empty MainValue or OwnValue is stored as the two-character text "\"\"", a
        /// pair of double quotes, never as an empty string.
        /// </summary>
        private static object GetConditionItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);

            var mainItem = XmlBaseReader.GetNodeAttribute(node, "MainItem");
            var mainValue = XmlBaseReader.GetNodeAttribute(node, "MainValue");
            var ownValue = XmlBaseReader.GetNodeAttribute(node, "OwnValue");
            var cond = XmlBaseReader.GetNodeAttribute(node, "Condition");
            var level = XmlBaseReader.GetNodeAttribute(node, "Level");

            // Condition and Level are parsed by enum member name, ignoring case, or from numeric
            // text; a name that matches no member makes Enum.Parse throw.
            return new ConditionItem(groupItem as GroupItem)
            {
                MainItem = mainItem,
                MainValue = string.IsNullOrEmpty(mainValue) ? "\"\"" : mainValue,
                OwnValue = string.IsNullOrEmpty(ownValue) ? "\"\"" : ownValue,
                Condition = (Condition)Enum.Parse(typeof(Condition), cond, true),
                Level = (ConditionLevel)Enum.Parse(typeof(ConditionLevel), level, true)
            };
        }

        /// <summary>
        /// CheckValue and Message are copied as raw attribute text, with no default.
        /// </summary>
        private static object GetHelpItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);
            var check = XmlBaseReader.GetNodeAttribute(node, "CheckValue");
            var message = XmlBaseReader.GetNodeAttribute(node, "Message");

            return new HelpItem(groupItem as GroupItem)
            {
                CheckValue = check,
                Message = message
            };
        }

        /// <summary>
        /// The TryParse results are ignored, so a bound that fails to parse stays 0: Min="2"
        /// Max="x" gives Min 2 and Max 0. Nothing checks that Min is at most Max.
        /// </summary>
        private static object GetEditableArrayItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);

            int min;
            int.TryParse(XmlBaseReader.GetNodeAttribute(node, "Min"), out min);
            int max;
            int.TryParse(XmlBaseReader.GetNodeAttribute(node, "Max"), out max);

            return new EditableArrayItem(groupItem as GroupItem)
            {
                Min = min,
                Max = max
            };
        }

        /// <summary>
        /// The markup attribute "ArrayItem" fills the ArrItem property; Visibility is false unless
        /// it parses as true.
        /// </summary>
        private static object GetArrayIndexItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);

            var visibility = XmlBaseReader.GetNodeAttribute(node, "Visibility");
            bool v;

            return new ArrayIndexItem(groupItem as GroupItem)
            {
                ArrItem = XmlBaseReader.GetNodeAttribute(node, "ArrayItem"),
                Visibility = !string.IsNullOrEmpty(visibility) && bool.TryParse(visibility, out v) && v
            };
        }

        /// <summary>
        /// Values is never filled from markup, only MainItem and the two flags, each of which is
        /// false unless it parses as true.
        /// </summary>
        private static object GetAvailValuesItemFromNode(XElement node)
        {
            var groupItem = GetGroupItemFromNode(node);
            var mainItem = XmlBaseReader.GetNodeAttribute(node, "MainItem");
            var list = XmlBaseReader.GetNodeAttribute(node, "IsList");
            var vis = XmlBaseReader.GetNodeAttribute(node, "Visibility");
            bool isList, bVis;

            return new AvailValuesItem(groupItem as GroupItem)
            {
                MainItem = mainItem,
                IsList = !string.IsNullOrEmpty(list) && bool.TryParse(list, out isList) && isList,
                Visibility = !string.IsNullOrEmpty(vis) && bool.TryParse(vis, out bVis) && bVis
            };
        }

        /// <summary>
        /// Panel falls back to "DefaultGroup" and Handler to "DefaultHandler". ResetExclude is not
        /// read, so it stays an empty array and ResetRequired excludes no model for a group.
        /// </summary>
        private object GetGroupFromNode(XElement node)
        {
            var name = XmlBaseReader.GetNodeAttribute(node, "Name");
            var panel = XmlBaseReader.GetNodeAttribute(node, "Panel");
            if (string.IsNullOrEmpty(panel))
            {
                panel = "DefaultGroup";
            }
            var path = XmlBaseReader.GetNodeAttribute(node, "Path");
            // bool.TryParse sets its out value to false on failure, so text that does not parse
            // also leaves GetRecursively false.
            var recur = XmlBaseReader.GetNodeAttribute(node, "GetRecursively");
            var recursively = false;
            if(!string.IsNullOrEmpty(recur))
                bool.TryParse(recur, out recursively);
            var reset = XmlBaseReader.GetNodeAttribute(node, "Reset");

            var handler = XmlBaseReader.GetNodeAttribute(node, "Handler");
            if (string.IsNullOrEmpty(handler))
            {
                handler = "DefaultHandler";
            }

            return new Group()
            {
                Name = name,
                Panel = panel,
                Path = path,
                GetRecursively = recursively,
                Reset = reset,
                Handler = handler,
                Items = GetNodes(node)
            };
        }

        /// <summary>
        /// Panel falls back to "DefaultPanel", but Handler, unlike a group's, gets no default.
        /// Children are parsed recursively into Items.
        /// </summary>
        private object GetCatFromNode(XElement node)
        {
            var name = XmlBaseReader.GetNodeAttribute(node, "Name");
            var path = XmlBaseReader.GetNodeAttribute(node, "Path");
            var panel = XmlBaseReader.GetNodeAttribute(node, "Panel");
            if (string.IsNullOrEmpty(panel))
            {
                panel = "DefaultPanel";
            }
            var handler = XmlBaseReader.GetNodeAttribute(node, "Handler");
            var reset = XmlBaseReader.GetNodeAttribute(node, "Reset");
            // ResetExclude is split on single spaces into the list of model names that
            // ResetRequired compares against the lowercased model.
            var resetExclude = XmlBaseReader.GetNodeAttribute(node, "ResetExclude");

            return new Category()
            {
                Name = name,
                Path = path,
                Panel = panel,
                Handler = handler,
                Items = GetNodes(node),
                Reset = reset,
                ResetExclude = resetExclude.Split(' ')
            };
        }

        /// <summary>
        /// Handles a Property element under DependPropItem. Its children must all be ValueMap
        /// elements, which are turned into ListMapValue form through GetValueMaps.
        /// </summary>
        private object GetDependPropertiesFromNode(XElement node)
        {
            var name = XmlBaseReader.GetNodeAttribute(node, "Name");
            var values = ((List<object>)GetNodes(node)).Cast<MapValue>().ToList();
            return new DependProperty { Name = name, ValueMaps = DependProperty.GetValueMaps(values) };
        }
    }
}
