/*
 * Turns two XML documents into a tree of WPF tab containers: a firmware base describing each
 * parameter's path, type, access and allowed values, and a markup grouping them into categories.
 * BuildTab reads the markup categories and turns each into a tab through GetTabFromCat, which
 * recurses into subcategories to nest TabControls and passes a category to GroupHandler when it
 * names a handler. FindNodeByPath and FindParamsByNode locate nodes in the firmware tree, and
 * BuildControl maps a parameter's type and access to a control styled from the shared
 * ResourceDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using NetFwBase;

namespace ParametersBuilder
{
    public partial class MarkupBuilder
    {
        private readonly XmlMarkupReader _xmlMarkupReader;
        private readonly ResourceDictionary _resources;
        private readonly FwPath _fwTree;
        private readonly string _model;
        private readonly bool _isMultiAnt;
        private readonly List<string> _bltPorts;

        public MarkupBuilder(XContainer fwBase, XContainer markupBase, ResourceDictionary resources, string model, List<string> bltPorts, bool isMultiAnt = false)
        {
            // The first node of the markup document is taken as the root the reader works on.
            var markup = (XContainer)markupBase.Nodes().ToList()[0];
            _xmlMarkupReader = new XmlMarkupReader(markup);
            _resources = resources;
            // GroupHandler keeps the resources in a static property, so each builder created
            // overwrites them for all its uses.
            GroupHandler.Resources = resources;
            var fwBuilder = new FwBaseBuilder(fwBase);
            _fwTree = fwBuilder.FullTree;
            _model = model;
            _isMultiAnt = isMultiAnt;
            _bltPorts = bltPorts;
        }

        public List<IControlContainer> BuildTab()
        {
            var categories = _xmlMarkupReader.GetCategories();
            // For two specific model strings, a four-category markup whose first category starts
            // with "Modem" has it moved to third place, e.g. [Modem, A, B, C] becomes [A, B,
            // Modem, C].
            if (_model == "OMEGA" || _model == "TRIUMPH3")
            {
                if (categories != null && categories.Count == 4 && categories[0] is Category &&
                    ((Category) categories[0]).Name.StartsWith("Modem"))
                {
                    var cat = categories[0];
                    categories.RemoveAt(0);
                    categories.Insert(2, cat);
                }
            }

            // Entries that are not Category are dropped, as are categories that yield no tab.
            return categories.OfType<Category>().Select(GetTabFromCat).Where(o => o != null).ToList();
        }

        private IControlContainer GetTabFromCat(Category cat)
        {
            IControlContainer res;
            // Only subcategories are considered, so a category that has any subcategory becomes a
            // tab container and its other items are not shown as controls.
            var items = ((List<object>) cat.Items).OfType<Category>().ToList();
            if (items.Count > 0)
            {
                var tabControl = new TabControl {Style = (Style) _resources["TabControlStyle"]};
                // Subcategories that yield no tab are left out of the nested TabControl.
                var categories =
                    items.Select(GetTabFromCat).Where(t => t != null);
                tabControl.ItemsSource = categories.ToList();

                res = new ControlContainer
                {
                    Label = cat.Name,
                    IsTabContainer = true,
                    Content = tabControl
                };
            }
            else
            {
                // A leaf category is built by GetContent, whose result must be a ControlContainer
                // for this cast.
                res = (ControlContainer) GetContent(cat);
            }

            // A Handler string lets GroupHandler replace or wrap the container just built.
            if (!string.IsNullOrEmpty(cat.Handler))
                res = GroupHandler.ParseCatHandler(cat.Handler, cat, res, _model, _isMultiAnt);
            return res;
        }

        private void AddToPanel(List<object> items, IEnumerable<FwParameter> list)
        {
            // Appends one control per parameter, in parameter order.
            items.AddRange(list.Select(BuildControl));
        }

        public object FindNodeByPath(string path)
        {
            // A doubled slash stands for a literal slash inside a name, and token 0 is skipped;
            // e.g. "/a/b//c/d" splits into "", "a", "b{hiddenSlash}c", "d", walks path a, then
            // path "b/c", and looks up "d" there.
            var tokens = path.Replace("//", "{hiddenSlash}").Split('/').ToList();
            var currentNode = _fwTree;
            object result = null;
            var isArrayReference = false;
            // A trailing slash marks an array reference: the empty last token is removed and the
            // final name is matched as a path, so "/a/b/" returns path b itself.
            if (tokens.Count() > 0 && tokens.Last() == "")
            {
                isArrayReference = true;
                tokens.RemoveAt(tokens.Count() - 1);
            }
            for (var i = 1; i < tokens.Count(); i++)
            {
                var lastToken = tokens[i].Replace("{hiddenSlash}", "/");
                // The last token may name a parameter (by Title) or a path (by Name).
                if (i >= tokens.Count() - 1 && !isArrayReference)
                {
                    var refs = ((List<object>)currentNode.Items).Where(c => (c is FwParameter && ((FwParameter)c).Title == lastToken)
                                                                            || (c is FwPath && ((FwPath)c).Name == lastToken))
                                                                .ToList();
                    object exact = null;
                    // When both kinds match, the last matching parameter wins; otherwise the first
                    // matching path, or null when nothing matches.
                    foreach (var p in refs.OfType<FwParameter>())
                        exact = p;
                    return exact ?? refs.FirstOrDefault();
                }
                
                result = ((List<object>) currentNode.Items).Where(c => c is FwPath && ((FwPath) c).Name == lastToken)
                    .FirstOrDefault();
                // A missing intermediate path throws instead of returning null.
                if (result == null)
                    throw new Exception("param xml exception");
                if (result is FwPath)
                    currentNode = ((FwPath)result);
            }
            // Reached only for array references or a single-token path; the result is the last
            // path found, or null when the loop never ran.
            return result;
        }

        /// <summary>
        /// Collects the parameters directly under a path, or the whole subtree when recursively is
        /// set; a parameter node yields just itself, and any other object yields an empty list.
        /// </summary>
        private static IEnumerable<FwParameter> FindParamsByNode(object node, bool recursively)
        {
            var res = new List<FwParameter>();
            if (node is FwPath)
                foreach (var child in (List<object>)((FwPath)node).Items)
                {
                    if (child is FwPath && recursively)
                        res.AddRange(FindParamsByNode(child, true));
                    if (child is FwParameter)
                        res.Add((FwParameter) child);
                }
            if (node is FwParameter)
                res.Add((FwParameter) node);
            return res;
        }

        /// <summary>
        /// Chooses a control by type and access: boolean arrays get the YN array controls,
        /// read-write parameters are chosen by type, read-only ones get a text block and write-only
        /// ones a text box.
        /// </summary>
        private ContentPresenter BuildControl(FwParameter parameter)
        {
            ContentPresenter res;
            // Both substrings must appear in Type; the two fixed index ranges get the check-box
            // array style, and every other boolean array gets a YNSatArrayControl that is
            // initialized with Title in Tag.
            if (parameter.Type.Contains("array") && parameter.Type.Contains("of boolean"))
            {
                if (parameter.Type.Contains("[1…4]") || parameter.Type.Contains("[0…6]"))
                {
                    // Access is Rw only when both flags are set, so a write-only boolean array is
                    // built as read-only.
                    res = new YNArrayControl
                    {
                        Label = parameter.Description,
                        Name = parameter.Name,
                        AvailableValues = new List<string> {"y", "n"},
                        ToolTip = BuildToolTip(parameter),
                        Style = (Style) _resources["EditableCheckBoxArray"],
                        Access = (parameter.AccessRead & parameter.AccessWrite) ? Access.Rw : Access.R,
                        Resource = "EditableCheckBoxArray",
                        ParType = parameter.Type,
                        IsList = true
                    };
                    res.Content = res;
                    // The array branches return early and skip the tooltip duration set at the
                    // end.
                    return res;
                }
                res = new YNSatArrayControl
                {
                    Label = parameter.Description,
                    Name = parameter.Name,
                    AvailableValues = new List<string> {"y", "n"},
                    ToolTip = BuildToolTip(parameter),
                    Access = (parameter.AccessRead & parameter.AccessWrite) ? Access.Rw : Access.R,
                    ParType = parameter.Type,
                    IsList = true,
                   Tag = parameter.Title
                };
                ((YNSatArrayControl)res).Init();
                return res;
            }
            // Read-only parameters return a text block from inside this branch, also before the
            // tooltip duration is set.
            if (parameter.AccessRead)
            {
                if (parameter.AccessWrite)
                    switch (parameter.Type)
                    {
                        case "datum_id":
                        case "enumerated":
                            res = DefComboBox(parameter, Access.Rw);
                            break;
                        case "boolean":
                            // A boolean whose comma-separated values include "y" becomes a check
                            // box; any other boolean value set becomes a combo box listing those
                            // values.
                            if (parameter.Values.Split(',').ToList().Any(l => l.Trim() == "y"))
                            {
                                res = new ControlBase
                                {
                                    Label = parameter.Description,
                                    Name = parameter.Name,
                                    ToolTip = BuildToolTip(parameter),
                                    Style = (Style) _resources["DefaultCheckBox"],
                                    Access = Access.Rw,
                                    Resource = "DefaultCheckBox",
                                    ParType = parameter.Type
                                };
                                res.Content = res;
                            }
                            else
                                res = DefComboBox(parameter, Access.Rw);
                            break;
                        case "aggregate":
                            // Aggregates get a text box style with a fixed y/n choice list and the
                            // parameter Title in Tag.
                            res = new AgreggatedControl
                            {
                                Name = parameter.Name,
                                AvailableValues = new List<string> {"y", "n"},
                                ToolTip = BuildToolTip(parameter),
                                Access = Access.Rw,
                                ParType = parameter.Type,
                                IsList = true,
                                Tag = parameter.Title,
                                Style = (Style) _resources["DefaultTextBox"],
                                Resource = "DefaultTextBox"
                            };
                            res.Content = res;
                            break;
                        default:
                            res = DefTextBox(parameter, Access.Rw);
                            break;
                    }
                else
                    return DefTextBlock(parameter);
            }
            else
                res = parameter.AccessWrite ? DefTextBox(parameter, Access.W) : DefTextBlock(parameter);
            if (res != null)
                ToolTipService.SetShowDuration(res, 20000);
            return res;
        }

        private ContentPresenter DefTextBlock(FwParameter parameter)
        {
            var result = new ControlBase
            {
                Label = parameter.Description == "" ? parameter.Name : parameter.Description,
                Name = parameter.Name,
                ToolTip = BuildToolTip(parameter),
                Style = (Style) _resources["DefaultTextBlock"],
                Access = Access.R,
                ParType = parameter.Type
            };
            result.Content = result;
            return result;
        }

        private ContentPresenter DefTextBox(FwParameter parameter, Access access)
        {
            var result = new ControlBase
            {
                Label = parameter.Description,
                Name = parameter.Name,
                ToolTip = BuildToolTip(parameter),
                Style = (Style) _resources["DefaultTextBox"],
                Access = access,
                Resource = "DefaultTextBox",
                ParType = parameter.Type
            };
            result.Content = result;
            return result;
        }

        private ContentPresenter DefComboBox(FwParameter parameter, Access access)
        {
            // Choices are the comma-separated Values, trimmed, e.g. "on, off" gives "on" and
            // "off"; for datum_id the list from Helper.GetDatumIds comes first.
            var vals = parameter.Values.Split(',').ToList();
            var avVals = new List<string>();
            if (parameter.Type == "datum_id")
            {
                avVals = Helper.GetDatumIds();
            }
            avVals.AddRange(vals.Select(s => s.Trim()));
               
             var res = new ControlBase
            {
                Label = parameter.Description,
                Name = parameter.Name,
                AvailableValues = avVals,
                ToolTip = BuildToolTip(parameter),
                Style = (Style) _resources["DefaultComboBox"],
                Access = Access.Rw,
                Resource = "DefaultComboBox",
                ParType = parameter.Type, 
                
            };
             res.Content = res;
            return res;
        }

        public static ControlToolTip BuildToolTip(FwParameter parameter)
        {
            var toolTip = new ControlToolTip();
            // An empty Description yields only placeholder text and the name; otherwise the other
            // fields are trimmed copies of the parameter's fields.
            if (parameter.Description == "")
            {
                toolTip.Description = "Description is not available";
                toolTip.Name = parameter.Name;
            }
            else
            {
                toolTip.Description = parameter.Description.Trim();
                toolTip.Name = parameter.Name;
                // A parameter with neither access flag gets no access text.
                if (parameter.AccessWrite && parameter.AccessRead)
                    toolTip.Access = "Read & Write access";
                if (parameter.AccessWrite && !parameter.AccessRead)
                    toolTip.Access = "Write only";
                if (!parameter.AccessWrite && parameter.AccessRead)
                    toolTip.Access = "Read only";
                toolTip.DefaultValue = parameter.DefaultValue.Trim();
                toolTip.Type += parameter.Type.Trim();
                toolTip.Values += parameter.Values.Trim();
                toolTip.ReferenceDescription = parameter.ReferenceDescription.Trim();
            }
            return toolTip;
        }
    }
}
