/*
 * Describes one output port with its message names and an optional deferred message set, exposing
 * display strings that switch to the deferred set's name and description while the port is in use.
 */
using System.Collections.Generic;
using Gnss.Messages;
using System.ComponentModel;
using System;
using LocalResources.Properties;

namespace Gnss
{
    /// <summary>
    /// Output messages on port structure
    /// </summary>
    public class PortOut : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(String propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get; set; }
        public bool InUse { get; set; }
        public List<OutMsg> Messages { get; set; } = new List<OutMsg>();
        public List<string> MesStr { get; set; } = new List<string>();

      public string MesJoinStr
        {
            get
            {
                // With InUse and a deferred set, the deferred label and set name win; otherwise
                // MesStr is joined, e.g. [GT, PO] gives GT, PO.
                if (InUse && DelayMsgSet != null)
                    return Resources.DeferrString + ": " + DelayMsgSet.Name;
                return string.Join(", ", MesStr);
            }
        }

        public string MesJoinStrDesr
        {
            get
            {
                if (InUse && DelayMsgSet != null)
                    return DelayMsgSet.Description + "(" + Resources.DeferrMessString + ")";
                // Without an active deferred set there is no description to show.
                return String.Empty;
            }
        }

        private MsgSet _delayMsgSet;

        public MsgSet DelayMsgSet
        {
            get { return _delayMsgSet; }
            set
            {
                _delayMsgSet = value; 
                // Both display strings are derived from this set, so their notifications are
                // raised with it.
                RaisePropertyChanged("DelayMsgSet");
                RaisePropertyChanged("MesJoinStr");
                RaisePropertyChanged("MesJoinStrDesr");
            }
        }
    }
}
