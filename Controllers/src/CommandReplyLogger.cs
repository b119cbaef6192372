using System.ComponentModel;

namespace Controllers
{
    /// <summary>
    /// The modem view's command log: raises PropertyChanged for Command and Reply, so the answer
    /// control can append each exchange as it comes.
    /// </summary>
    public class CommandReplyLogger : CommandObserverReplyConsumer, INotifyPropertyChanged
    {
        private string _command;
        private string _reply;

        public event PropertyChangedEventHandler PropertyChanged;

        public override string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Command"));
            }
        }

        public override string Reply
        {
            get { return _reply; }
            set
            {
                _reply = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Reply"));
            }
        }
    }
}
