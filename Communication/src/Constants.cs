/*
 * Holds shared values: block sizes, the answers used to recognise login prompts, terminal command
 * strings, type names, and the keys of connection property dictionaries. Several values are static
 * fields rather than const, so any code can change them at run time. Any value used elsewhere as a
 * dictionary key must match the stored settings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Communication
{
	public class Constants
	{
		public static int DefaultBlockSize = 4096;
		public static int BltBlockSize = 128;
		public static int BltMaxBuffer = 128;
		public static int MaxBlockSize = 16384;

		public const string IdProperty = "UsbReceiverId";
        public const string UUIDProperty = "uuid";
        public const string ProtocolType = "ProtocolType";
        public const string INFO = "Info";
        public const string LoginAnswer = "login:";
		public const string PasswordAnswer = "Password:";
		public const string ConfirmAnswer = "Logged";
		public const string IncorrectAnswer = "incorrect";

		/// <summary>
		/// The commands embed their own newline separators. The two rts/cts variants differ only by
		/// a "dm" line, and CloseCommand is StopMessagesCommand without the final newline.
		/// </summary>
		public const string StringEnd = "\n", RtsCtsCommand = "\n#OFF#\ndm\n%rts%set,/par/cur/term/rtscts,off\n"
			, RtsCtsCommandTerminal = "\n#OFF#\n%rts%set,/par/cur/term/rtscts,off\n",RtsCtsRe = "RE%rts%\r\n"
			, InitCommand = "#\ndm\n##OFF##\ndm\n%%\n", StopMessagesCommand = "#\ndm\n||\ndm\n||####\ndm\n"
			, CloseCommand = "#\ndm\n||\ndm\n||####\ndm", DmCommand = "#\ndm\n";

		public const string List = "list", Array = "array", Integer = "integer", Float = "float"
			, Enumerated = "enumerated", Boolean = "boolean", String = "string";

		public const int MidBlockSize = 8192;

		public const string UsbConnectionName = "Usb";

		public static string SerialConnectionName = "Serial"
				, TcpConnectionName = "Tcp";

		/// <summary>
		/// These strings are the keys of ConnectionSet property dictionaries, so renaming one
		/// changes how stored settings are looked up.
		/// </summary>
		public static string AddressProperty = "Address", PortProperty = "Port"
							, LogicalPortProperty = "LogicalPort", PasswordProperty = "Password"
							, SslProperty = "SSL", RawProperty = "ComAdap", ParityProperty = "Parity",
							BaudRateProperty = "BaudRate", DataBitsProperty = "DataBits", StopBitsProperty = "StopBits",
							RtsEnableProperty = "RtsEnable", DriverProperty = "Driver", CanChannelNumberProperty = "CanChannelNumber" ;

        public static string IDS = "Ids", CanBaudRate = "CanBaudRate"
                            , CanExtMessage = "CanExtMessage", CanErrMessage = "CanErrMessage"
                            , CanRemReqMessage = "CanRemReqMessage";

        /// <summary>
        /// Both lists run in descending order; the GNSS list is the full list cut off at 9600.
        /// </summary>
        public static List<int> FullBaudRates = new List<int> { 12000000, 3000000, 1500000, 460800, 230400, 115200, 57600, 38400, 19200, 9600, 4800, 2400, 1200, 600, 300 };
		public static List<int> GnssBaudRates = new List<int> { 12000000, 3000000, 1500000, 460800, 230400, 115200, 57600, 38400, 19200, 9600 };
	}
}
