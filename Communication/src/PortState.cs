/*
 * Snapshot of a port connection: error flag, message, state, protocol, baud rate and info text,
 * plus factory methods for common states.
 */
using NetInterfaces;
using Utilities;

namespace Communication
{
	public class PortState
	{
		public bool Error { get; set; }

		public string Message { get; set; }

		/// <summary>
		/// Unknown until a factory or caller sets another state.
		/// </summary>
		public ConnectionState State { get; set; } = ConnectionState.Unknown;

		public ConnectionProtocolType Protocol { get; set; }

        public int CurrentBaudRate { get; set; }

        public string Info { get; set; }

        /// <summary>
        /// The message is trimmed, so a null message throws. Protocol is left at its default.
        /// </summary>
        public static PortState GetErrorState(string message)
        {
            return new PortState 
            { 
                Error = true, 
                Message = message.Trim(),
                State = ConnectionState.Disconnected,
                Info = string.Empty
            };
        }

        public static PortState GetConnectedState(ConnectionProtocolType protocol, string info = null)
        {
            return new PortState 
            { 
                State = ConnectionState.Connected, 
                Protocol = protocol ,
                Info = info
            };
        }

        public static PortState GetDisconnectedState(string info = null)
        {
            return new PortState { State = ConnectionState.Disconnected, Info = info };
        }

        public static PortState GetConnectingState(string info = null)
        {
            return new PortState { State = ConnectionState.Connecting, Info = info };
        }

        /// <summary>
        /// Detecting is reported as Connecting. Both branches give CurrentBaudRate 0 when baudRate
        /// is 0, while e.g. 9600 sets it to 9600.
        /// </summary>
        public static PortState GetDetectingState(string detectingString, int baudRate = 0)
        {
            return baudRate == 0 ? new PortState {State = ConnectionState.Connecting, Info = detectingString} 
                                 : new PortState {State = ConnectionState.Connecting, Info = detectingString, CurrentBaudRate = baudRate};
        }
    }
}
