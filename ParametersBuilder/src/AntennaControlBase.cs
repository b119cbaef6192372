/*
 * Overrides IsChanged so that every set stores the flag and raises a change notification for it.
 */
namespace ParametersBuilder
{
  internal class AntennaControlBase : ControlBase
  {
    public override bool IsChanged
    {
      get
      {
        return _isChanged;
      }
      set
      {
        _isChanged = value;
        RaisePropertyChanged("IsChanged");
      }
    }
  }
}
