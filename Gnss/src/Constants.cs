/*
 * Shared string and number constants for talking to receivers: board model identifiers, device
 * port paths, login prompts, GREIS command strings, event prefixes, interface names and timeouts.
 * Several members are static but not readonly, so any code can change them for every user at run
 * time.
 */
using System.Collections;

namespace Gnss
{
    public class Constants
    {
        #region платы

        /// <summary>
        /// Lists the board identifiers whose modem is reached over Bluetooth; it can name constants
        /// declared below because they are compile-time constants.
        /// </summary>
        public static readonly string[] ModemViaBluetooth = new[]
            {
                Triumph1,
                TriumphM,
                Triumph2
            };

        // базовые
        public const string Alpha = "ALPHA";
        /// <summary>
        /// Receiver board model identifiers, grouped by family in the comments around them.
        /// </summary>
        public const string Alpha2 = "ALPHA2";
        public const string Delta = "DELTA";
        public const string DeltaS = "DELTA_S";
        public const string GisMore = "GISMORE";
        public const string JLink = "JLINK";
        public const string Sigma = "SIGMA";
        public const string Triumph1 = "TRIUMPH1";
        public const string Triumph2 = "TRIUMPH2";
        public const string Triumph4 = "TRIUMPH4";
        public const string TriumphM = "TRIUMPH_1M";
        public const string TrVs = "TR_VS";
        public const string TrNt = "TR_NT";
        public const string TrLs = "TR_LS";
        public const string TrLs2 = "TR_LS2";

        // КЖГ, ПНО
        // Duo3, Qua3
        public const string Oem = "OEM";
        /// <summary>
        /// Duo and Qua are short mixed-case tokens, unlike the upper-case board names.
        /// </summary>
        public const string Duo = "Duo";
        public const string Quattro = "Qua";

        // 24.12.2014 тоже базовые
        public const string TriumphF = "TRIUMPH_F1";

        // КЖГ
        // Duo-F, Qua-F
        public const string Omega = "OMEGA";

        // OEM3
        public const string Triumph3 = "TRIUMPH3";
        public const string Tre3L = "TRE_3L";
        public const string Tre3S = "TRE_3S";
        public const string TR_SL4 = "TR_SL4";
        public const string TR_LS4 = "TR_LS4";

        public const string Tr3S = "TR_3S";
        #endregion

        public const string Tr2S = "TR_2S";

        #region сообщения

        /// <summary>
        /// Device paths for the Bluetooth and serial ports; UsbPort is static and can be changed.
        /// </summary>
        public const string BltA = "/dev/blt/a";
        public const string BltB = "/dev/blt/b";
        public const string BltSerB = "/dev/ser/b";
        public const string BltSerE = "/dev/ser/e";

        public static string UsbPort = "/usb";

        /// <summary>
        /// Text fragments of a terminal login exchange: the login and password prompts, the success
        /// reply and the failure reply.
        /// </summary>
        public const string LoginAnswer = "login";
        public const string PasswordAnswer = "Password";
        public const string ConfirmAnswer = "Logged";
        public const string IncorrectAnswer = "incorrect";

        public static int MaxBuffer = 4096;
        #endregion

        #region таймауты портов

        /// <summary>
        /// Both variants turn off RTS/CTS on the current terminal with a set command tagged %rts%,
        /// and RtsCtsRe is the tagged reply. The terminal variant uses a single-hash prefix and
        /// omits dm.
        /// </summary>
        public const string RtsCtsCommand = "\n##OFF##\ndm\n%rts%set,/par/cur/term/rtscts,off\n";
        public const string RtsCtsCommandTerminal= "\n#OFF#\n%rts%set,/par/cur/term/rtscts,off\n";

        public const string RtsCtsRe = "RE%rts%\r\n";


        public static int PingTimeout = 2000;
        public static int Timeout = 3000;

        public static int BlockSize = 512;

        public static int DefaultFwTimeout = 20;
        #endregion

        #region GREIS формат

        /// <summary>
        /// DetectStrategy sends InitCommand and then calls GetReplyAsync with ReCommand and "RE".
        /// </summary>
        public const string InitCommand = "#\ndm\n##OFF##\ndm\n%%\n";

        /// <summary>
        /// StopMessagesCommand and CloseCommand differ only in the final newline.
        /// </summary>
        public const string StopMessagesCommand = "#\ndm\n||\ndm\n||####\ndm\n";
        public const string CloseCommand = "#\ndm\n||\ndm\n||####\ndm";

        public const string DmCommand = "#\ndm\n";

        public const string ReCommand = "\n%%\r\n";
        
        #endregion

        #region free данные

        /// <summary>
        /// Event command prefixes that leave the quoted text open after the opening quote.
        /// </summary>
        public const string DymFreeEvent = "event,\"_DYM=STATIC";
        public const string SitFreeEvent = "event,\"_SIT=";
        public const string AntFreeEvent = "event,\"_ANT=";
        public const string AnhFreeEvent = "event,\"_ANH=";
        public const string AnhSlant = "s";
        #endregion

        public static string Bluetooth = "Bluetooth";
        public static string SerialA = "Serial (a)";
        public static string SerialB = "Serial (b)";
        public static string SerialC = "Serial (c)";
        public static string SerialD = "Serial (d)";
        public static string CanA = "CAN (a)";
        public static string CanB = "CAN (b)";
        public static string TcpCl = "TCPCL";
        public static string TcpA = "TCP (a)";
        public static string TcpB = "TCP (b)";
        public static string TcpC = "TCP (c)";
        public static string TcpD = "TCP (d)";
        public static string TcpE = "TCP (e)";
        public static string Usb = "USB";

        public static string InfinityTrackTime = ">18";

        /// <summary>
        /// These codes are compared as strings, which is why "6" and "06" are listed separately.
        /// </summary>
        public static readonly string[] Unhealthy = new[]{ "6", "06", "12", "22", "28", "17" };
        internal static string DatumsParamEll = "/par/pos/datum/[D]/ell";

        public static readonly string Unknown = "unknown";
        public static readonly string Error = "error";
        public static readonly string OptionDisabled = "option disabled";

        /// <summary>
        /// Exposed as a non-generic IEnumerable, so readers get object items and must cast them to
        /// string.
        /// </summary>
        public static IEnumerable MessagesSet = new string[]
                                                {
                                                    "def",
                                                    "usr/0",
                                                    "usr/1",
                                                    "rtk/telneren/min",
                                                    "rtk/telneren/max"
                                                };
    }
}
