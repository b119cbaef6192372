/*
 * Drives a state machine against a GNSS session. For each state, a subclass picks a GREIS command,
 * the reply is awaited, and the subclass maps that reply to the symbol for the next transition.
 */
using Gnss;
using Gnss.Greis;
using System;
using System.Threading.Tasks;
using Utilities;

namespace Gnss
{
	public abstract class GnssStateProccess<T1, T2> : StateProcessor<T1, T2>
	{
		public abstract GreisCommand GetNextCommand(T1 state);

		protected abstract T2 GetSymbol(IGreisReply result);

		protected IGnssSession Session { get; private set; }

		public GnssStateProccess(DeterministicFSM<T1, T2> stateMachine, IGnssSession session)
			: base(stateMachine)
		{
			this.Session = session;
		}

		public override async Task<T2> PermitNextStep(T1 state)
		{
			IGreisCommand req = GetNextCommand(state);
			IGreisReply result = null;
			// When no command is given for a state, no request is sent and GetSymbol receives
			// null.
			if (req != null)
			{ 
				result = await Session.GetSingleReplyAsync(req);
			}
			return GetSymbol(result);
		}
	}
}
