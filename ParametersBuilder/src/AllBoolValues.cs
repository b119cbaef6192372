/*
 * Holds a three-state All flag, an access mode and an enabled flag, and raises PropertyChanged for
 * All, Access or Enabled on every set, even when the new value equals the old one.
 */
using System.ComponentModel;

namespace ParametersBuilder
{
  public class AllBoolValues : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Null is the third state of All, beside true and false.
    /// </summary>
    private bool? _all;

    public bool? All
    {
      get { return _all; }
      set
      {
        _all = value;
        RaisePropertyChanged("All");
      }
    }

    /// <summary>
    /// Starts as Access.Rw until a caller sets it.
    /// </summary>
    private Access _access = Access.Rw;

    public Access Access
    {
      get { return _access; }
      set
      {
        _access = value;
        RaisePropertyChanged("Access");
      }
    }
    private bool _enabled;

    public bool Enabled
    {
      get { return _enabled; }
      set
      {
        _enabled = value;
        RaisePropertyChanged("Enabled");
      }
    }

    /// <summary>
    /// A plain auto-property, so unlike the others it raises no change event.
    /// </summary>
    public bool EditedFromCollection { get; set; }
  }
}
