/*
 * Pairs an interface symbol with its state, which starts as unavailable.
 */
namespace NetInterfaces
{
	#region Internal types to support displaying and setting of Com. interface state

	/// <summary>
	/// поддержка отображения идентификации через com_interface
	/// </summary>
	public class RcCommunInerface
	{
		public CommunInerfaceType Symbol { get; set; }

		public ComInterfaceState State { get; set; } = ComInterfaceState.unavailable;

		/// <summary>
		/// Returns a separate instance with the same symbol and state.
		/// </summary>
		public RcCommunInerface Copy()
		{
			return new RcCommunInerface { Symbol = Symbol, State = State };
		}

	}
	#endregion
}
