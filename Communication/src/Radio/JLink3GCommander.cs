/*
 * Drives a JLink 3G unit over its root shell. The constructor fills the inherited Commands table
 * with shell commands, time limits in milliseconds, a regex that marks a reply as valid, and the
 * text a finished reply must end with. The Auth and Pairing methods are step machines: each maps
 * the last command sent to the next one, and the pairing machine ends at ModemCommands.None. The
 * parse methods split replies into name: value lines at the first colon, so values may themselves
 * hold colons. ReplaceRebootUsbAnswer rewrites entries in place after construction, and
 * JLinkLteCommander reuses and patches the same table.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Communication.Radio
{
    /// <summary>
    /// Implements command class for JLink 3G
    /// </summary>
    public class JLink3GCommander : ModemCommander
    {
        #region Predefined answers
        /// <summary>
        /// There is no anchor, so the prompt may appear anywhere in the reply; (3g)* repeats zero
        /// or more times, so both root@jlink3g:~# and the LTE prompt root@jlink:~# match.
        /// </summary>
        public static readonly Regex ValidJLinkAnswer = new Regex("(root@jlink(3g)*:~#\\s*)");
        /// <summary>
        /// Without RegexOptions.Multiline, ^ and $ refer to the whole reply. A reply is valid when
        /// it ends in the root prompt or in jlink login:, starts with Login, or contains Password
        /// anywhere, so every login stage counts as valid.
        /// </summary>
        public static readonly Regex ValidRootAnswer = new Regex("(root@jlink(3g)*:~#\\s*)$|(Password)|^(Login)|(jlink login:)$");
        /// <summary>
        /// Narrower than ValidRootAnswer: only a trailing root prompt or a Password request counts.
        /// </summary>
        public static readonly Regex ValidLoginAnswer = new Regex("(root@jlink(3g)*:~#\\s*)$|(Password)");
        /// <summary>
        /// Kernel start banner printed after a reboot in the non-USB case; ReplaceRebootUsbAnswer
        /// swaps in the USB variant below.
        /// </summary>
        public static readonly Regex RebootJLinkAnswer = new Regex("(Starting kernel ...)");
        public static readonly Regex RebootJLinkUsbAnswer = new Regex("(Rebooting...)");
        /// <summary>
        /// Sent verbatim as the JLink3GPasw command, so it carries its own CR LF ending. The
        /// constructor reads the value when it runs, so a later change reaches only commanders
        /// created afterwards.
        /// </summary>
        public static string Passw = "YOUR_PASSWORD\r\n";
        #endregion
        #region Constructors
        /// <summary>
        /// Create item and fill parameters
        /// </summary>
        public JLink3GCommander()
        {
            // Most shell commands share ValidJLinkAnswer and finish when the reply ends with the
            // 3G prompt. Timeout is in milliseconds, so Info waits up to 10 s and BtOn up to 25 s.
            Commands[ModemCommands.Info] = new ModemCommand { Command = Constants.JLink3GInfo, Timeout = 10000, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer };
            Commands[ModemCommands.BtOn] = new ModemCommand { Command = Constants.JLink3GBtOn, Timeout = 25000, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer };
            Commands[ModemCommands.Dstaddr] = new ModemCommand { Command = Constants.JLink3GDstaddr, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 }; // need for pairing as master not slave
            Commands[ModemCommands.DstaddrGet] = new ModemCommand { Command = Constants.JLink3DstaddrGet, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            Commands[ModemCommands.DstaddrOff] = new ModemCommand { Command = Constants.JLink3GDstaddrOff, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            Commands[ModemCommands.Ownaddr] = new ModemCommand { Command = Constants.JLink3GAdapterStatus, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            Commands[ModemCommands.Route] = new ModemCommand { Command = Constants.JLink3GRoute, ValidAnswer = ValidJLinkAnswer , AnswerOk = JLink3GAnswer, Timeout = 10000 };
            Commands[ModemCommands.AdvConfig] = new ModemCommand { Command = Constants.JLink3ConfigAdv, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 5000};
            // No Timeout is set, so the ModemCommand default of 2000 ms applies; the reply counts
            // as finished once it ends with the exit text itself.
            Commands[ModemCommands.Exit] = new ModemCommand { Command = Constants.Exit, ValidAnswer = AnyAnswer, AnswerOk = Constants.Exit };
            Commands[ModemCommands.JLink3GLogin] = new ModemCommand { Command = Constants.JLink3GUser, ValidAnswer = ValidLoginAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000};
            // The reply to a password may still be a new Password or login prompt, so the wider
            // ValidRootAnswer is used and AuthNextCommand picks what to send next.
            Commands[ModemCommands.JLink3GPasw] = new ModemCommand { Command = Passw, ValidAnswer = ValidRootAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000};
            Commands[ModemCommands.JLinkSetup] = new ModemCommand { Command = Constants.JLink3GGSetup, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            Commands[ModemCommands.JLinkAdvsetup] = new ModemCommand { Command = Constants.JLink3GAdvsetup, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            Commands[ModemCommands.JLinkRouterMap] = new ModemCommand { Command = Constants.JLink3GRouterMap, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            // new commands
            Commands[ModemCommands.JLinkSetupSet] = new ModemCommand { Command = Constants.JLink3GGSetupSet, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 20000 };          
            Commands[ModemCommands.JLinkAdvsetupSet] = new ModemCommand { Command = Constants.JLink3GAdvsetupSet, ValidAnswer = ValidJLinkAnswer, AnswerOk = JLink3GAnswer, Timeout = 10000 };
            // Changing the route map reboots the unit, so these commands wait up to 60 s for the
            // kernel banner instead of the prompt.
            Commands[ModemCommands.JLinkRouteToBtMapSet] = new ModemCommand { Command = Constants.JLink3GRouteToBtMapSet, ValidAnswer = RebootJLinkAnswer, AnswerOk = "Starting kernel ...", Timeout = 60000 };
            Commands[ModemCommands.JLinkRouteToSerMapSet] = new ModemCommand { Command = Constants.JLink3GRouteToSerMapSet, ValidAnswer = RebootJLinkAnswer, AnswerOk = "Starting kernel ...", Timeout = 60000 };
            // Sends nothing and only listens, for up to 120 s, for a reply that ends in CR LF and
            // matches a root, login or password stage.
            Commands[ModemCommands.Boot] = new ModemCommand { Command = string.Empty, AnswerOk = "\r\n", ValidAnswer = ValidRootAnswer, Timeout = 120000 };  
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Add commands for entering and exiting terminal mode
        /// </summary>
        public override void AddTerminalCommands()
        {
            // Only the command text is set, so CmdOn takes the ModemCommand defaults: 2000 ms, the
            // @0-digit ending pattern and Constants.ModemAnswer.
            Commands[ModemCommands.CmdOn] = new ModemCommand { Command = Constants.JLinkCmdOn};
            Commands[ModemCommands.CmdOff] = new ModemCommand { Command = Constants.JLinkCmdOff, ValidAnswer = AnyAnswer, AnswerOk = EmptyAnswer };
        }

        /// <summary>
        /// Remove switching to terminal mode
        /// </summary>
        public override void RemoveTerminalCommands()
        {
            // The keys are kept with null values rather than removed, so code that walks Commands,
            // like the loop in JLinkLteCommander's constructor, has to skip nulls.
            Commands[ModemCommands.CmdOn] = null;
            Commands[ModemCommands.CmdOff] = null;
        }

        /// <summary>
        /// Overridable prompt text; JLinkLteCommander returns root@jlink:~# here.
        /// </summary>
        public virtual string JLinkAnswer
        {
            get { return "root@jlink3g:~#"; }
        }

        /// <summary>
        /// Static copy of the 3G prompt used by the constructor. JLinkLteCommander's constructor
        /// compares against it to find which entries to switch to the LTE prompt.
        /// </summary>
        public static string JLink3GAnswer
        {
            get { return "root@jlink3g:~#"; }
        }

        /// <summary>
        /// Next autentification command
        /// </summary>
        /// <param name="lastCommand"></param>
        /// <returns></returns>
		public ModemCommands AuthNextCommand(ModemCommands lastCommand)
        {
            // JLink only, password type is wrong
            if (lastCommand == ModemCommands.JLink3GPasw)  
                return ModemCommands.JLink3GPasw;

            // After the password step the password is sent again; any other last step, None
            // included, leads to sending the login name.
            return ModemCommands.JLink3GLogin;
        }


		/// <summary>
		/// Next autentification command by login state
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public ModemCommands AuthNextCommand(LoginState state)
		{
			// Maps the prompt the unit shows to the reply: WaitPassword sends the password,
			// WaitLogin sends the user name, and every other state yields None.
			switch (state)
			{
				case LoginState.WaitPassword:
					return ModemCommands.JLink3GPasw;
				case LoginState.WaitLogin:
					return ModemCommands.JLink3GLogin;   // login:
			}
			return ModemCommands.None;
		}

        /// <summary>
        /// Pairing runs CmdOn, then Dstaddr, then AdvConfig, then None; unpairing runs CmdOn, then
        /// DstaddrOff, then None. Dstaddr with pairing false throws, as does any command outside
        /// these steps, and the flag is read only at CmdOn and Dstaddr.
        /// </summary>
        public override ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing) 
        {
            ModemCommands result;
            switch (lastCommand)
            {
                case ModemCommands.CmdOn:
                    result =  pairing ? ModemCommands.Dstaddr : ModemCommands.DstaddrOff;
                    break;
                case ModemCommands.Dstaddr:
                    if (!pairing)
                        throw new System.Exception("Not supported command");
                    result = ModemCommands.AdvConfig;
                    break;
                case ModemCommands.DstaddrOff:
                case ModemCommands.AdvConfig:
                    result = ModemCommands.None;
                    break;
                case ModemCommands.None:
                    result = ModemCommands.None;
                    break;
                default:
                    throw new System.Exception("Not supported command");  
            }
            return result;
        }

        public override bool IsPairIntermediate(ModemCommands command)
        {
            // Every step, final or not, reports true for this model and for JLinkLteCommander,
            // which inherits this.
            return true;
        }

        /// <summary>
        /// jLink model
        /// </summary>
        public override ModemType Model
        {
            get { return ModemType.JLink3G; }
        }

        /// <summary>
        /// Parses modem info, should be overriden y derivered classes
        /// </summary>
        /// <param name="info"></param>
        public override ModemStaticInfo ParseInfo(string info)
        {
            // Reads the info reply one line at a time. Lines without a colon are skipped, unknown
            // names are ignored, and a repeated name keeps its last value. For example,
            // product_id: 3 sets ProductID to "3", and at the end id 3 selects the type from
            // Constants.JLink3Gs and is stored in ProductId.
            var result = new ModemStaticInfo();
            var reader = new StringReader(info);
            while (true)
            {
                var lineLine = reader.ReadLine();
                if (lineLine == null) // end of file
                {
                    // extra parsing, because it is the same to different types of modems
                    if (string.IsNullOrEmpty(result.ProductID))
                        return result;
                    // Type and ProductId are set only when product_id was present and parses as an
                    // int; otherwise the partly filled info is returned as is.
                    int id;
                    if (!int.TryParse(result.ProductID, out id))
                        return result;
                    result.Type = Constants.JLink3Gs[id];
                    ProductId = id;
                    return result;
                }
                // A limit of 2 splits at the first colon only, so serial number: AB:CD yields the
                // value AB:CD.
                var pair = lineLine.Split(new[] { ':' }, 2);
                if (pair.Length >= 2)
                {
                    switch (pair[0].Trim()) // name
                    {
                        case "product_id":
                            result.ProductID = pair[1].Trim();
                            break;
                        case "serial number":
                            result.SerialNum = pair[1].Trim();
                            break;
                        case "hardware revision":
                            result.HardwareVer = pair[1].Trim();
                            break;
                        case "file system version":
                            result.SoftwareVer = pair[1].Trim();
                            break;
                        case "kernel version":
                            result.BootLoaderVer = pair[1].Trim();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses modem info, should be overriden y derivered classes
        /// </summary>
        /// <param name="btAdapter"></param>
        public override BtInfo GetBtInfo(string btAdapter)
        {
            // Any name missing from the reply leaves BtInfo's default for that field in place.
            var result = new BtInfo();
            var reader = new StringReader(btAdapter);
            while (true)
            {
                var lineLine = reader.ReadLine();
                if (lineLine == null) // end of file
                {
                    return result;
                }
                var pair = lineLine.Split(new[] { ':' }, 2);
                if (pair.Length >= 2)
                {
                    switch (pair[0].Trim()) // name
                    {
                        case "Status":
                            // Comparisons are exact and case-sensitive: only Enabled gives
                            // Enabled, and any other text, lowercase enabled included, gives
                            // Disabled. Mode and State below follow the same rule with Slave and
                            // Disconnected.
                            result.Status = pair[1].Trim() == "Enabled" ? BtStatus.Enabled : BtStatus.Disabled;
                            break;
                        case "Mode":
                            result.Mode = pair[1].Trim() == "Slave" ? BtMode.Slave : BtMode.Master;
                            break;
                        case "Device Address":
                            result.Address = pair[1].Trim();
                            break;
                        case "State":
                            result.State = pair[1].Trim() == "Disconnected" ? BtState.Disconnected : BtState.Connected;
                            break;
                    }
                }
            }
        }

        public override string GetBtConfigInfo(string btConfigAdapter)
        {
            // Returns the trimmed value of the first bt_dest line, or an empty string when there
            // is no such line; lines after the first match are not read.
            var reader = new StringReader(btConfigAdapter);
            while (true)
            {
                var lineLine = reader.ReadLine();
                if (lineLine == null) // end of file
                {
                    return string.Empty;
                }
                var pair = lineLine.Split(new[] { ':' }, 2);
                if (pair.Length >= 2)
                {
                    if (pair[0].Trim() != "bt_dest")
                        continue;
                    return pair[1].Trim();
                }
            }
        }

        public override Dictionary<string, string> ParseDict(string gSetup)
        {
            // Builds a name-to-value map from every line that has a colon, with both key and value
            // trimmed.
            Dictionary<string, string> result = new Dictionary<string, string>();
            var reader = new StringReader(gSetup);
            while (true)
            {
                var lineLine = reader.ReadLine();
                if (lineLine == null) // end of file
                {
                    return result;
                }
                if (lineLine == string.Empty)
                    continue;
                var pair = lineLine.Split(new[] { ':' }, 2);
                if (pair.Length >= 2)
                {
                    // Dictionary.Add throws ArgumentException if the same name, after trimming,
                    // appears twice in the reply.
                    result.Add(pair[0].Trim(), pair[1].Trim());
                }
            }
        }

        /// <summary>
        /// if jlink 3g is connected via usb , it has rebooting message not kernel starting message (different termination symbol also)
        /// </summary>
        public override void ReplaceRebootUsbAnswer()
        {
            // Over USB the unit prints Rebooting... rather than the kernel banner, so the reboot
            // command and both route-map commands wait for that text instead. Only JLinkReboot
            // gets a new timeout of 60 s; the route-map commands keep the timeouts they already
            // had.
            Commands[ModemCommands.JLinkReboot].AnswerOk = "Rebooting...";
            Commands[ModemCommands.JLinkReboot].ValidAnswer = RebootJLinkUsbAnswer;
            Commands[ModemCommands.JLinkReboot].Timeout = 60000;
            Commands[ModemCommands.JLinkRouteToBtMapSet].AnswerOk = "Rebooting...";
            Commands[ModemCommands.JLinkRouteToBtMapSet].ValidAnswer = RebootJLinkUsbAnswer;
            Commands[ModemCommands.JLinkRouteToSerMapSet].AnswerOk = "Rebooting...";
            Commands[ModemCommands.JLinkRouteToSerMapSet].ValidAnswer = RebootJLinkUsbAnswer;
        }
        #endregion
    }
}
