using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Communication.Radio
{
	/// <summary>
	/// Commands and expected replies per modem family. Most members are mutable statics rather than
	/// const, so any assignment at run time changes them for every caller; composite strings with
	/// {0}/{1} placeholders are meant for string.Format.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// Ответ после логина для JLink3G.
		/// </summary>
		public const string JLink3GAnswer = "root@jlink3g:~#";

		/// <summary>
		/// Login prompt; JLink3G commands end with a bare "\n" while the JLink/Aw command-mode
		/// strings end with "\r\n", so the terminator must match the family being spoken to.
		/// </summary>
		public const string JLink3GLogin = "jlink3g login:";

		/// <summary>
		/// Password prompt shown after the login name is sent.
		/// </summary>
		public const string JLink3GPassword = "Password:";

		/// <summary>
		/// Reply that marks a rejected login.
		/// </summary>
		public const string JLink3GLoginIncorrect = "Login incorrect";

		/// <summary>
		/// Full text of the login timeout message.
		/// </summary>
		public const string JLink3GLoginTimeout = "Login timed out after 60 seconds.";

		/// <summary>
		/// Prefix of the timeout message, for matching by containment when the tail may differ or
		/// be cut off.
		/// </summary>
		public const string JLink3GLoginTimeoutForCheck = "Login timed out";
		/// <summary>
		/// Ответ после логина для JLinkLTE.
		/// </summary>
		public const string JLinkLteAnswer = "root@jlink:~#";

		/// <summary>
		/// Login prompt for JLinkLTE; unlike the 3G prompt it has no model suffix, so a check for
		/// "login:" alone matches both.
		/// </summary>
		public const string JLinkLteLogin = "jlink login:";

		/// <summary>
		/// строка "Enable".
		/// </summary>
		public const string JLinkEnable = "Enable";

		/// <summary>
		/// строка "Disable".
		/// </summary>
		public const string JLinkDisable = "Disable";

		/// <summary>
		/// строка "Terminal".
		/// </summary>
		public const string JLinkTerminal = "Terminal";

		/// <summary>
		/// строка "Console".
		/// </summary>
		public const string JLinkConsole = "Console";

		/// <summary>
		/// Ответ JLink на команду перезагрузки через UART.
		/// </summary>
		public const string JLinkReboot = "Starting kernel ...";
		/// <summary>
		/// Ответ JLink на команду перезагрузки через USB.
		/// </summary>
		public const string JLinkUsbReboot = "Rebooting...";

		/// <summary>
		/// Команда на спаривание с модемом в ведущем режиме.
		/// </summary>
		public const string JLinkPairing = "jlink bt_pairing {0} {1}\n";

		/// <summary>
		/// Команда на отмену спаривания.
		/// </summary>
		public const string JLinkUnpairing = "jlink bt_unpairing\n";

		/// <summary>
		/// Команда перезагрузки модема.
		/// </summary>
		public const string JLinkRebootCmd = "jlink reboot\n";
		/// <summary>
		/// Команда сброса модема к значениям по умолчанию.
		/// </summary>
		public const string JLinkResetToDefaultCmd = "jlink def_cfg \n";

		/// <summary>
		/// Команда перехода в режим командной строки JLink.
		/// </summary>
		public static string JlCmdOn = "####";
		/// <summary>
		/// Команда для отключения эхо.
		/// </summary>
		public static string JlCmdOff = "mcu cli off\r\n";
		/// <summary>
		/// Команда для опроса id модема.
		/// </summary>
		public static string JlInfo = "jlinfo\r\n";
		/// <summary>
		/// Команда опроса своего bt-адреса.
		/// </summary>
		public static string JlOwnaddr = "jlbt ownaddr\r\n";
		/// <summary>
		/// Команда установки bt-адреса модема.
		/// </summary>
		public static string JlDstaddr = "jlbt dstaddr {0}\r\n";
		/// <summary>
		/// Команда перехода в ведущий режим работы.
		/// </summary>
		public static string JlMasterOn = "jlbt master on\r\n";
		/// <summary>
		/// Команда переключения внутреннего роутера модема на передачу данных на Bluetooth.
		/// </summary>
		public static string JlRoute = "jlroute mdmbt\r\n";
		/// <summary>
		/// Команда включения Bluetooth-устройства модема.
		/// </summary>
		public static string JlBtOn = "jldev bt on\r\n";
		/// <summary>
		/// Команда перезагрузки модема.
		/// </summary>
		public static string JlReset = "mcu boot\r\n";
		/// <summary>
		/// Команда перехода в ведомый режим работы.
		/// </summary>
		public static string JlMasterOff = "jlbt master off\r\n";
		/// <summary>
		/// Команда переключения внутреннего роутера модема на передачу данных по последовательному интерфейсу.
		/// </summary>
		public static string JlRouteOff = "jlroute mdmser\r\n";
		/// <summary>
		/// Команда отключения Bluetooth-устройства модема.
		/// </summary>
		public static string JlBtOff = "jldev bt off\r\n";

		/// <summary>
		/// Ответ модема на команду перехода в режим команд JLink.
		/// </summary>
		public static string ModemAnswer = "@00\r\n";

		/// <summary>
		/// Команда перехода в режим команд Aw.
		/// </summary>
		public static string AwCmdOn = "+++";
		/// <summary>
		/// Команда для опроса id модема.
		/// </summary>
		public static string AwCmdInfoId = "info id\r\n";
		/// <summary>
		/// Команда перехода в режим передачи данных для Aw.
		/// </summary>
		public static string AwCmdOff = "DATAMODE\r\n";
		/// <summary>
		/// Команда опроса  модема.
		/// </summary>
		public static string AwInfo = "INFO\r\n";

		/// <summary>
		/// Команда выключения Bluetooth.
		/// </summary>
		public static string AwBtOff = "@BT OFF\r\n";
		/// <summary>
		/// Команда установки BR PIN.
		/// </summary>
		public static string AwBrPin = "@BT PIN 1234\r\n";
		/// <summary>
		/// Команда перехода в ведущий режим работы.
		/// </summary>
		public static string AwMasterOn = "@BT MASTER 1\r\n";
		/// <summary>
		/// Команда перехода в ведомый режим работы.
		/// </summary>
		public static string AwMasterOff = "@BT MASTER 0\r\n";	
		/// <summary>
		/// Команда установки bt-адреса модема.
		/// </summary>
		public static string AwDstaddr = "@BT ADDR {0}\r\n";
		/// <summary>
		/// Команда чтения bt-адреса модема.
		/// </summary>
		public static string AwDstaddrGet = "@BT ADDR\r\n";
		/// <summary>
		/// Команда включения Bluetooth.
		/// </summary>
		public static string AwBtYes = "@BT YES\r\n";
		/// <summary>
		/// Команда включения Bluetooth.
		/// </summary>
		public static string AwBtOn = "@BT ON\r\n";
		/// <summary>
		/// Команда сохранения настроек.
		/// </summary>
		public static string AwSave = "SAVE\r\n";

		/// <summary>
		/// Ответ на включения Bluetooth-устройства модема.
		/// </summary>
		public static string AwBtOnAnswer = "@DONE\r\n";
		/// <summary>
		/// Ответ на опрос модема (id).
		/// </summary>
		public static string ModemInfoIdAnswer = "";
		public static string ModemAnswerDone = "DONE\r\n";
		
		/// <summary>
		/// Ожидание окончания выполнения команды.
		/// </summary>
		public static string WaitDone = "Wait DONE";

		/// <summary>
		/// Команда на переключение внутреннего роутера модема  на UART в режим \"Данные на Выход\".
		/// </summary>
		public static string AwDPortDataArxOn = "DPORT DATARX 2\r\n";
		/// <summary>
		/// Pairs with AwDPortDataArxOn; the argument is the port value, where 2 is the Bluetooth
		/// port and 0 the serial one (see AwPortBT and AwPortSer).
		/// </summary>
		public static string AwDPortDataArxOff = "DPORT DATARX 0\r\n";
		/// <summary>
		/// Transmit-direction counterpart of AwDPortDataArxOn.
		/// </summary>
		public static string AwDPortDataAtxOn = "DPORT DATATX 2\r\n";
		/// <summary>
		/// Transmit-direction counterpart of AwDPortDataArxOff.
		/// </summary>
		public static string AwDPortDataAtxOff = "DPORT DATATX 0\r\n";
		/// <summary>
		/// Queries the current transmit port without setting it.
		/// </summary>
		public static string AwPortDataPar = "DPORT DATATX\r\n";
		/// <summary>
		/// Sets both directions to one port in a single write, e.g. with AwPortBT it sends "DPORT
		/// DATARX 2\r\nDPORT DATATX 2\r\n".
		/// </summary>
		public static string AwPortDataParSet = "DPORT DATARX {0}\r\nDPORT DATATX {0}\r\n";

		/// <summary>
		/// Port values passed as {0} to AwPortDataParSet; they match the numbers used in the fixed
		/// DPORT commands.
		/// </summary>
		public static string AwPortBT = "2";
		/// <summary>
		/// Serial port value for AwPortDataParSet.
		/// </summary>
		public static string AwPortSer = "0";
		
		
		/// <summary>
		/// Команда авторизации для JLink3G.
		/// </summary>
		public static string JLink3GUser = "root\n";
		/// <summary>
		/// Команда авторизации для JLinkLTE.
		/// </summary>
		public static string JLinkLogin = "login:";
		/// <summary>
		/// Команда опроса  модема.
		/// </summary>
		public static string JLink3GInfo = "jlink3g status device\n";
		/// <summary>
		/// Команда включения Bluetooth.
		/// </summary>
		public static string JLink3GBtOn = "jlink3g config gsetup -en_bt=Enable -en_uhf=Enable\n";
		/// <summary>
		/// Команда переключения роутера модема на Bluetooth.
		/// </summary>
		public static string JLink3GRoute = "jlink3g config data_router_map -uhf_src=Enable -uhf_bt_dst=Enable\n";
		/// <summary>
		/// Команда проверки состояния модема.
		/// </summary>
		public static string JLink3GAdapterStatus = "jlink3g status bt_adapter\n";
		/// <summary>
		/// Команда установки bt-адреса модема.
		/// </summary>
		public static string JLink3GDstaddr = "jlink3g config bt_adapter -bt_mode=Master -bt_pin={0} -bt_dest={1}\n";
		/// <summary>
		/// Команда чтения bt-адреса модема.
		/// </summary>
		public static string JLink3DstaddrGet = "jlink3g config bt_adapter\n";
		/// <summary>
		/// Команда установки свойств Bluetooth-устойства.
		/// </summary>
		public static string JLink3ConfigAdv = "jlink3g config advsetup -bt_wifi_led_mode=BT\n";
		/// <summary>
		/// Команда установки bt-адреса модема.
		/// </summary>
		public static string JLink3GDstaddrOff = "jlink3g config bt_adapter -bt_mode=Slave -bt_pin=1234 -bt_dest=00:00:00:00:00:00\n";
		/// <summary>
		/// Команда установка состояния роутера модема для jlink3g.
		/// </summary>
		public static string JLink3GGSetup = "jlink3g config gsetup\n";
		/// <summary>
		/// Команда установка параметров Bluetooth-устройства модема для jlink3g.
		/// </summary>
		public static string JLink3GAdvsetup = "jlink3g config advsetup\n";
		/// <summary>
		/// Команда установка параметров jlink3g.
		/// </summary>
		public static string JLink3GRouterMap = "jlink3g config data_router_map\n";
		/// <summary>
		/// Команда установка параметров jlink3g.
		/// </summary>
		public static string JLink3GGSetupSet = "jlink3g config gsetup -en_uhf={0}\n";
		/// <summary>
		/// Команда установка параметров jlink3g.
		/// </summary>
		public static string JLink3GAdvsetupSet = "jlink3g config advsetup -ser_mode={0} -bt_ser_mode={1}\n";
		/// <summary>
		/// Команда установка параметров jlink3g.
		/// </summary>
		public static string JLink3GRouteToBtMapSet = "jlink3g config data_router_map -uhf_src=Enable -uhf_bt_dst=Enable -uhf_ser_dst=Disable -tcp_bt_dst=Disable -tcp_uhf_dst=Disable -ntrip_bt_dst=Disable -ntrip_uhf_dst=Disable;jlink reboot\n";
		/// <summary>
		/// Команда установка параметров jlink3g.
		/// </summary>
		public static string JLink3GRouteToSerMapSet = "jlink3g config data_router_map -uhf_src=Enable -uhf_ser_dst=Enable -uhf_bt_dst=Disable -tcp_ser_dst=Disable -tcp_uhf_dst=Disable -ntrip_ser_dst=Disable -ntrip_uhf_dst=Disable;jlink reboot\n";

		/// <summary>
		/// Команда перехода в режим команд JLink.
		/// </summary>
		public static string JLinkCmdOn = "+++";
		/// <summary>
		/// Команда для перехода в режим передачи данных для jlink.
		/// </summary>
		public static string JLinkCmdOff = "datamode\r\n";
		/// <summary>
		/// Команда опроса  модема.
		/// </summary>
		public static string JLinkLteInfo = "jlink status device\n";
		/// <summary>
		/// Команда включения Bluetooth.
		/// </summary>
		public static string JLinkLteBtOn = "jlink config gsetup -en_bt=Enable -en_uhf=Enable\n";
		/// <summary>
		/// Команда переключения роутера модема на Bluetooth.
		/// </summary>
		public static string JLinkLteRoute = "jlink config data_router_map -uhf_src=Enable -uhf_bt_dst=Enable\n";
		/// <summary>
		/// Команда проверки состояния модема.
		/// </summary>
		public static string JLinkLteAdapterStatus = "jlink status bt_adapter\n";
		/// <summary>
		/// Команда установки bt-адреса модема.
		/// </summary>
		public static string JLinkLteDstaddr = "jlink config bt_adapter -bt_mode=Master -bt_pin={0} -bt_dest={1}\n";
		/// <summary>
		/// Команда чтения bt-адреса модема.
		/// </summary>
		public static string JLinkLteDstaddrGet = "jlink config bt_adapter\n";
		/// <summary>
		/// Команда установки свойств Bluetooth-устойства.
		/// </summary>
		public static string JLinkLteConfigAdv = "jlink config advsetup -bt_wifi_led_mode=BT\n";
		/// <summary>
		/// Команда установки bt-адреса модема.
		/// </summary>
		public static string JLinkLteDstaddrOff = "jlink config bt_adapter -bt_mode=Slave -bt_pin=1234 -bt_dest=00:00:00:00:00:00\n";
		/// <summary>
		/// Команда установка состояния роутера модема для jlinkLTE.
		/// </summary>
		public static string JLinkLteGSetup = "jlink config gsetup\n";
		/// <summary>
		/// Команда установка параметров Bluetooth-устройства модема для jlinkLTE.
		/// </summary>
		public static string JLinkLteAdvsetup = "jlink config advsetup\n";
		/// <summary>
		/// Команда установка параметров jlinkLTE.
		/// </summary>
		public static string JLinkLteRouterMap = "jlink config data_router_map\n";
		/// <summary>
		/// Команда установка параметров jlinkLTE.
		/// </summary>
		public static string JLinkLteSetupSet = "jlink config gsetup -en_uhf={0}\n";
		/// <summary>
		/// Команда установка параметров jlinkLTE.
		/// </summary>
		public static string JLinkLteAdvsetupSet = "jlink config advsetup -ser_mode={0} -bt_ser_mode={1}\n";
		/// <summary>
		/// Команда установка параметров jlinkLTE.
		/// </summary>
		public static string JLinkLteRouteToBtMapSet = "jlink config data_router_map -uhf_src=Enable -uhf_bt_dst=Enable -uhf_ser_dst=Disable -tcp_bt_dst=Disable -tcp_uhf_dst=Disable -ntrip_bt_dst=Disable -ntrip_uhf_dst=Disable;jlink reboot\n";
		/// <summary>
		/// Команда установка параметров jlinkLTE.
		/// </summary>
		public static string JLinkLteRouteToSerMapSet = "jlink config data_router_map -uhf_src=Enable -uhf_ser_dst=Enable -uhf_bt_dst=Disable -tcp_ser_dst=Disable -tcp_uhf_dst=Disable -ntrip_ser_dst=Disable -ntrip_uhf_dst=Disable;jlink reboot\n";

		/// <summary>
		/// Uses the same values as JLinkConsole and JLinkTerminal, for the two placeholders of
		/// JLinkLteAdvsetupSet.
		/// </summary>
		public static string JLinkLteBltRouteSet = "jlink config advsetup -ser_mode=Console -bt_ser_mode=Terminal\n";

		/// <summary>
		/// Команда включения УВЧ.
		/// </summary>
		public static string JLinkLteUhfOn = "jlink config gsetup -en_uhf=Enable\n";

		/// <summary>
		/// Пустая команда (пинг)
		/// </summary>
		public static string EmptyCommand = "\n";
		/// <summary>
		/// Пустой Bt-адрес.
		/// </summary>
		public static string EmptyAddr = "000000000000";
		/// <summary>
		/// Пустой пин код.
		/// </summary>
		public static string EmptyPin = "1234";

		/// <summary>
		/// Список FH-модемов.
		/// </summary>
		public static readonly string[] FhModem = new string[] {"41", "51", "80", "81", "82"};

		/// <summary>
		/// Строка "fh" (без учета регистра)
		/// </summary>
		public static string Fh = "fh";
		/// <summary>
		/// Строка "uhf" (без учета регистра)
		/// </summary>
		public static string Uhf = "uhf";

		/// <summary>
		/// Строка "unknown"
		/// </summary>
		public static string Unknown = "unknown";

		/// <summary>
		/// Информация о том, что модели имеют возможность управлять положениями переключателя 3G/LTE
		/// </summary>
		public static readonly Dictionary<int, string> JLink3Gs = new Dictionary<int, string>
		{
			{85, "JLink 3G (option 01)"},
			{86, "JLink 3G (option 02)"},
			{87, "JLink 3G (option 03)"},
			{88, "JLink 3G (option 04)"},
			{89, "HPT404BT (option 31)"},
			{90, "HPT404BT (option 32)"},
			{91, "HPT435BT (option 31)"},
			{92, "HPT435BT (option 32)"},
			{115, "JLink LTE"},
			{116, "HPT404BT JL"},
			{117, "HPT435BT JL"},
			{118, "HPT104BT JL"},
			{119, "HPT135BT JL"}
		};

		/// <summary>
		/// Существует возможность нескольким модемам управлять с помощью положения переключателя
		/// </summary>
		public static readonly List<uint> SwitchedRadio = new List<uint> {111, 36}; // 3G/LTE, 446 УВЧ

		/// <summary>
		/// Регекс для проверки ответа на команду перезагрузки
		/// </summary>
		public static Regex ValidRebootAnswer = new Regex(@"(\d\d\d\d\r\n)$");
		/// <summary>
		/// Команда перезагрузки модема
		/// </summary>
		public static string XMod = "xmod image\n";
		/// <summary>
		/// Команда пропускающая перезагрузку. Нужна для того чтобы проверить версию бутлодера, и правильно в него войти.
		/// </summary>
		public static string Boot = "boot\n";

		/// <summary>
		/// Регекс для проверки ответа на команды прошивки.
		/// </summary>
		public static Regex ValidUploadAnswer = new Regex(@"(@00\r\n)|(@0\d)|(\d\d\d\d\r\n)$");
		/// <summary>
		/// Accepts either the command-mode reply or the text the Aw74 prints after writing a file;
		/// unlike ValidUploadAnswer it has no end-of-input anchor.
		/// </summary>
		public static Regex ValidAw74UploadAnswer = new Regex(@"(@00\r\n)|(File Successfully Written)");

		/// <summary>
		/// Команда опроса роутера для прошивки.
		/// </summary>
		public static string JlroutePar = "jlroute\n";
		/// <summary>
		/// строка конфигурация роутера на UHF после прошивки, (переключается обратно).
		/// </summary>
		public static string JlrouteOffValue = "MDMSER";
		/// <summary>
		/// Установление конфигурации роутера (UHF).
		/// </summary>
		public static string JlrouteSet = "jlroute {0}\n";
		/// <summary>
		/// Команда определяет текущий порт связи.
		/// </summary>
		public static string JlCurPort   = "jldev curport\n";
		/// <summary>
		/// строка "Mcu".
		/// </summary>
		public static string Mcu = "mcu \r\n";
		/// <summary>
		/// строка mdm.
		/// </summary>
		public static string Mdm = "mdm";
		/// <summary>
		/// Команда переключения на Serial port, (JLink3G).
		/// </summary>
		public static string JlDevSer = "jldev ser\n";
		/// <summary>
		/// Команда запроса текущего типа модема.
		/// </summary>
		public static string JlDevModemType = "jldev mdmt\n";
		/// <summary>
		/// Команда установки типа модема, (jlink3g).
		/// </summary>
		public static string JlDevModemTypeSet = "jldev mdmt {0}\n";
		/// <summary>
		/// Команда роутинга данных на Bluetooth, (jlink3g).
		/// </summary>
		public static string JlrouteBtValue = "MDMBT";
		/// <summary>
		/// команда выхода из режима.
		/// </summary>
		public static string Exit = "exit\n";
		/// <summary>
		/// Регекс правильного ответа после подключения в режим.
		/// </summary>
		public static Regex BltValidAnswer = new Regex(@"");

		/// <summary>
		/// Расширение для файла типа *.mcu
		/// </summary>
		public static int[] McuExt = new int[] { 51, 52, 70, 80 };

		/// <summary>
		/// Расширение для файла типа *.bcu
		/// </summary>
		public static int[] BcuExt = new int[] { 59, 61, 79, 81 };

		/// <summary>
		/// Расширение для файла типа *.lcu
		/// </summary>
		public static int[] LcuExt = new int[] { 56 };

		/// <summary>
		/// Расширение для файла типа *.gcu
		/// </summary>
		public static int[] GcuExt = new int[] { 65 };

		/// <summary>
		/// Расширение для файла типа *.hex
		/// </summary>
		public static int[] HexExt = new int[] { 74, 741 };

		/// <summary>
		/// Расширение для файла типа *.bin
		/// </summary>
		public static int[] BinExt = new int[] { 133 };

		/// <summary>
		/// Расширение для файла типа *.xmd
		/// </summary>
		public static int[] XmdExt = new int[] { 931 };


	}

}
