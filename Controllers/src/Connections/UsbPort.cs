/*
 * Represents a USB connection by its device descriptor string. The constructor takes GnssId from
 * the descriptor's last segment when the descriptor matches the expected USB path. The descriptor
 * itself drives ordering, equality and hashing, and it fills the UsbReceiverId property of the
 * connection set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Communication;

namespace Controllers.Connections
{
    public class UsbPort : IPort, IEqualityComparer<UsbPort>
    {
        /// <summary>
        /// Group 2 is the alphanumeric tail after the fixed prefix; for example,
        /// "USB\VID_1A46&amp;PID_0000\AB12" gives "AB12".
        /// </summary>
        private static readonly Regex descMask = new Regex(@"(USB\\VID_1A46&PID_0000\\)([a-zA-Z0-9]+)$");

        public string BltAddress
        {
            get { return String.Empty; }
        }

        public string BltName
        {
            get { return String.Empty; }
        }

        public string Description
        {
            get { return "Usb Port"; }
        }

        public string Descriptor { get; private set; }

        public string GnssId { get; set; }

        public string Manufacturer
        {
            get { return "Dravirix GNSS"; }
        }

        public string Name { get; set; }

        public ConnectionChannelType Type
        {
            get { return ConnectionChannelType.Usb; }
        }

        public ConnectionSet ConnectionSet
        {
            get
            {
                var set = new UsbConnectionSet();
                set.Properties["UsbReceiverId"] = Descriptor;
                return set;
            }
        }

        public string GnssModel { get; set; }

        public UsbPort(string descriptor)
        {
            Match match = descMask.Match(descriptor);

            // A descriptor that doesn't match keeps the whole string as GnssId. A null descriptor
            // makes Match throw.
            if (match.Success)
                GnssId = match.Groups[2].Value;
            else
                GnssId = descriptor;

            Descriptor = descriptor;
        }

        /// <summary>
        /// Uses the same scheme as TcpPort: 0 for a non-UsbPort, an empty other descriptor or an
        /// equal one. Otherwise the other descriptor is compared with this one.
        /// </summary>
        public int CompareTo(object obj)
        {
            var port = obj as UsbPort;

            if (port == null || string.IsNullOrEmpty(port.Descriptor))
                return 0;

            if (port.Descriptor == Descriptor)
                return 0;

            return port.Descriptor.CompareTo(Descriptor);
        }

        public override string ToString()
        {
            return GnssId;
        }

        public bool ValidatePort()
        {
            return true;
        }

        #region IEqualityComparer<UsbPort> Members

        public bool Equals(UsbPort x, UsbPort y)
        {
            return x.Descriptor == y.Descriptor;
        }

        public int GetHashCode(UsbPort obj)
        {
            return obj.Descriptor.GetHashCode();
        }

        #endregion
    }
}
