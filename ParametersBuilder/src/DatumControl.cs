using System.Collections.Generic;

namespace ParametersBuilder
{
    /// <summary>
    /// A group whose parameters each name a datum: every one is offered the known datum ids in a
    /// combo box.
    /// </summary>
    public class DatumControl : ControlContainer
    {
        public void Init(IControlContainer container)
        {
            var box = container as ControlContainer;
            Label = container.Label;
            Content = container.Content;
            Items = container.Items;
            ItemsSource = container.Items;
            Style = box?.Style;
            foreach (var control in container.GetControls().Values)
            {
                control.AvailableValues = Helper.GetDatumIds();
                GroupHandler.StyleGroupItem(control, "DefaultComboBox");
            }
        }
    }
}
