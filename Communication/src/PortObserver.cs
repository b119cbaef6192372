/*
 * Keeps the most recent port state. Errors and completion change that same object in place to
 * Disconnected, so OnNext must have set Last first or they throw.
 */
using System;

using Utilities;

namespace Communication
{
	public class PortObserver: IObserver<PortState>
	{
		public PortState Last { get; set; }

		public void OnNext(PortState state)
		{
            Last = state;
		}

		public void OnError(Exception error)
		{
			Last.Error   = true;
			
			Last.Message = error.Message.Trim();

			Last.State   = NetInterfaces.ConnectionState.Disconnected;

            Last.Info = string.Empty;
		}

		public void OnCompleted()
		{
            Last.State    = NetInterfaces.ConnectionState.Disconnected;
			
			Last.Protocol = ConnectionProtocolType.None;
		}
	}
}
