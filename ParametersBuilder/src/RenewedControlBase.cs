/*
 * Links a wrapped control to a RenewedItem and reacts only to Enabled notifications. A disabled
 * control not yet named ObsoletePath is renamed to it, takes the description and tooltip of
 * ObsoleteControl when one is set, and is flagged UseObsolete. Every other Enabled notification
 * clears UseObsolete, including one for a disabled control that already has the obsolete name. The
 * name is never changed back.
 */
namespace ParametersBuilder
{
    using System.ComponentModel;

    using NetFwBase;

    internal class RenewedControlBase : ValueEventControlBase
    {
        public RenewedItem RenewedItem { get; private set; }

        public ControlBase ObsoleteControl { get; private set; }

        public RenewedControlBase(RenewedItem renewedItem)
        {
            RenewedItem = renewedItem;
        }

        public void SetObsoleteControl(ControlBase control)
        {
            ObsoleteControl = control;
        }

        /// <summary>
        /// Only delegates to the base implementation.
        /// </summary>
        public override void SetControlBase(ControlBase control)
        {
            base.SetControlBase(control);
        }

        public override void OwnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Enabled")
            {
                return;
            }

            if (!ControlBase.Enabled && ControlBase.Name != RenewedItem.ObsoletePath) 
            {
                ControlBase.Name = RenewedItem.ObsoletePath;
                if (ObsoleteControl != null)
                {
                    ControlBase.Description = ObsoleteControl.Description;
                    ControlBase.ToolTip = ObsoleteControl.ToolTip;
                }

                ControlBase.UseObsolete = true;
            }
            else
            {
                ControlBase.UseObsolete = false;
            }
        }
    }
}
