/*
 * Wraps one WMI property collection that describes a serial port and exposes it as an IPort. Every
 * property reads the collection again on each access, so nothing is cached. The driver is worked
 * out from the Service string and the first hardware ID. That driver then decides whether GnssId
 * comes from DeviceID and whether Description gets an interface suffix. The COM name parsed out of
 * Name is what sorting, equality, hashing and the connection set handed to the transport all rely
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Communication;
using Utilities;

namespace Controllers.Connections
{
    public class ComPort : IPort, IEqualityComparer<ComPort>
    {
        /// <summary>
        /// The source of every WMI-backed property. It is held by reference and read on each
        /// access.
        /// </summary>
        private readonly PropertyDataCollection _properties;
        /// <summary>
        /// Holds the value given through GnssId's setter. It is returned only when the driver isn't
        /// Jgusbser.
        /// </summary>
        private string _gnssId;
        private readonly Regex regexPortName = new Regex(@"(COM\d+)");
        private readonly Regex ftdiConv = new Regex(@"^FTDIBUS\\VID_0403\+PID_6011\+FTVNGMH3(\w+)\\0000$");
        /// <summary>
        /// Captures the text after PID_ in the first hardware ID. PID compares it with "0006" to
        /// choose between the two FTSER2K drivers.
        /// </summary>
        private readonly Regex ftdiPid = new Regex(@"^FTDIBUS\\COMPORT&VID_1A46&PID_(\w+)$");
        /// <summary>
        /// Captures the two-digit interface number after MI_, for example 01 from a string ending
        /// in "&amp;MI_01".
        /// </summary>
        private readonly Regex ftdiHardId = new Regex(@"^.+\\.*&.*&MI_(0\d)$");      
        public ComPort(PropertyDataCollection port)
        {
            _properties = port;
            
        }
        /// <summary>
        /// Proxy-метод для быстрого обращения к параметрам WMI
        /// </summary>
        public string Caption
        {
            // Caption, DeviceID, PNPDeviceID and Name call ToString on the WMI value with no null
            // check, so a null value throws NullReferenceException.
            get { return _properties["Caption"].Value.ToString().Trim(); }
        }

        /// <summary>
        /// Proxy-метод для быстрого обращения к параметрам WMI
        /// </summary>
        public string Description
        {
            get
            {
                // For an FtdiSer2k port whose second hardware ID ends in MI_01, this gives the
                // trimmed description followed by " (B)".
                if (!string.IsNullOrEmpty(FtdiConverter))
                    return _properties["Description"].Value.ToString().Trim() + " (" + FtdiConverter + ")";
                return _properties["Description"].Value.ToString().Trim();
            }
        }

        /// <summary>
        /// Proxy-метод для быстрого обращения к параметрам WMI
        /// </summary>
        public virtual string DeviceID
        {
            get { return _properties["DeviceID"].Value.ToString().Trim(); }
        }

        public string PNPDeviceID
        {
            get { return _properties["PNPDeviceID"].Value.ToString().Trim(); }
        }

        /// <summary>
        /// Proxy-метод для быстрого обращения к параметрам WMI
        /// </summary>
        public string Manufacturer
        {
            // Manufacturer and Service turn a null WMI value into an empty string instead of
            // throwing.
            get { return _properties["Manufacturer"].Value == null ? string.Empty : _properties["Manufacturer"].Value.ToString().Trim(); }
        }

        /// <summary>
        /// Proxy-метод для быстрого обращения к параметрам WMI
        /// </summary>
        public string Name
        {
            get { return _properties["Name"].Value.ToString().Trim(); }
        }


        public string Service
        {
            get { return _properties["Service"].Value != null ? _properties["Service"].Value.ToString() : String.Empty; }
        }

        public string[] HardwareID
        {
            // Gives null when the WMI value is null or isn't a string array.
            get { return _properties["HardwareID"].Value as string[]; }
        }

        public string PID
        {
            get { 
                var hardwareId = HardwareID;
                if (hardwareId != null && hardwareId.Length > 0)
                {
                    // Only the first hardware ID is matched. When there is no match, the captured
                    // group's value is empty, so the property still returns an empty string.
                    Match pid = ftdiPid.Match(hardwareId[0]);
                    if (pid.Success || pid.Groups.Count == 2)
                        return pid.Groups[1].Value;
                }
                return string.Empty;
            }
        }

        public virtual SerialDriver Driver
        {
            
            // The checks run in order, and "jgusbser" must be tested before "usbser" because it
            // contains it. Contains is case-sensitive. FTSER2K needs an exact match, and then PID
            // "0006" selects FtdiSer2kCdc while any other PID selects FtdiSer2k. Everything else,
            // including an empty Service, falls through to UsbGps.
            get
            {
                if (Service.Contains("jgusbser"))
                    return SerialDriver.Jgusbser;
                if (Service.Contains("usbser"))
                    return SerialDriver.Usbser;
                if (Service.Contains("BTH"))
                    return SerialDriver.Bluetooth;
                if (Service == "FTSER2K")
                    return PID == "0006" ? SerialDriver.FtdiSer2kCdc : SerialDriver.FtdiSer2k;
                // к Ftdi-драйверу относится JGPS-Receiver и виртуальный порт, создаваемый Ftdi-конвертерами
                return SerialDriver.UsbGps;
            }
        }

        public string BltAddress { get; set; }

        public string BltName { get; set; }

        public string GnssId 
        { 
            get
            {
                // For Jgusbser ports the ID is the last backslash-separated segment of DeviceID,
                // so a value set through the setter is ignored for them.
                if (Driver == SerialDriver.Jgusbser)
                    return DeviceID.ToString().Split('\\').LastOrDefault();

                return _gnssId;
            }
            set { _gnssId = value; }
        }

        public string FtdiConverter
        { 
            get
            {
                // Only FtdiSer2k ports with exactly two hardware IDs get a label. The MI_ number
                // of the second ID maps 00 to "A - GNSS", 01 to B, 02 to C and 03 to D. Numbers 04
                // to 09 come back as the bare two digits.
                if (Driver == SerialDriver.FtdiSer2k)
                {
                    var hardwareIds = HardwareID;
                    if (hardwareIds != null && hardwareIds.Length == 2)
                    {
                        var match = hardwareIds[1];
                        if (ftdiHardId.IsMatch(match))
                        {
                            if (ftdiHardId.Match(match).Groups.Count == 2)
                            {
                                return ftdiHardId.Match(match).Groups[1].Value.Replace("00", "A - GNSS").Replace("01", "B").Replace("02", "C").Replace("03", "D");
                            }
                            
                        }

                    }
                }
                    return string.Empty;
            }
        }

        /// <summary>
        /// Получает название порта ComX
        /// </summary>
        public virtual string Port
        {
            get
            {
                // Takes the first COMn in Name; for example, "USB Serial Port (COM7)" gives
                // "COM7". A name without one gives an empty string.
                var match = regexPortName.Match(Name);
                var screenName = "";

                if (match.Success)
                    screenName = match.Groups[1].ToString();

                return screenName;
            }
        }

        #region IConnection Members

        public ConnectionSet ConnectionSet
        {
            get
            {
                // A new set is built on each read. It carries the WMI Name, plus the port and the
                // driver's enum name as text properties.
                var compConnectionSet = new SerConnectionSet { SystemName = Name };
                compConnectionSet.Properties[Communication.Constants.PortProperty] = Port;
                compConnectionSet.Properties[Communication.Constants.DriverProperty] = Driver.ToString();
                return compConnectionSet;
            }
        }

        public string GnssModel { get; set; }

        public ConnectionChannelType Type
        {
            get { return ConnectionChannelType.SerialPort; }
        }

        #endregion
        #region IComparable>

        /// <summary>
        /// A non-ComPort argument gives -1 and equal names give 0. Otherwise the other port's
        /// number is compared with this one's: COM3 against COM10 gives 10.CompareTo(3) = 1, so an
        /// ascending sort lists higher numbers first.
        /// </summary>
        public int CompareTo(object obj)
        {
            ComPort port = obj as ComPort;
            if (port == null)
                return -1;
            if (port.Port == Port)
                return 0;
            var portComparedNumber = GetPortNumber(port.Port);
            var portNumber = GetPortNumber(Port);
            return portComparedNumber.CompareTo(portNumber);
        }

        private static int GetPortNumber(string port)
        {
            int number;
            // TrimStart strips any leading C, O or M characters, so "COM12" gives 12. An empty or
            // unparsable name gives -1.
            if (int.TryParse(port.TrimStart("COM".ToCharArray()), out number))
                return number;
            return -1;
        }

        #endregion
        #region IEqualityComparer<ComPort> Members

        /// <summary>
        /// Two ports are equal when their COM names match, and the hash uses the same name so the
        /// two stay consistent. A null argument throws.
        /// </summary>
        public bool Equals(ComPort x, ComPort y)
        {
            return x.Port == y.Port;
        }

        public int GetHashCode(ComPort obj)
        {
            return obj.Port.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Always reports the port as valid.
        /// </summary>
        public bool ValidatePort()
        {
            return true;
        }
    }
}
