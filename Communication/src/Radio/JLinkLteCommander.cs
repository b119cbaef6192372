/*
 * Adapts the 3G commander to the LTE unit. After the base constructor has built the table, it
 * swaps LTE command strings into the same entries, moves answers that ended in the 3G prompt to
 * root@jlink:~#, and adds 10 s to every existing time limit. It then adds LTE-only steps, which
 * keep the limits written here, and replaces the pairing step machine with one that ends in a
 * reboot.
 */
using System.Linq;
using System.Text.RegularExpressions;
namespace Communication.Radio
{
    /// <summary>
    /// Implements command class for JLink LTE
    /// </summary>
    public class JLinkLteCommander : JLink3GCommander
    {
        #region Predefined answers
        /// <summary>
        /// Valid when the reply mentions 'jlink help' or holds a prompt such as root@jlink:~#; k*
        /// allows zero or more k.
        /// </summary>
        public static readonly Regex ValidParingJLinkAnswer = new Regex("(.*'jlink help'.*)|(root@jlink*:~#\\s*)"); 
        #endregion
        #region Constructors

        /// <summary>
        /// Create item and fill parameters
        /// </summary>
        public JLinkLteCommander()
        {
            // These entries already exist because the JLink3GCommander constructor runs first, so
            // only their Command text changes and their other settings stay.
            Commands[ModemCommands.Info].Command = Constants.JLinkLteInfo;
            Commands[ModemCommands.BtOn].Command = Constants.JLinkLteBtOn;
            Commands[ModemCommands.Dstaddr].Command = Constants.JLinkLteDstaddr;
            Commands[ModemCommands.DstaddrGet].Command = Constants.JLinkLteDstaddrGet;
            Commands[ModemCommands.DstaddrOff].Command = Constants.JLinkLteDstaddrOff;
            Commands[ModemCommands.Ownaddr].Command = Constants.JLinkLteAdapterStatus;
            Commands[ModemCommands.Route].Command = Constants.JLinkLteRoute;
            Commands[ModemCommands.AdvConfig].Command = Constants.JLinkLteConfigAdv;
            Commands[ModemCommands.Exit].Command = Constants.Exit;
            Commands[ModemCommands.JLinkSetup].Command = Constants.JLinkLteGSetup;
            Commands[ModemCommands.JLinkAdvsetup].Command = Constants.JLinkLteAdvsetup;
            Commands[ModemCommands.JLinkRouterMap].Command = Constants.JLinkLteRouterMap;
 
            // new commands
            Commands[ModemCommands.JLinkSetupSet].Command = Constants.JLinkLteSetupSet;          
            Commands[ModemCommands.JLinkAdvsetupSet].Command = Constants.JLinkLteAdvsetupSet;
            Commands[ModemCommands.JLinkRouteToBtMapSet].Command = Constants.JLinkLteRouteToBtMapSet;
            Commands[ModemCommands.JLinkRouteToSerMapSet].Command = Constants.JLinkLteRouteToSerMapSet;

            // Null entries, as left by RemoveTerminalCommands, are skipped. The string comparison
            // is by value, so every entry that ended in the 3G prompt switches to the LTE one. For
            // example, Info goes from 10000 to 20000 ms, Exit from the default 2000 to 12000, and
            // the route-map sets keep their kernel banner but rise to 70000.
            foreach (var pair in Commands.Where(v => v.Value != null))
            {
                if (pair.Value.AnswerOk == JLink3GAnswer)
                    pair.Value.AnswerOk = "root@jlink:~#";
                pair.Value.Timeout += 10000;
            }

            // These are added after the loop, so their 20 s limits are not raised;
            // ValidJLinkAnswer also accepts the LTE prompt.
            Commands[ModemCommands.JLinkLteUhfOn] = new ModemCommand { Command = Constants.JLinkLteUhfOn, ValidAnswer = ValidJLinkAnswer, AnswerOk = "root@jlink:~#", Timeout = 20000 };
            Commands[ModemCommands.JLinkLteBtRouteOn] = new ModemCommand { Command = Constants.JLinkLteBltRouteSet, ValidAnswer = ValidJLinkAnswer, AnswerOk = "root@jlink:~#", Timeout = 20000 };

            // The command is a composite format template with two slots. Its reply must match
            // ValidParingJLinkAnswer, and the step finishes on the kernel banner.
            Commands[ModemCommands.JLinkPairing] = new ModemCommand { Command = "jlink bt_pairing {0} {1}\n", ValidAnswer = ValidParingJLinkAnswer, AnswerOk = "Starting kernel ...", Timeout = 10000 };
            Commands[ModemCommands.JLinkUnpairing] = new ModemCommand { Command = "jlink bt_unpairing\n", ValidAnswer = ValidParingJLinkAnswer, AnswerOk = "root@jlink:~#", Timeout = 10000 };
            // A full reboot, allowed up to 180 s; ReplaceRebootUsbAnswer lowers this to 60 s.
            Commands[ModemCommands.JLinkReboot] = new ModemCommand { Command = "jlink reboot\n", ValidAnswer = RebootJLinkAnswer, AnswerOk = "Starting kernel ...", Timeout = 180000 };
            Commands[ModemCommands.JLinkResetToDefault] = new ModemCommand { Command = "jlink def_cfg \n", ValidAnswer = ValidJLinkAnswer, AnswerOk = "root@jlink:~#", Timeout = 20000 };
        }
        #endregion
        #region Overrides
        public override string JLinkAnswer
        {
            get { return "root@jlink:~#"; }
        }

        /// <summary>
        /// jLink model
        /// </summary>
        public override ModemType Model
        {
            get { return ModemType.JLinkLte; }
        }

        /// <summary>
        /// Pairing runs CmdOn, JLinkPairing, JLinkLteUhfOn, JLinkLteBtRouteOn, JLinkReboot, then
        /// None; unpairing runs CmdOn, JLinkUnpairing, JLinkReboot, then None. Only CmdOn reads the
        /// pairing flag, and any command outside these steps throws.
        /// </summary>
        public override ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing) 
        {
            ModemCommands result;
            switch (lastCommand)
            {
                case ModemCommands.CmdOn:
                    result = pairing ? ModemCommands.JLinkPairing : ModemCommands.JLinkUnpairing;
                    break;
                case ModemCommands.JLinkPairing:
                    result = ModemCommands.JLinkLteUhfOn;
                    break;
                case ModemCommands.JLinkLteUhfOn:
                    result = ModemCommands.JLinkLteBtRouteOn;
                    break;
                case ModemCommands.JLinkUnpairing:
                case ModemCommands.JLinkLteBtRouteOn:
                    result = ModemCommands.JLinkReboot;
                    break;
                case ModemCommands.JLinkReboot:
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
        #endregion
    }
}
