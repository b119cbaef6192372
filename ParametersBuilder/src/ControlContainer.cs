/*
 * ItemsControl that groups parameter controls and nested containers, and walks that tree to
 * collect controls into dictionaries keyed by control name. Each walker visits Items in order and
 * recurses by calling each child container's instance method, which runs the same static walker on
 * the child's own Items. It then filters the direct ControlBase items. The filters differ: all
 * controls, changed controls, writable enabled ones, read-only visible ones and dependent ones.
 * ReplaceControls builds renamed clones of the controls through the tree.
 */
using System.Windows.Controls;

namespace ParametersBuilder
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class ControlContainer : ItemsControl, IControlContainer, INotifyPropertyChanged
    {
        #region Fields
        
        private string _label;

        private bool _isLoaded;

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public virtual string Label
        {
            get
            {
                return _label;
            }

            set
            {
                _label = value;

                RaisePropertyChanged("Label");
            }
        }

        public object Content { get; set; }

        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }

            set
            {
                _isLoaded = value;
                RaisePropertyChanged("IsLoaded");
            }
        }

        public bool IsTabContainer { get; set; } = false;
        
        /// <summary>
        /// Hides ItemsControl.Items with a separate settable sequence. Every walker here reads this
        /// one, while GetSelectedTab reads the inherited collection of the tab's content.
        /// </summary>
        public IEnumerable Items { get; set; }
       
        #endregion

        #region Public Methods And Operators

        public Dictionary<string, ControlBase> GetControls()
        {
            return getControls(Items, false);
        }

        /// <summary>
        /// Same walk as GetControls, keeping only controls with IsChanged set.
        /// </summary>
        public Dictionary<string, ControlBase> GetEditedControls()
        {
            return getControls(Items, true);
        }

        public Dictionary<string, ControlBase> GetConfigurationControls()
        {
            return GetConfigurationControls(Items);
        }

        public Dictionary<string, ControlBase> GetReadOnlyControls()
        {
            return GetReadOnlyControls(Items);
        }

        public Dictionary<string, ControlBase> GetDependentControls()
        {
            return GetDependentControls(Items);
        }

        #endregion

        #region Methods

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Walks the tree. From nested containers the first key seen wins and later duplicates are
        /// skipped. A direct control whose name is already present is skipped as well.
        /// </summary>
        public static Dictionary<string, ControlBase> getControls(IEnumerable items, bool edited)
        {
            var ret = new Dictionary<string, ControlBase>();

            foreach (var item in items)
            {
                var controlContainer = item as IControlContainer;
                if (controlContainer != null)
                {
                    // For a tab container only the selected tab is searched. If its Content is not
                    // an ItemsControl, or the current item is not a container, it adds nothing.
                    if (controlContainer.IsTabContainer)
                    {
                        controlContainer = GetSelectedTab(controlContainer);
                    }

                    if (controlContainer != null)
                    {
                        foreach (var controlContainerControl in (edited ? controlContainer.GetEditedControls() : controlContainer.GetControls()).Where(pair => !ret.ContainsKey(pair.Key)))
                        {
                            ret.Add(controlContainerControl.Key, controlContainerControl.Value);
                        }
                    }
                }

                if (!(item is ControlBase))
                {
                    continue;
                }

                var c = (ControlBase)item;
                
                // In edited mode an unchanged control is skipped even when its name is not yet
                // taken.
                if ((edited && !c.IsChanged) || ret.ContainsKey(c.Name))
                {
                    continue;
                }

                ret.Add(c.Name, c);
            }

            return ret;
        }

        private static IControlContainer GetSelectedTab(IControlContainer containerItem)
        {
            var tab = containerItem.Content as ItemsControl;

            // CurrentItem follows the tab control's current position; the result is null when
            // nothing is current or the item is not a container.
            return tab?.Items.CurrentItem as IControlContainer;
        }

        public static Dictionary<string, ControlBase> GetConfigurationControls(IEnumerable items)
        {
            var ret = new Dictionary<string, ControlBase>();

            foreach (var item in items)
            {
                var controlContainer = item as IControlContainer;
                if (controlContainer != null)
                {
                    // A container labelled exactly "Hardware Settings" is left out along with
                    // everything inside it. Tab containers are not narrowed to the selected tab in
                    // this walk.
                    if (controlContainer.Label == "Hardware Settings")
                    {
                        continue;
                    }

                    foreach (var controlBase in
                        controlContainer.GetConfigurationControls().Where(
                            controlBase => !ret.Keys.Contains(controlBase.Key)))
                    {
                        // Nested entries whose key contains "lock/sig" are kept only when the
                        // control is null or its Resource contains "AggregateCheckBox"; for
                        // example, key "a/lock/sig/b" with Resource "TextBox" is dropped. Other
                        // keys pass unchanged.
                        if (!controlBase.Key.Contains("lock/sig") || controlBase.Value == null || (controlBase.Value.Resource != null && controlBase.Value.Resource.Contains("AggregateCheckBox")))
                        {
                            ret.Add(controlBase.Key, controlBase.Value);
                        }
                    }
                }

                if (!(item is ControlBase))
                {
                    continue;
                }

                var c = (ControlBase)item;

                // Direct controls need read-write access and Enabled, and names already collected
                // are skipped.
                if (ret.Keys.Contains(c.Name) || c.Access != Access.Rw || !c.Enabled)
                {
                    continue;
                }

                ret.Add(c.Name, c);
            }

            return ret;
        }

        public static Dictionary<string, ControlBase> GetReadOnlyControls(IEnumerable items)
        {
            var ret = new Dictionary<string, ControlBase>();

            foreach (var item in items)
            {
                var controlContainer = item as IControlContainer;
                if (controlContainer != null)
                {
                    // Nested entries are kept only if they are read-only and visible. IsVisible is
                    // the WPF property and is false while the control or an ancestor is not shown.
                    foreach (var controlBase in
                        controlContainer.GetReadOnlyControls()
                            .Where(pair => !ret.ContainsKey(pair.Key) && pair.Value.Access == Access.R && pair.Value.IsVisible))
                    {
                        ret.Add(controlBase.Key, controlBase.Value);
                    }
                }

                if (!(item is ControlBase))
                {
                    continue;
                }

                var c = (ControlBase)item;

                // Direct controls are filtered only by Enabled and a non-empty Value. The access
                // and visibility test is applied one level up, when a parent container reads this
                // result, so the direct controls of the outermost walk are never tested for
                // access.
                if (c.Enabled && !string.IsNullOrEmpty(c.Value))
                {
                    ret.Add(c.Name, c);
                }
            }

            return ret;
        }

        public static Dictionary<string, ControlBase> GetDependentControls(IEnumerable items)
        {
            var ret = new Dictionary<string, ControlBase>();

            foreach (var item in items)
            {
                var controlContainer = item as IControlContainer;
                // Only nested containers are visited and direct controls are never added, so
                // entries come only from IControlContainer implementations that return them.
                if (controlContainer == null)
                {
                    continue;
                }

                foreach (var controlBase in controlContainer.GetDependentControls())
                {
                    ret.Add(controlBase.Key, controlBase.Value);
                }
            }

            return ret;
        }

        public static List<ControlBase> ReplaceControls(IEnumerable items, string search, string replace)
        {
            var ret = new List<ControlBase>();

            foreach (var item in items)
            {
                // A nested container's Items are replaced by the list returned for them, which
                // holds only renamed ControlBase clones.
                if (item is IControlContainer)
                {
                    ((IControlContainer)item).Items = ReplaceControls(((IControlContainer)item).Items, search, replace);
                }
                
                // The returned list holds clones of the direct controls only. Containers are
                // changed in place but are not added to it, and the original controls are left
                // untouched.
                if (item is ControlBase)
                {
                    ret.Add(((ControlBase) item).Replace(search, replace));
                }
            }

            return ret;
        }

        public static Dictionary<string, ControlBase> ReplaceControls(Dictionary<string, ControlBase> dic, string search, string replace)
        {
            // Null values are dropped and keys stay as they were, so after Replace("0", "1") the
            // key "a/0" maps to a clone named "a/1".
            return dic.Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => pair.Value.Replace(search, replace));
        }
        #endregion
    }
}
