// Stand-in for a radio modem: a device that can't be had here.
// Listens on 127.0.0.1 at --port and serves one client after another, answering as the modems that
// Communication.Radio.ModemSession detects and commands: an Aw radio (default; "+++"), an MCU unit
// with an Aw radio behind it (--mcu; "####" and jl* commands) or a JLink LTE unit with a root
// login (--jlink). Set-commands change values that later queries and later clients see. "xmod
// image" (and "mcu " of the Aw MCU upload) answers NAK and then receives the image by XMODEM-CRC;
// --out names the file the received bytes go to. One line per command is logged to stdout.
//   mono ModemStandIn.exe --port N [--mcu|--jlink] [--id N] [--bt ADDR] [--out FILE] [--password P]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Communication.Radio;

namespace ModemStandIn
{
	internal static class Program
	{
		private const string Ok = "@00\r\n", Bad = "@01\r\n", Prompt = "root@jlink:~#", Login = "jlink login:";
		private const int RadioIdBehindMcu = 36;
		private static string _kind = "aw", _own = "0016A4000001", _out, _password;
		private static int _id;
		// Values the set-commands change; they outlive a client.
		private static string _dest = "000000000000", _pin = "1234", _route = "MDMSER", _mdmt = "UHF";
		private static bool _btOn = true, _master;
		private static int _rx, _tx; // DPORT: 0 UART, 1 USB, 2 BT
		private static Dictionary<string, Dictionary<string, string>> _jl = JlDefaults();
		// Per client: data, cmd, boot (waiting for an XMODEM image), login, password, shell.
		private static string _mode;
		private static NetworkStream _stream;

		private static int RadioId => _kind == "mcu" ? RadioIdBehindMcu : _id;

		private static int Main(string[] args)
		{
			var port = 0;
			for (var i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[++i]); break;
					case "--mcu": _kind = "mcu"; break;
					case "--jlink": _kind = "jlink"; break;
					case "--id": _id = int.Parse(args[++i]); break;
					case "--bt": _own = args[++i]; break;
					case "--out": _out = args[++i]; break;
					case "--password": _password = args[++i]; break;
				}
			}
			if (port == 0)
			{
				Console.Error.WriteLine("usage: ModemStandIn.exe --port N [--mcu|--jlink] [--id N] [--bt ADDR] [--out FILE] [--password P]");
				return 1;
			}
			if (_id == 0) _id = _kind == "mcu" ? 133 : _kind == "jlink" ? 115 : 36;
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine($"{_kind} modem stand-in, product id {_id}, listening on 127.0.0.1:{port}");
			while (true)
			{
				using (var client = listener.AcceptTcpClient())
				{
					Console.WriteLine("client " + client.Client.RemoteEndPoint);
					try { Serve(client); }
					catch (IOException) { }
					catch (SocketException) { }
					Console.WriteLine("client gone");
				}
			}
		}

		private static void Serve(TcpClient client)
		{
			_stream = client.GetStream();
			_mode = _kind == "jlink" ? "login" : "data";
			var line = new StringBuilder();
			var idle = 0;
			while (true)
			{
				if (_mode == "boot")
				{
					// The receiver asks for the image with 'C' each second until a block starts.
					if (!client.Client.Poll(1000000, SelectMode.SelectRead))
					{
						if (++idle > 60) _mode = "data";
						else Reply("C");
						continue;
					}
					idle = 0;
					var peek = new byte[1];
					if (client.Client.Receive(peek, SocketFlags.Peek) == 0) return;
					if (peek[0] == 0x01 || peek[0] == 0x18) // SOH starts the image, CAN gives it up
					{
						ReceiveImage();
						continue;
					}
				}
				var b = _stream.ReadByte();
				if (b < 0) return;
				line.Append((char)b);
				var text = line.ToString();
				if (b != '\n' && !text.EndsWith("+++") && !text.EndsWith("####")) continue;
				line.Clear();
				Handle(text.Trim('\r', '\n'));
			}
		}

		private static void Handle(string cmd)
		{
			Console.WriteLine($"{_mode,-8} {string.Concat(cmd.Select(c => c < ' ' ? $"\\x{(int)c:X2}" : c.ToString()))}");
			if (cmd.EndsWith("+++"))
			{
				if (_kind == "jlink") return;
				if (_mode != "boot") _mode = "cmd";
				Reply(Ok);
			}
			else if (cmd.EndsWith("####"))
			{
				if (_kind != "mcu") return;
				_mode = "cmd";
				Reply(Ok);
			}
			else if (_mode == "cmd") Reply(Command(cmd.Trim()));
			else if (_mode == "boot" && cmd.Trim() == "boot") Reply("0102\r\n");
			else if (_mode == "login")
			{
				if (cmd.Trim() == "root") _mode = "password";
				Reply(cmd.Trim() == "root" ? "Password:" : cmd.Trim() == "" ? Login : "Login incorrect\r\n" + Login);
			}
			else if (_mode == "password")
			{
				_mode = _password == null || cmd.Trim() == _password ? "shell" : "login";
				Reply(_mode == "shell" ? Prompt : "Login incorrect\r\n" + Login);
			}
			else if (_mode == "shell") Reply(Shell(cmd.Trim()));
		}

		/// <summary>
		/// Command mode of the Aw radio and of the MCU unit; null means no reply.
		/// </summary>
		private static string Command(string cmd)
		{
			var w = cmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string W(int i) => i < w.Length ? w[i] : null;
			if (w.Length == 0) return null;
			if (w[0].StartsWith("jl") && _kind != "mcu") return Bad;
			switch (w[0])
			{
				case "DATAMODE":
					_mode = "data";
					return null;
				case "info":
					return W(1) == "id" ? RadioId + "\r\n" : Bad;
				case "INFO":
					return $"Radio modem stand-in\r\nProduct ID={RadioId}\r\nS/N=R{RadioId:D5}\r\nHardware=2.0\r\nHardware RF=1.0\r\n"
						+ $"Software=3.1.0\r\nBootLoader=1.2\r\nModem Type={_mdmt}\r\nBT addr={_own}\r\n"
						+ (_kind == "mcu" ? "MCU=1.4\r\n" : "") + Ok;
				case "SAVE":
					return Ok;
				case "DPORT":
					if (W(2) == null) return W(1) == "DATARX" || W(1) == "DATATX" ? new[] { "UART", "USB", "BT" }[W(1) == "DATARX" ? _rx : _tx] + "\r\n" : Bad;
					if (!int.TryParse(W(2), out var port) || port < 0 || port > 2) return Bad;
					if (W(1) == "DATARX") _rx = port;
					else if (W(1) == "DATATX") _tx = port;
					else return Bad;
					return Ok;
				case "@BT":
					switch (W(1))
					{
						case "ON": _btOn = true; return "@DONE\r\n";
						case "OFF": _btOn = false; return Ok;
						case "PIN": _pin = W(2) ?? _pin; return Ok;
						case "MASTER": _master = W(2) == "1"; return Ok;
						case "ADDR":
							if (W(2) == null) return _dest + "\r\n" + Ok;
							_dest = W(2);
							return Ok;
						case "YES": return Ok;
					}
					return Bad;
				case "xmod":
					if (W(1) != "image") return Bad;
					_mode = "boot";
					return "\u0015";
				case "mcu":
					if (W(1) == null) { _mode = "boot"; return "\u0015"; }
					if (_kind != "mcu") return Bad;
					if (W(1) == "cli" && W(2) == "off") { _mode = "data"; return null; }
					if (W(1) != "boot") return Bad;
					_mode = "data";
					return "Rebooting...\r\n";
				case "jlinfo":
					return $"MCU unit stand-in\r\nProduct ID={_id}\r\nS/N=M{_id:D5}\r\nHardware=1.0\r\nFirmware=1.4\r\nBootLoader=1.0\r\n" + Ok;
				case "jlroute":
					if (W(1) == null) return _route + "\r\n" + Ok;
					_route = W(1).ToUpperInvariant();
					return Ok;
				case "jldev":
					switch (W(1))
					{
						case "curport": return "SER\r\n" + Ok;
						case "ser": return "RS232\r\n" + Ok;
						case "bt": _btOn = W(2) == "on"; return Ok;
						case "mdmt":
							if (W(2) == null) return _mdmt + "\r\n" + Ok;
							// The unit restarts with the new radio type.
							_mdmt = W(2).ToUpperInvariant();
							_mode = "data";
							return "Rebooting...\r\nJRADIO Firmware Version 3.1.0\r\n";
					}
					return Bad;
				case "jlbt":
					switch (W(1))
					{
						case "ownaddr": return _own + "\r\n" + Ok;
						case "master": _master = W(2) == "on"; return Ok;
						case "dstaddr":
							if (W(2) == null) return _dest + "\r\n" + Ok;
							_dest = W(2);
							return Ok;
					}
					return Bad;
			}
			return Bad;
		}

		/// <summary>
		/// Shell of the JLink LTE unit: "jlink ..." commands, several joined by ';'.
		/// </summary>
		private static string Shell(string line)
		{
			var sb = new StringBuilder();
			var reboot = false;
			foreach (var w in line.Split(';').Select(p => p.Trim().Split(' ')).Where(w => w[0] != ""))
			{
				if (w[0] == "exit")
				{
					_mode = "login";
					return "logout\r\n" + Login;
				}
				var adapter = _jl["bt_adapter"];
				switch (w.Length > 1 && w[0] == "jlink" ? w[1] : "")
				{
					case "config" when w.Length > 2 && _jl.ContainsKey(w[2]):
						var section = _jl[w[2]];
						var sets = w.Skip(3).Where(a => a.StartsWith("-") && a.Contains("=")).Select(a => a.Substring(1).Split(new[] { '=' }, 2)).ToList();
						foreach (var kv in sets.Where(kv => section.ContainsKey(kv[0]))) section[kv[0]] = kv[1];
						if (sets.Count == 0) foreach (var kv in section) sb.Append($"{kv.Key}: {kv.Value}\r\n");
						break;
					case "status" when w.Length > 2 && w[2] == "device":
						sb.Append($"product_id: {_id}\r\nserial number: J{_id:D5}\r\nhardware revision: 1.0\r\nfile system version: 2.3.1\r\nkernel version: 4.14\r\n");
						break;
					case "status" when w.Length > 2 && w[2] == "bt_adapter":
						sb.Append($"Status: {(_jl["gsetup"]["en_bt"] == "Enable" ? "Enabled" : "Disabled")}\r\nMode: {adapter["bt_mode"]}\r\n"
							+ $"Device Address: {_own}\r\nState: Disconnected\r\n");
						break;
					case "bt_pairing" when w.Length > 3:
						adapter["bt_mode"] = "Master";
						adapter["bt_dest"] = w[2];
						adapter["bt_pin"] = w[3];
						break;
					case "bt_unpairing":
						_jl["bt_adapter"] = JlDefaults()["bt_adapter"];
						break;
					case "def_cfg":
						_jl = JlDefaults();
						break;
					case "reboot":
						reboot = true;
						break;
					default:
						sb.Append("Unknown command, see 'jlink help'\r\n");
						break;
				}
			}
			if (!reboot) return sb + Prompt;
			// The unit restarts and comes back at its login prompt.
			_mode = "login";
			var stream = _stream;
			Task.Delay(1500).ContinueWith(t => Reply("\r\n" + Login, stream));
			return sb + "Starting kernel ...\r\n";
		}

		private static Dictionary<string, Dictionary<string, string>> JlDefaults()
		{
			Dictionary<string, string> D(string s) => s.Split(' ').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
			return new Dictionary<string, Dictionary<string, string>>
			{
				["gsetup"] = D("en_bt=Enable en_uhf=Enable"),
				["advsetup"] = D("ser_mode=Terminal bt_ser_mode=Console bt_wifi_led_mode=BT"),
				["data_router_map"] = D("uhf_src=Enable uhf_ser_dst=Enable uhf_bt_dst=Disable tcp_ser_dst=Disable tcp_bt_dst=Disable "
					+ "tcp_uhf_dst=Disable ntrip_ser_dst=Disable ntrip_bt_dst=Disable ntrip_uhf_dst=Disable"),
				["bt_adapter"] = D("bt_mode=Slave bt_pin=1234 bt_dest=000000000000")
			};
		}

		private static void ReceiveImage()
		{
			var image = new MemoryStream();
			XmodemFullDotNet.TerminationReasonEnum result;
			using (var xmodem = new XmodemFullDotNet(_stream, XmodemFullDotNet.Variants.XMODEM_CRC, 0x1a, 10))
				result = xmodem.Receive(image);
			_stream.ReadTimeout = Timeout.Infinite;
			var bytes = image.ToArray();
			string md5;
			using (var hash = MD5.Create()) md5 = BitConverter.ToString(hash.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
			Console.WriteLine($"boot     image {result}: {bytes.Length} bytes, md5 {md5}");
			_mode = "data";
			if (result != XmodemFullDotNet.TerminationReasonEnum.Complete) return;
			if (_out != null) File.WriteAllBytes(_out, bytes);
			// The unit writes the image, then restarts and prints its boot loader version.
			var stream = _stream;
			Task.Delay(1000).ContinueWith(t => Reply("File Successfully Written\r\n" + Ok + "0102\r\n", stream));
		}

		private static void Reply(string text, NetworkStream stream = null)
		{
			if (text == null) return;
			var bytes = Encoding.ASCII.GetBytes(text);
			try
			{
				lock (typeof(Program)) (stream ?? _stream).Write(bytes, 0, bytes.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
		}
	}
}
