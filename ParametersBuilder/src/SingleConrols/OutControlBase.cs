namespace ParametersBuilder.SingleConrols
{
    public class OutControlBase : ControlBase
    {
        /// <summary> Object value, for example "920000=100.05" , where 100.05 bandwidth on 920000 port</summary>
        public override string Value
        {
            get { return _value; }

            // Every assignment, even of the same text, marks the control changed and notifies
            // listeners.
            set
            {
                _value = value;
                IsChanged = true;
                RaisePropertyChanged("Value");
            }
        }
    }
}
