/*
 * Wraps one bindable boolean together with a number, an access mode, an enabled flag and an id
 * created once per instance.
 */
using System;
using System.ComponentModel;

namespace ParametersBuilder
{
  public class BooleanHelper : INotifyPropertyChanged
  {
    private bool _value;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public virtual bool Value
    {
      get { return _value; }
      set
      {
        // Every set flips IsChanged whether or not the value differs, so setting a value and then
        // setting it back leaves IsChanged where it started. IsChanged is raised before Value.
        _value = value;
        IsChanged = !IsChanged;
        RaisePropertyChanged("Value");
      }
    }

    bool _isChanged;
    public bool IsChanged
    {
      get { return _isChanged; }
      set
      {
        _isChanged = value;
        RaisePropertyChanged("IsChanged");
      }
    }

    /// <summary>
    /// A new Guid per instance with no setter, so two helpers with equal fields still differ by id.
    /// </summary>
    public Guid id { get; } = Guid.NewGuid();

    public int Number { get; set; }
    public bool Enabled { get; set; }

    public Access Access { get; set; }

    public bool EditedFromCollection { get; set; }
  }
}
