/*
 * ControlBase subclass that holds another ControlBase, set through SetControlBase, for derived
 * types to act on.
 */
namespace ParametersBuilder
{
    public class ControlBaseDecorator : ControlBase
    {
        protected ControlBase ControlBase;

        public virtual void SetControlBase(ControlBase controlBase)
        {
            ControlBase = controlBase;
        }
    }
}
