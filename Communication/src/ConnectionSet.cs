/*
 * Describes a saved connection: a name, an identifier, a protocol type, an enabled flag and a
 * string-to-string property dictionary keyed by Constants. Each subclass fixes the channel type
 * and supplies its default dictionary. The Properties getter creates that dictionary the first
 * time it is read. ToString builds an address label from the dictionary according to the channel
 * type. Static factories build default dictionaries for serial, TCP, CAN, remote and USB settings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;

using NetInterfaces;
using static NetInterfaces.CanXmlUtilities;

using Utilities;

namespace Communication
{
	public class ConnectionSet: EditedSettings
	{
		private UUID _uuid;

		public UUID uuid 
		{
			get { return _uuid; }
			set { _uuid = value; }
		}

		private string _name;
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Subclasses override this together with GetDictionary, and ToString uses it to choose
		/// which keys to read.
		/// </summary>
		public virtual ConnectionChannelType ChannelType
		{
			get { return ConnectionChannelType.SER; }
		}

		private ConnectionProtocolType _protocolType = ConnectionProtocolType.GNSS;
		
		public ConnectionProtocolType ProtocolType
		{
			get { return _protocolType; }
			set { _protocolType = value; }
		}

		private bool _enabled = true;
		
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		private Dictionary<string, string> _properties;
		
		/// <summary>
		/// The dictionary comes from the virtual GetDictionary on first read; a null assigned
		/// through the setter is rebuilt the same way on the next read.
		/// </summary>
		public Dictionary<string, string> Properties
		{
			get 
			{
				if (_properties == null)
				{
					_properties = GetDictionary();
				}

				return _properties;
			}

			set { _properties = value; }
		}

		public virtual Dictionary<string, string> GetDictionary()
		{
			return GetTcpDictionary();
		}

		public override EditedSettings CopySettings()
		{
			// Creates an instance of the runtime subclass through its public parameterless
			// constructor and lets the base copy properties into it.
			return CopySettingProperties((ConnectionSet)System.Activator.CreateInstance(GetType())) as ConnectionSet;
		}

		public override string ToString()
		{
			string address = string.Empty;

			// Keys are read through the indexer, so a dictionary without the expected key throws
			// KeyNotFoundException. CAN and REMOTE leave the address empty. E.g. serial defaults
			// give "SER COM1 115200".
			switch(ChannelType)
			{
				case ConnectionChannelType.TCPI:
				case ConnectionChannelType.TCP:
					address = Properties[Constants.AddressProperty] + " " + Properties[Constants.PortProperty];
					break;

				case ConnectionChannelType.SER:
					address = Properties[Constants.PortProperty] + " " + Properties[Constants.BaudRateProperty];
					break;

				case ConnectionChannelType.USB:
					address = Properties[Constants.IdProperty];
					break;
			}

			return string.Format(CultureInfo.CurrentCulture, "{0} {1}", ChannelType, address);
		}

		public static Dictionary<string, string> GetSerDictionary()
		{
			// Enum and boolean defaults are stored by name, so Parity.None is stored as "None",
			// StopBits.One as "One" and RtsEnable as "True".
			return new Dictionary<string, string>
			{
				{Constants.PortProperty     ,"COM1"             },
				{Constants.ParityProperty   ,Parity.None.ToString() },
				{Constants.BaudRateProperty ,"115200" },
				{Constants.DataBitsProperty ,"8" },
				{Constants.StopBitsProperty ,StopBits.One.ToString() },
				{Constants.RtsEnableProperty,true.ToString() },
                { Constants.DriverProperty, SerialDriver.UsbSerial.ToString() }
			};
		}

		public static Dictionary<string, string> GetTcpDictionary()
		{
			// Address, port, logical port and password start empty; the raw flag is stored under
			// the ComAdap key as "False".
			return new Dictionary<string, string>
			{
				{Constants.AddressProperty    ,string.Empty},
				{Constants.PortProperty       ,string.Empty},
				{Constants.LogicalPortProperty,string.Empty},
				{Constants.PasswordProperty   ,string.Empty},
				{Constants.SslProperty        ,bool.FalseString},
                {Constants.RawProperty        , false.ToString() }
			};
		}

        public static Dictionary<string, string> GeCanDictionary()
        {
            var d = new Dictionary<string, string>();

            d.Add(Constants.CanChannelNumberProperty, string.Empty);
            d.Add(Constants.CanBaudRate, "250K");
            d.Add(Constants.CanExtMessage, false.ToString());
            d.Add(Constants.CanErrMessage, false.ToString());
            d.Add(Constants.CanRemReqMessage, false.ToString());
            // The Ids entry holds a one-element array serialized to an XML string: in and out ids
            // are both 1792 and both counts are 8.
            d.Add(Constants.IDS, CanXmlUtilities.SerializeToXmlString(new CanIdContent[] {new CanIdContent() {OutId = "1792", InId = "1792", InCount = "8", OutCount = "8" } }));

            return d;
        }
        public static Dictionary<string, string> GeRemoteDictionary()
        {
            var d = new Dictionary<string, string>();

            // Stores the string form of a UUID created for this dictionary, with the protocol
            // stored by enum name.
            d.Add(Constants.UUIDProperty, new UUID().ToString());
            d.Add(Constants.ProtocolType, ConnectionProtocolType.GNSS.ToString());
            d.Add(Constants.INFO, string.Empty);

            return d;
        }

        public static Dictionary<string, string> GetUsbDictionary()
        {
            return new Dictionary<string, string>
            {
                {Constants.IdProperty  ,string.Empty },
            };
        }
    }

	public class SerConnectionSet: ConnectionSet
	{
		public override ConnectionChannelType ChannelType
		{
			get { return ConnectionChannelType.SER; }
		}

		public override Dictionary<string, string> GetDictionary()
		{
			return GetSerDictionary();
		}

		public List<int> BaudRates { get; set; }
		public string SystemName { get; set; }
	}

	public class TcpConnectionSet: ConnectionSet
	{
		public override ConnectionChannelType ChannelType
		{
			get { return ConnectionChannelType.TCP; }
		}

		public override Dictionary<string, string> GetDictionary()
		{
			return GetTcpDictionary();
		}
	}

	public class UsbConnectionSet: ConnectionSet
	{
		public override ConnectionChannelType ChannelType
		{
			get { return ConnectionChannelType.USB; }
		}

		public override Dictionary<string, string> GetDictionary()
		{
			return GetUsbDictionary();
		}
	}

    public class CanConnectionSet : ConnectionSet
    {
        public override ConnectionChannelType ChannelType
        {
            get { return ConnectionChannelType.CAN; }
        }

        /// <summary>
        /// Starts with an empty property dictionary, so ToString reads no keys for this channel
        /// type.
        /// </summary>
        public override Dictionary<string, string> GetDictionary()
        {
            return new Dictionary<string, string>();
        }
    }

    public class RemoteConnectionSet : ConnectionSet
    {
        public override ConnectionChannelType ChannelType
        {
            get { return ConnectionChannelType.REMOTE; }
        }

        /// <summary>
        /// Starts with an empty property dictionary as well; ToString has no case for REMOTE.
        /// </summary>
        public override Dictionary<string, string> GetDictionary()
        {
            return new Dictionary<string, string>();
        }
    }
}
