/*
 * Serves as the base for modem-specific command sets. It keeps a table of command templates keyed
 * by ModemCommands, exposes protocol strings and answer patterns from Constants, parses the
 * key=value info text a modem reports, and maps firmware-upload states to the next command.
 * Subclasses fill the table after the constructor seeds it, and GetCommand with arguments formats
 * a template into a new command. ParseInfo stores ProductId and the BT address as side effects, so
 * GetMcuExt() and GetBtInfo reflect the modem only after ParseInfo has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Communication.Radio
{
	public abstract class ModemCommander: IModemCommander
	{
		/// <summary>
		/// After construction every ModemCommands key is present, but its value stays null until a
		/// subclass assigns it. GetCommand then returns null, and the args overload throws
		/// NullReferenceException.
		/// </summary>
		protected Dictionary<ModemCommands, ModemCommand> Commands = new Dictionary<ModemCommands, ModemCommand>();
		public static string AwCommandMode
		{
			get { return Constants.AwCmdOn; }
		}
		public static string JLinkCommandMode
		{
			get { return Constants.JlCmdOn; }
		}

		public static string JLinkCommandModeOff 
		{	
			get { return Constants.JlCmdOff; }
		}

		public static string JLink3GLogin 
		{	
			get { return Constants.JLink3GUser; }
		}

		public static string AwInfoIdCommand
		{
			get { return Constants.AwCmdInfoId; }
		}

		public static bool IsJLink3G(int id)
		{		
			return Constants.JLink3Gs.Keys.Contains(id);
		}

		public static string JLink3GModel(int id)
		{
			return Constants.JLink3Gs[id];
		}

		public static Regex ValidRebootAnswer
		{
			get { return Constants.ValidRebootAnswer; }
		}

		public static Regex ValidUploadAnswer
		{
			get { return Constants.ValidUploadAnswer; }
		}

		protected ModemCommander()
		{
			// Registering every enum value up front means lookups by any defined command never
			// throw KeyNotFoundException.
			foreach (ModemCommands command in Enum.GetValues(typeof(ModemCommands)))
			{
				Commands[command] = null;
			}
		}

		/// <summary>
		/// Splits on every '=', so "a=b=c" yields only "b". A line without '=' returns false with
		/// an empty value. Example: "S/N = 123" with key "S/N" returns true and "123".
		/// </summary>
		protected static bool TryGetInfoString(string str, string key, out string value)
		{
			var strVal = str.Split('=');
			var srtKey = strVal[0].Trim();
			if ((strVal.Count() > 1) && (srtKey == key))
			{
				value = strVal[1].Trim();
				return true;
			}
			value = string.Empty;
			return false;
		}

		private string _ownAddr;
		
		public int ProductId { get; protected set; }

		public static Regex AnyAnswer = new Regex(@"(.*)");
		
		public static string EmptyAnswer = string.Empty;

		public static string AwCommandModeAnswer
		{
			get { return Constants.ModemAnswer; }
		}

		public static string AwInfoIdAnswer
		{
			get { return Constants.ModemInfoIdAnswer; }
		}

		public static string JLinkCommandModeAnswer
		{
			get { return Constants.ModemAnswer; }
		}

		public ModemCommand GetCommand(ModemCommands command)
		{
			return Commands[command];
		}

		public void ReplaceUploadCommand()
		{
			// Sends no command text and waits for the AW74 upload pattern with a timeout of 280 *
			// 1000 = 280000. It overwrites whatever the subclass stored for this step.
			Commands[ModemCommands.WaitUploadAnswer] = new ModemCommand
				                                           {
					                                           Command = string.Empty,
					                                           ValidAnswer = ValidAw74UploadAnswer,
					                                           AnswerOk = EmptyAnswer,
					                                           Timeout = 280 * 1000
				                                           };
		}

		public ModemCommand GetCommand(ModemCommands command, string[] args)
		{
			// Builds a fresh ModemCommand so the stored template is not modified. Its Command is a
			// composite format string whose "{0}"-style placeholders are filled from args with
			// invariant culture. Too few args throws FormatException.
			var result = new ModemCommand
				             {
					             Command = string.Format(CultureInfo.InvariantCulture, Commands[command].Command, args),
					             AnswerOk = Commands[command].AnswerOk,
					             ValidAnswer = Commands[command].ValidAnswer,
					             Timeout = Commands[command].Timeout
				             };

			return result;
		}

		public static Regex ValidAw74UploadAnswer
		{
			get { return Constants.ValidAw74UploadAnswer; }
		}

		public static bool IsMcu(int id)
		{
			return ModemDescription.GetModemMcu((uint)id);
		}

		public static string EmptyCommand
		{
			get { return Constants.EmptyCommand; }
		}

		public virtual bool IsNeedReboot
		{
			get { return false; }
		}

		/// <summary>
		/// Reads the text line by line. A line without '=' is taken as the name, so the last such
		/// line wins. Keys are trimmed, values are not, and text after a second '=' is dropped.
		/// Unknown keys are ignored.
		/// </summary>
		public virtual ModemStaticInfo ParseInfo(string info)
		{
			var result = new ModemStaticInfo();
			using (var reader = new StringReader(info))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var strArr = line.Split('=');
					if (strArr.Length < 2)
					{
						result.Name = line;
						continue;
					}
					switch (strArr[0].Trim())
					{
						case "Product ID":
							result.ProductID = strArr[1];
							// int.Parse throws FormatException on a non-numeric value. The parsed
							// id is what GetMcuExt() later uses.
							ProductId = int.Parse(result.ProductID, CultureInfo.InvariantCulture);
							break;
						case "S/N":
							result.SerialNum = strArr[1];
							break;
						case "Hardware":
							result.HardwareVer = strArr[1];
							break;
						case "Hardware RF":
							result.HardwareVerRf = strArr[1];
							break;
						case "Software":
						case "Firmware":
							result.SoftwareVer = strArr[1];
							break;
						case "BootLoader":
							result.BootLoaderVer = strArr[1];
							break;
						case "Modem Type":
						case "Modem type":
							result.Type = strArr[1];
							break;
						case "BT addr":
							// Stored untrimmed. GetBtInfo falls back to the adapter string only
							// while this is null or empty.
							_ownAddr = strArr[1];
							break;		
					}
				}
			}
			return result;
		}

		public virtual ModemStaticInfo ParseMcuInfo(string info)
		{
			var result = new ModemStaticInfo();
			using (var reader = new StringReader(info))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var strArr = line.Split('=');
					if (strArr.Length < 2)
					{
						result.Name = line;
						continue;
					}
					// Only the MCU key is read here; no other ParseInfo field is filled.
					if (strArr[0].Trim() == "MCU")
						result.InnerMcuVer = strArr[1];
				}
			}
			return result;
		}

		public virtual BtInfo GetBtInfo(string btAdapter)
		{
			// An address from the info text takes precedence. Otherwise the trimmed adapter value
			// is cached in _ownAddr, and later calls keep returning it even for a different
			// adapter.
			if (string.IsNullOrEmpty(_ownAddr) && !string.IsNullOrEmpty(btAdapter))
			{
				_ownAddr = btAdapter.Trim();
			}
			return new BtInfo
					   {
						   Address = _ownAddr
					   };
		}

		public virtual string GetBtConfigInfo(string btConfigAdapter)
		{
			if (!string.IsNullOrEmpty(btConfigAdapter))
			{
				return btConfigAdapter.Trim();
			}
			return string.Empty;
		}

		public virtual Dictionary<string, string> ParseDict(string btConfigAdapter)
		{
			return new Dictionary<string, string>();
		}

		public virtual string GetMcuExt()
		{
			// Uses ProductId as last set by ParseInfo or a subclass; before that it is 0.
			return GetMcuExt(ProductId);
		}
		public static bool ContainsJLink3GInvitation(string answer)
		{
			var lastLine = GetLastLine(answer);
			// Only the trimmed last non-empty line is compared, so the prompt must end the answer.
			return lastLine == "jlink3g login:" || lastLine == "Password:";
		}

		public static bool IsMcu(string productId)
		{
			int id;
			// A non-numeric id yields false instead of throwing.
			if (!int.TryParse(productId, out id))
				return false;
			return IsMcu(id);
		}

		public static string GetMcuExt(int id)
		{
			// The sets are checked in this order, and the first match wins. An id listed in
			// several sets gets the earlier extension, and an id in none gets an empty string.
			if (Constants.McuExt.Contains(id))
			{
				return "mcu";
			}
			if (Constants.BcuExt.Contains(id))
			{
				return "bcu";
			}
			if (Constants.LcuExt.Contains(id))
			{
				return "lcu";
			}
			if (Constants.GcuExt.Contains(id))
			{
				return "gcu";
			}
			if (Constants.BinExt.Contains(id))
			{
				return "bin";
			}
			if (Constants.HexExt.Contains(id))
			{
				return "hex";
			}
			return string.Empty;
		}

		public static ModemCommand XModemCommand()
		{
			var result = new ModemCommand
			{
				Command = "xmod image\n"
			};

			return result;
		}

		public static ModemCommand Xboot()
		{
			var result = new ModemCommand
							 {
								 Command = "boot\n"
							 };
			return result;
		}

		public static Regex ValidAnswer
		{
			// Each getter builds a new Regex per call. ValidAnswer requires the text to end with
			// "@0", one digit and CRLF.
			get { return new Regex(@"(@0\d\r\n)$"); }
		}

		public static Regex InfoIdAnswer
		{
			// \d* can match zero digits, so this pattern matches any string.
			get { return new Regex(@"(\d*)$"); }
		}

		public static Regex InfoValidIdAnswer
		{
			get { return new Regex(@"(\d*.)$"); }
		}

		public virtual ModemCommands FwLoadNextCommand(FwUploadState state)
		{
			// Moves through None → CmdOff, Datamode → CmdOn, CommandMode → Xmod, Uploading →
			// WaitUploadAnswer, Rebooting → Boot. Any other state returns None.
			switch (state)
			{
				case FwUploadState.None:
					return ModemCommands.CmdOff;
				case FwUploadState.Datamode:
					return ModemCommands.CmdOn;
				case FwUploadState.CommandMode:
					return ModemCommands.Xmod;
				case FwUploadState.Uploading:
					return ModemCommands.WaitUploadAnswer;
				case FwUploadState.Rebooting:
					return ModemCommands.Boot;
				default:
					return ModemCommands.None;
			}
		}

		public static string Datamode
		{
			get { return Constants.AwCmdOff; }
		}

		public static string GetLastLine(string answer)
		{
			// Accepts both CRLF and LF endings, and drops empty pieces so a trailing newline
			// doesn't make the last line empty. Input of only newlines returns an empty string,
			// while null throws.
			var strs = answer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			if (strs.Length == 0)
			{
				return string.Empty;
			}
			return strs.Last().Trim();
		}

		public abstract ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing);

		public abstract bool IsPairIntermediate(ModemCommands command);

		public virtual void AddTerminalCommands()
		{

		}

		public virtual void RemoveTerminalCommands()
		{

		}

		public abstract ModemType Model { get; }
		
		public virtual void ReplaceRebootUsbAnswer()
		{

		}
	}
}
