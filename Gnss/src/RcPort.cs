/*
 * Describes a receiver port as display text paired with a port path, and lists the fixed set of
 * fourteen known channels.
 */
using System.Collections.Generic;

namespace Gnss
{
    public class RcPort
    {
        public RcPort(string text, string param)
        {
            Text = text;
            Param = param;
        }
        public string Text { get; set; }
        public string Param { get; set; }
        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        public bool IsProtected { get; set; }

        public static RcPort[] GetAllRcChannels()
        {
            // Builds fresh instances on every call, so a caller may change IsProtected on the
            // returned ports without affecting other callers.
            var ret = new List<RcPort>
            {
                new RcPort(Constants.Bluetooth, "blt/a"),
                new RcPort(Constants.SerialA, "ser/a"),
                new RcPort(Constants.SerialB, "ser/b"),
                new RcPort(Constants.SerialC, "ser/c"),
                new RcPort(Constants.SerialD, "ser/d"),
                new RcPort(Constants.CanA, "can/a"),
                new RcPort(Constants.CanB, "can/b"),
                new RcPort(Constants.TcpCl, "tcpcl/a"),
                new RcPort(Constants.TcpA, "tcp/a"),
                new RcPort(Constants.TcpB, "tcp/b"),
                new RcPort(Constants.TcpC, "tcp/c"),
                new RcPort(Constants.TcpD, "tcp/d"),
                new RcPort(Constants.TcpE, "tcp/e"),
                new RcPort(Constants.Usb, "usb/a")
            };
            return ret.ToArray();
        }
    }
}
