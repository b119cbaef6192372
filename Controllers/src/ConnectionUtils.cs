/*
 * Builds channel settings from a saved connection set, and lists USB receivers and serial ports to
 * choose from. ParseSettings picks a settings creator by channel type and passes it the set's
 * properties. GetSerPorts queries WMI for Plug and Play entities of one device class. For ports
 * enumerated under BTHENUM, it reads a hex device address from the DeviceID and gets the device's
 * name from the registry through GetBluetoothRegistryName. Each discovery method logs any
 * exception and returns whatever it had collected up to that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Communication;
using Communication.Transport;
using Microsoft.Win32;
using ModemSpectraData;
using Utilities;
using Controllers.Connections;
using System.Text;

namespace Controllers
{
    /// <summary>
    /// Helpers for connection settings and port discovery.
    /// </summary>
    public static class ConnectionUtils
    {
        /// <summary>
        /// Parses the settings.
        /// </summary>
        /// <param name="set">The set.</param>
        /// <returns></returns>
        public static IChannelInfo ParseSettings(ConnectionSet set)
        {
            ChannelSettingsFactory factory = null;
            switch (set.ChannelType)
            {
                case ConnectionChannelType.Tcp:
                case ConnectionChannelType.Ntrip:
                    // Tcp and Ntrip channels share the same settings creator.
                    factory = new TcpSettingsCreator();
                    break;

                case ConnectionChannelType.Serial:
                    factory = new SerSettingsCreator();
                    break;

                case ConnectionChannelType.Usb:
                    factory = new UsbSettingsCreator();
                    break;
                case ConnectionChannelType.CAN:
                    factory = new CanSettingsCreator();
                    break;
                default:
                    // An unknown channel type throws here, before the try block, so this exception
                    // reaches the caller instead of being logged.
                    throw new ArgumentOutOfRangeException();
            }
            try
            {
                return factory.FactoryMethod(set.Properties);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            // When the creator fails, the result is null, so callers must check for it.
            return null;
        }

        /// <summary>
        /// Gets the usb ports.
        /// </summary>
        /// <returns></returns>
        public static UsbPort[] GetUsbPorts()
        {
            var portList = new List<UsbPort>();
            try
            {
                var deviceNames = UsbUtilities.GetAvailableDravirixOrSelvatroUsbReceivers();
                portList.AddRange(deviceNames.Select(p => new UsbPort(p)));
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            // If the receiver lookup throws, this returns an empty array.
            return portList.ToArray();
        }

        /// <summary>
        /// Gets the ser ports.
        /// </summary>
        /// <returns></returns>
        public static List<ComPort> GetSerPorts()
        {
            var ports = new List<ComPort>();
            try
            {
                var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");

                var managementObject = searcher.Get().Cast<ManagementObject>();
                var p1 = managementObject.Select(s => s.Properties);
                foreach (var properties in p1)
                {
                    ComPort port = new ComPort(properties);
                    // Entities without a ClassGuid or DeviceID are skipped entirely, so they never
                    // appear in the list.
                    if ((properties["ClassGuid"] != null) && (properties["DeviceID"] != null))
                    {
                        // Only BTHENUM device IDs get Bluetooth fields; other ports are added with
                        // those fields left as the ComPort constructor set them.
                        if (string.Equals(properties["ClassGuid"].Value.ToString(), "{4d36e978-e325-11ce-bfc1-08002be10318}", StringComparison.InvariantCulture) &&
                            properties["DeviceID"].Value.ToString().Contains("BTHENUM"))
                        {
                            // DeviceID BTHENUM\\{00001101-0000-1000-8000-00805F9B34FB}\\7&DB7E59D&2&XX_YYYYYYYYYYYY_C00000000
                            var arr = properties["DeviceID"].Value.ToString().Split('&');
                            // "--" remains as the placeholder unless a nonzero address is found
                            // below.
                            port.BltName = "--";
                            port.BltAddress = "--";
                            // The address is the fifth '&'-separated segment of the DeviceID, cut
                            // at its first '_'; IDs with four or fewer segments keep the
                            // placeholders.
                            if (arr.Length > 4)
                            {
                                var blt = arr[4].Split('_')[0];
                                // The segment is parsed as hex, and an all-zero address keeps the
                                // placeholders.
                                if (Convert.ToUInt64(blt, 16) > 0)
                                {
                                    // The registry value is stored as bytes, so trailing NUL
                                    // characters are trimmed after trimming whitespace.
                                    port.BltName = GetBluetoothRegistryName(blt).Trim().TrimEnd('\x00');
                                    port.BltAddress = blt;
                                }
                            }
                        }
                        ports.Add(port);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            return ports;
        }

        /// <summary>
        /// Gets the name of the bluetooth registry.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        private static string GetBluetoothRegistryName(string address)
        {
            var name = "";

            var rootKeyName = @"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices";
            var keyName = $@"{rootKeyName}\{address}";

            using (var key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                // A missing device key, or a Name value that is absent or not a byte array, yields
                // the empty string.
                if (key != null)
                {
                    var lName = key.GetValue("Name") as byte[];

                    if (lName != null)
                    {
                        name = Encoding.ASCII.GetString(lName);
                    }
                }
            }

            return name;
        }
    }
}
