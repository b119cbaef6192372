/*
 * Serial port settings parsed from a string dictionary of named properties, and rendered back as
 * display text and address text. ParseProperty requires entries for port, parity, baud rate, data
 * bits, stop bits, RTS enable and driver. The first entry that is missing or unparsable raises an
 * exception naming that key, and the outer catch rewraps it with the serial connection name and
 * the inner message. A successful parse overwrites all seven values, so the field defaults apply
 * only to instances built directly. IsBlt is not set by the parser.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO.Ports;
    using LocalResources.Properties;
    using Utilities;
    using Constants = Communication.Constants;

    public class SerialProperties : IChannelInfo
    {
        /// <summary>
        /// The defaults are 8 data bits, one stop bit, 115200 baud and the .NET driver. Parity
        /// starts at the enum's zero value, Parity.None.
        /// </summary>
        private int _dataBits = 8;
        private Parity _parity;
        private StopBits _stopBits = StopBits.One;
        private int _baudRate = 115200;
        private SerialDriver _driver = SerialDriver.NetDriver;

        public string Port { get; set; }

        public Parity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        public StopBits StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        public bool RtsEnable { get; set; }

        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        public bool IsBlt { get; set; }

        public SerialDriver Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public static SerialProperties ParseProperty(Dictionary<string, string> properties)
        {
            var serProp = new SerialProperties();

            try
            {
                string valuePort;
                // A null dictionary fails on this call with a NullReferenceException, which the
                // outer catch rewraps like any other error.
                if (!properties.TryGetValue(Constants.PortProperty, out valuePort))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.PortProperty));
                }

                serProp.Port = valuePort;

                string valueParity;
                if (!properties.TryGetValue(Constants.ParityProperty, out valueParity))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.ParityProperty));
                }

                // Enum.Parse is case-sensitive and accepts names or numeric text, so "Even" and
                // "2" both parse but "even" throws. That exception is not the NotValidProperty
                // one, but it is still rewrapped below.
                serProp.Parity = (Parity)Enum.Parse(typeof(Parity), valueParity);

                string valueBaudRate;
                int baudRateVal;
                // int.TryParse rejects fractional or empty text. "115200" passes, while "9600.0"
                // raises the NotValidProperty error for the baud-rate key.
                if (!properties.TryGetValue(Constants.BaudRateProperty, out valueBaudRate) ||
                    !int.TryParse(valueBaudRate, out baudRateVal))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.BaudRateProperty));
                }

                serProp.BaudRate = baudRateVal;

                string valueDataBits;
                int dataBitsVal;
                if (!properties.TryGetValue(Constants.DataBitsProperty, out valueDataBits) ||
                    !int.TryParse(valueDataBits, out dataBitsVal))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.DataBitsProperty));
                }

                serProp.DataBits = dataBitsVal;

                string stopBits;
                if (!properties.TryGetValue(Constants.StopBitsProperty, out stopBits))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.StopBitsProperty));
                }

                // Follows the same rules as parity, so "One" and "1" both give StopBits.One.
                serProp.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBits);

                string valueRtsStr;
                bool valueRts;
                // bool.TryParse accepts only true or false, in any letter case and with
                // surrounding whitespace allowed. "1" fails and raises the RTS key error.
                if (!properties.TryGetValue(Constants.RtsEnableProperty, out valueRtsStr) ||
                    !bool.TryParse(valueRtsStr, out valueRts))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.RtsEnableProperty));
                }

                serProp.RtsEnable = valueRts;

                // These initial values are replaced by the out parameters. Unlike Enum.Parse
                // above, Enum.TryParse does not throw, so a bad driver name is reported through
                // the NotValidProperty message.
                var driverVal = string.Empty;
                var driver = SerialDriver.NetDriver;
                if (!properties.TryGetValue(Constants.DriverProperty, out driverVal) ||
                    !Enum.TryParse(driverVal, out driver))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.DriverProperty));
                }

                serProp.Driver = driver;
            }
            catch (Exception e)
            {
                // Every failure above ends here, so callers see a plain Exception whose message
                // holds the serial connection name and the inner message. The original exception
                // is not attached; only its message is kept.
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.ConnectionSettingsParseError, Constants.SerialConnectionName, e.Message));
            }

            return serProp;
        }

        /// <summary>
        /// Display text showing the port, the baud rate and the RTS flag labelled as Handshake. For
        /// example, COM3 at 115200 with RTS on gives "COM3:115200, Handshake:True".
        /// </summary>
        public string ChannelInfo
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture,"{0}:{1}, Handshake:{2}",
                    this.Port, this.BaudRate, this.RtsEnable);
            }
        }

        /// <summary>
        /// Formats with the installed UI culture rather than the current one and reads the
        /// baud-rate field directly. For example, COM3 at 115200 gives "Serial:COM3:115200".
        /// </summary>
        public string GetAddressString()
        {
            return string.Format(CultureInfo.InstalledUICulture, "Serial:{0}:{1}",
                this.Port, _baudRate);
        }
    }
}
