/*
 * Makes the base observable's notify calls public, so other code can push port states, completion
 * or errors to subscribers.
 */
using System;

using Utilities;

namespace Communication
{
	public class PortObservable : Observable<PortState>
	{
		public void Update(PortState state)
		{
			this.Notify(state);
		}

		public void Completed()
		{
			this.NotifyCompleted();
		}

		public void Error(Exception ex)
		{
			this.NotifyError(ex);
		}
	}
}
