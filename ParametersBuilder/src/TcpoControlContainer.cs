/*
 * Wraps a TCPO container: it copies its items, indexes each child container by Label, and appends
 * a port control for "/par/net/tcpo/port". When the port value changes to an integer, every child
 * group is relabelled with its original label followed by port, port+1 and so on, in dictionary
 * order. Port 8000 with groups A and B gives "A 8000" and "B 8001".
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ParametersBuilder
{
    /// <summary>
    /// Класс контейнера контролов для TCPO
    /// </summary>
    class TcpoControlContainer : ControlContainer
    {
        private readonly ControlBase _portControl;
        /// <summary>
        /// Keyed by each child's original Label, so relabelling never stacks suffixes. Two children
        /// with the same Label make Add throw ArgumentException.
        /// </summary>
        private readonly Dictionary<string, IControlContainer> _tcpoGroups = new Dictionary<string, IControlContainer>(); 

        public TcpoControlContainer(IControlContainer container)
        {
            Content = container.Content;
            Label = container.Label;
            var items = new List<object>();
            foreach (var item in container.Items)
            {
                items.Add(item);
                var controlContainer = item as IControlContainer;
                if (controlContainer != null)
                {
                    _tcpoGroups.Add(controlContainer.Label, controlContainer);
                }
            }
            _portControl = new ControlBase
            {
                Name = "/par/net/tcpo/port"
            };
            // The control is its own Content.
            _portControl.Content = _portControl;
            items.Add(_portControl);
            Items = items;
            _portControl.PropertyChanged += ControlPropertyChanged;
        }

        private void ControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value") return;
            int index;
            // Non-numeric values, or values with surrounding spaces that still do not parse, leave
            // the labels unchanged.
            if (!int.TryParse(_portControl.Value.Trim(), out index)) return;
            foreach (var container in _tcpoGroups)
            {
                container.Value.Label = container.Key + " " + index;
                index++;
            }
        }
    }
}
