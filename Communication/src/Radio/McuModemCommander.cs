/*
 * Commands for the JLink MCU modem. Most entries set only the command text, so they use the
 * ModemCommand defaults of 2000 ms and the @0-digit reply pattern. PairingNextCommand walks the
 * pairing or unpairing sequence one step at a time, and IsPairIntermediate flags which of those
 * steps are not intermediate.
 */
using System;
using System.Text.RegularExpressions;

namespace Communication.Radio
{
    public class McuModemCommander : ModemCommander
    {
        /// <summary>
        /// Matches any reply whose last two characters are CR LF; Reset uses it.
        /// </summary>
        private readonly Regex _validAnswer = new Regex("(.*\r\n)$");

        public McuModemCommander()
        {
            Commands[ModemCommands.CmdOn] = new ModemCommand { Command = Constants.JlCmdOn };
            Commands[ModemCommands.CmdOff] = new ModemCommand { Command = Constants.JlCmdOff, ValidAnswer = AnyAnswer, AnswerOk = EmptyAnswer };
            Commands[ModemCommands.Info] = new ModemCommand { Command = Constants.JlInfo, Timeout = 5000};
            Commands[ModemCommands.BtOn] = new ModemCommand { Command = Constants.JlBtOn, Timeout = 15000 };
            Commands[ModemCommands.BtOff] = new ModemCommand { Command = Constants.JlBtOff };
            Commands[ModemCommands.Dstaddr] = new ModemCommand { Command = Constants.JlDstaddr, Timeout = 5000 };
            // Formats the Dstaddr template with an empty address and trims the surrounding spaces
            // to get the query form. DstaddrOff formats the same template with
            // Constants.EmptyAddr, while Dstaddr keeps the raw template.
            Commands[ModemCommands.DstaddrGet] = new ModemCommand { Command = string.Format(System.Globalization.CultureInfo.InvariantCulture, Constants.JlDstaddr, string.Empty).Trim(' '), Timeout = 5000 };
            Commands[ModemCommands.DstaddrOff] = new ModemCommand { Command = string.Format(System.Globalization.CultureInfo.InvariantCulture, Constants.JlDstaddr, Constants.EmptyAddr), Timeout = 5000 };
            Commands[ModemCommands.Route] = new ModemCommand { Command = Constants.JlRoute };
            Commands[ModemCommands.RouteOff] = new ModemCommand { Command = Constants.JlRouteOff };
            Commands[ModemCommands.RoutePar] = new ModemCommand { Command = Constants.JlroutePar, Timeout = 3000 };
            Commands[ModemCommands.RouteParSet] = new ModemCommand { Command = Constants.JlrouteSet };
            Commands[ModemCommands.Curport] = new ModemCommand { Command = Constants.JlCurPort};
            
            
            Commands[ModemCommands.JlDevSer] = new ModemCommand { Command = Constants.JlDevSer }; 
            Commands[ModemCommands.JlDevModemType] = new ModemCommand { Command = Constants.JlDevModemType }; 
            // Both entries send the same text but wait differently: this one waits up to 30 s for
            // a firmware version banner, and the Blt one waits up to 15 s for Rebooting.
            Commands[ModemCommands.JlDevModemTypeSet] = new ModemCommand { Command = Constants.JlDevModemTypeSet, AnswerOk = "\r\n", Timeout = 30000, ValidAnswer = new Regex(".*(JRADIO Firmware Version).*")}; 
            Commands[ModemCommands.JlDevModemTypeSetBlt] = new ModemCommand { Command = Constants.JlDevModemTypeSet, AnswerOk = "\r\n", Timeout = 15000, ValidAnswer = new Regex(".*(Rebooting).*")};
            Commands[ModemCommands.Reset] = new ModemCommand { Command = Constants.JlReset, AnswerOk = "\r\n", Timeout = 5000, ValidAnswer = _validAnswer};
            Commands[ModemCommands.MasterOn] = new ModemCommand { Command = Constants.JlMasterOn };
            Commands[ModemCommands.MasterOff] = new ModemCommand { Command = Constants.JlMasterOff };

            Commands[ModemCommands.Ownaddr] = new ModemCommand { Command = Constants.JlOwnaddr };

            // The single character U+0015 is both the expected ending and the validity pattern, so
            // one such character in the reply completes the step.
            Commands[ModemCommands.Xmod] = new ModemCommand { Command = Constants.XMod, AnswerOk = '\u0015'.ToString(System.Globalization.CultureInfo.InvariantCulture), ValidAnswer = new Regex('\u0015'.ToString(System.Globalization.CultureInfo.InvariantCulture))};
            // Sends nothing and waits up to 1,200,000 ms, which is 20 minutes, for a reply ending
            // in CR LF that matches the inherited ValidRebootAnswer.
            Commands[ModemCommands.WaitUploadAnswer] = new ModemCommand { Command = string.Empty, AnswerOk = "\r\n", ValidAnswer = ValidRebootAnswer, Timeout = 1200000};
        }

        /// <summary>
        /// Pairing runs CmdOn, Dstaddr, MasterOn, Route, BtOn, Reset, then None; unpairing runs
        /// CmdOn, DstaddrOff, MasterOff, Reset, then None. BtOff also leads to Reset. The flag is
        /// read only at CmdOn, and any other command throws.
        /// </summary>
        public override ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing) 
        {
            ModemCommands result;
            switch (lastCommand)
            {
                case ModemCommands.CmdOn:
                    result = pairing ? ModemCommands.Dstaddr : ModemCommands.DstaddrOff;
                    break;
                case ModemCommands.Dstaddr:
                    result = ModemCommands.MasterOn;
                    break;
                case ModemCommands.MasterOn:
                    result = ModemCommands.Route;
                    break;
                case ModemCommands.Route:
                    result = ModemCommands.BtOn;
                    break;
                case ModemCommands.MasterOff:
                case ModemCommands.BtOn:
                case ModemCommands.BtOff:
                    result = ModemCommands.Reset;
                    break;
                case ModemCommands.DstaddrOff:
                    result = ModemCommands.MasterOff; // master off
                    break;
                case ModemCommands.Reset:
                    result = ModemCommands.None;
                    break;
                default:
                    throw new System.Exception("Not supported command");  
            }
            return result;
        }

        public override bool IsPairIntermediate(ModemCommands command)
        {
            // Returns false for BtOn and MasterOff, the last steps before Reset in pairing and
            // unpairing, and for Reset and None; every other step returns true.
            switch (command)
            {
                case ModemCommands.None:
                case ModemCommands.MasterOff:
                case ModemCommands.BtOn:
                case ModemCommands.Reset:
                    return false;
            }
            return true;
        }

        public override ModemType Model
        {
            get { return ModemType.JLink; }
        }
    }
}
