/*
 * Holds one communication interface's type and connection state, defaulting to Disconnected. The
 * underscore-named properties are the settable stores, and symbol and state are read-only views of
 * them.
 */
namespace SpectraControls
{
    using NetInterfaces;

    public class Device
    {
        public CommunInerfaceType _symbol { get; set; }

        public CommunInerfaceType symbol
        {
            get
            {
                return _symbol;
            }
        }

        public ComInterfaceState state
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// Copies both values into a new instance.
        /// </summary>
        public Device Copy()
        {
            return new Device { _symbol = symbol, _state = state };
        }

        public ComInterfaceState _state { get; set; } = ComInterfaceState.Disconnected;
    }
}
