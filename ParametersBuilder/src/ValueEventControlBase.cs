/*
 * Lets decorators react to the wrapped control's property changes: SubcribeToValueChanged hooks
 * the overridable OwnPropertyChanged, and it does nothing while no control is wrapped.
 */
using System.ComponentModel;

namespace ParametersBuilder
{
  internal abstract class ValueEventControlBase : ControlBaseDecorator
  {

    public virtual void OwnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    public void SubcribeToValueChanged()
    {
      if (ControlBase != null)
      {
        ControlBase.PropertyChanged += OwnPropertyChanged;
      }
    }
  }
}
