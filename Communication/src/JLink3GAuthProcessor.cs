/*
 * Runs a login exchange with a modem shell as a deterministic state machine. Each modem answer is
 * reduced to one symbol, and the transition table moves the LoginState from None, through waiting
 * for login or password, to Logged, Incorrect or Timeout. GetNextCommand asks the commander which
 * command follows a given state. The first answer can choose the starting state. Seeing the
 * shorter "jlink" shell prompt sets the Lte flag.
 */
using System.Linq;

using Communication.Radio;

using Utilities;

namespace Communication
{
	public class JLink3GAuthProcessor : ModemStateProcessor<LoginState, string>
	{
		/// <summary>
		/// Every value of the LoginState enum belongs to the machine's state set.
		/// </summary>
		private static LoginState[] _q = typeof(LoginState).GetEnumValues().Cast<LoginState>().ToArray();
		private static string[] _sigma = 
                {
                    "root@jlink3g:~#",
                    "jlink3g login:",
                    "Password:",
                    "Login incorrect",
                    "Password:",
                    "Login timed out",
                    "root@jlink:~#",
                    "jlink login:",
                    Radio.Constants.JLinkLogin
                };
		/// <summary>
		/// Only None, WaitLogin and WaitPassword have outgoing transitions. The "jlink" login
		/// prompts lead out of None only. The "jlink" shell prompt is accepted from None and from
		/// WaitPassword.
		/// </summary>
		private static Transition<LoginState, string>[] _delta = 
                {
                    new Transition<LoginState, string>(LoginState.None  , "jlink3g login:"          , LoginState.WaitLogin    ),
                    new Transition<LoginState, string>(LoginState.None  , "Password:"              , LoginState.WaitPassword ),
                    new Transition<LoginState, string>(LoginState.None  , "root@jlink3g:~#"         , LoginState.Logged       ),
                    new Transition<LoginState, string>(LoginState.None  , "Login incorrect"         , LoginState.Incorrect    ),
                    new Transition<LoginState, string>(LoginState.None  , "Login timed out"         , LoginState.Timeout      ),

                    new Transition<LoginState, string>(LoginState.WaitLogin  , "Password:"          , LoginState.WaitPassword ),
                    new Transition<LoginState, string>(LoginState.WaitLogin  , "root@jlink3g:~#"    , LoginState.Logged       ),
                    new Transition<LoginState, string>(LoginState.WaitLogin  , "Login incorrect"    , LoginState.Incorrect    ),
                    new Transition<LoginState, string>(LoginState.WaitLogin  , "Login timed out"    , LoginState.Timeout      ),

                    new Transition<LoginState, string>(LoginState.WaitPassword  , "root@jlink3g:~#" , LoginState.Logged       ),
                    new Transition<LoginState, string>(LoginState.WaitPassword  , "Login incorrect" , LoginState.Incorrect    ),
                    new Transition<LoginState, string>(LoginState.WaitPassword  , "Login timed out" , LoginState.Timeout      ),
                    new Transition<LoginState, string>(LoginState.WaitPassword  , "root@jlink:~#"   , LoginState.Logged       ),

                    new Transition<LoginState, string>(LoginState.None  , "jlink login:"            , LoginState.WaitLogin    ),
                    new Transition<LoginState, string>(LoginState.None  , Radio.Constants.JLinkLogin, LoginState.WaitLogin    ),
                    new Transition<LoginState, string>(LoginState.None  , "root@jlink:~#"           , LoginState.Logged)
                };
		/// <summary>
		/// These are the machine's accepting states; no transitions lead out of them.
		/// </summary>
		private static LoginState[] _f = { LoginState.Incorrect, LoginState.Timeout, LoginState.Logged };

		public bool Lte { get; private set; }

		private JLink3GCommander _commander = new JLink3GCommander();

		public JLink3GAuthProcessor(IModemSession session) 
			: base(new DeterministicFSM<LoginState, string>(_q, _sigma, _delta, LoginState.None, _f), session)
		{
		}

		/// <summary>
		/// Lets a caller supply its own alphabet and transitions while keeping the same states,
		/// start state and final states.
		/// </summary>
		public JLink3GAuthProcessor(IModemSession session, string[] sigma, Transition<LoginState, string>[] delta) 
			: base(new DeterministicFSM<LoginState, string>(_q, sigma, delta, LoginState.None, _f), session)
		{
		}

		public void InitProcessor(ModemAnswer firstAnswer)
		{
			// The state is looked up from None using the first answer; the machine is started
			// there only when that state is not None.
			LoginState state = GetInitialState(firstAnswer);

			if (state != LoginState.None)
			{
				InitStateMachine(state);
			}
		}

		public override ModemCommand GetNextCommand(LoginState state)
		{
			return _commander.GetCommand(_commander.AuthNextCommand(state));
		}

		protected override string GetSymbol(ModemAnswer result)
		{
			return GetSymbolFromAnswer(result);
		}

		protected virtual string GetSymbolFromAnswer(ModemAnswer result)
		{
			// The checks run in this order, so an answer holding both the timeout and the
			// incorrect message yields the timeout symbol.
			if (result.Answer.Contains("Login timed out"))
			{
				return "Login timed out";
			}

			if (result.Answer.Contains("Login incorrect"))
			{
				return "Login incorrect";
			}

			if (result.Answer.Contains("root@jlink:~#"))
			{
				// Nothing in this code resets Lte once it is true.
				Lte = true;

				return "root@jlink:~#";
			}

			// Otherwise the last whitespace-separated word is used: an answer ending in
			// "Password:" yields "Password:". An answer ending in whitespace yields an empty
			// string.
			return result.Answer.Split().LastOrDefault();
		}

		public LoginState GetInitialState(ModemAnswer result)
		{
			// Uses GetSymbolFromAnswer as well, so this lookup also sets Lte when the shorter
			// shell prompt appears.
			string symbol = GetSymbolFromAnswer(result);

			return GetState(LoginState.None, symbol);
		}
	}
}
