/*
 * Fills the base ModemCommander command table for the AW modem family. Each ModemCommands value is
 * mapped to the text to send and, where set, an answer pattern, the answer treated as success, and
 * a timeout. PairingNextCommand chains the configuration steps for pairing or unpairing: the chain
 * starts at CmdOn, the pairing flag picks the branch, and it ends with None after Save.
 * IsPairIntermediate separates the inner steps of that chain from its start and final ones.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Communication.Radio
{
    public class AwModemCommander : ModemCommander
    {
        /// <summary>
        /// Entries that set only Command keep ModemCommand's default answer pattern, success answer
        /// and timeout; only the entries below that need different answers or longer waits override
        /// them.
        /// </summary>
        public AwModemCommander()
        {
            Commands[ModemCommands.CmdOn] = new ModemCommand { Command = Constants.AwCmdOn };
            // Switching command mode off accepts any answer and treats an empty answer as success,
            // using patterns supplied by the base class.
            Commands[ModemCommands.CmdOff] = new ModemCommand { Command = Constants.AwCmdOff, ValidAnswer = AnyAnswer, AnswerOk = EmptyAnswer };
            Commands[ModemCommands.Info] = new ModemCommand { Command = Constants.AwInfo, Timeout = 5000 };
            // Bluetooth activation succeeds only when the answer ends with DONE followed by CR LF,
            // and it gets a longer timeout than the plain commands.
            Commands[ModemCommands.BtOn] = new ModemCommand { Command = Constants.AwBtOn, AnswerOk = Constants.ModemAnswerDone, ValidAnswer = new Regex("(DONE\r\n)$"), Timeout = 15000 };
            Commands[ModemCommands.BtPin] = new ModemCommand { Command = Constants.AwBrPin };
            Commands[ModemCommands.BtYes] = new ModemCommand { Command = Constants.AwBtYes };
            Commands[ModemCommands.BtOff] = new ModemCommand { Command = Constants.AwBtOff };
            Commands[ModemCommands.Dstaddr] = new ModemCommand { Command = Constants.AwDstaddr };
            Commands[ModemCommands.DstaddrGet] = new ModemCommand { Command = Constants.AwDstaddrGet };
            // Constants.AwDstaddr serves as a format template here and is filled with
            // Constants.EmptyAddr; the Dstaddr entry above sends the same template unfilled.
            Commands[ModemCommands.DstaddrOff] = new ModemCommand { Command = string.Format(CultureInfo.InvariantCulture, Constants.AwDstaddr, Constants.EmptyAddr) };
            Commands[ModemCommands.MasterOn] =  new ModemCommand { Command = Constants.AwMasterOn };
            Commands[ModemCommands.MasterOff] = new ModemCommand { Command = Constants.AwMasterOff };
            Commands[ModemCommands.DPortDataArxOn] = new ModemCommand { Command = Constants.AwDPortDataArxOn };
            Commands[ModemCommands.DPortDataArxOff] = new ModemCommand { Command = Constants.AwDPortDataArxOff };
            Commands[ModemCommands.DPortDataAtxOn] = new ModemCommand { Command = Constants.AwDPortDataAtxOn };
            Commands[ModemCommands.DPortDataAtxOff] = new ModemCommand { Command = Constants.AwDPortDataAtxOff };
            // The answer is accepted if it contains UART, USB or BT anywhere, and an empty answer
            // counts as success.
            Commands[ModemCommands.PortDataPar] = new ModemCommand { Command = Constants.AwPortDataPar, ValidAnswer = new Regex("UART|USB|BT"), AnswerOk = EmptyAnswer };
            Commands[ModemCommands.PortDataSet] = new ModemCommand { Command = Constants.AwPortDataParSet };
            Commands[ModemCommands.Save] = new ModemCommand { Command = Constants.AwSave, Timeout = 10000 };
            // Xmod is accepted when the answer contains the character with code 21; AwMcuCommander
            // overrides only this entry.
            Commands[ModemCommands.Xmod] = new ModemCommand { Command = Constants.XMod,
                AnswerOk = ((char) 21).ToString(CultureInfo.InvariantCulture),
                ValidAnswer = new Regex(((char)21).ToString(CultureInfo.InvariantCulture))
            };
            // Boot waits on ValidRebootAnswer with the longest fixed timeout in the table, and CR
            // LF counts as a successful answer.
            Commands[ModemCommands.Boot] = new ModemCommand { Command = Constants.Boot,
                AnswerOk = "\r\n",
                ValidAnswer = ValidRebootAnswer,
                Timeout = 120000
            };
            // This entry has empty command text; only its answer pattern, its CR LF success answer
            // and its long timeout are set.
            Commands[ModemCommands.WaitUploadAnswer] = new ModemCommand { Command = string.Empty,
                ValidAnswer = ValidUploadAnswer,
                AnswerOk = "\r\n",
                Timeout = 180000
            };
        }

        /// <summary>
        /// With pairing true the chain is CmdOn, BtOff, DPortDataArxOn, DPortDataAtxOn, BtPin,
        /// MasterOn, Dstaddr, BtYes, BtOn, Save, None; with pairing false it is CmdOn, BtOff,
        /// DPortDataArxOff, DPortDataAtxOff, BtPin, MasterOff, DstaddrOff, BtYes, BtOn, Save, None.
        /// </summary>
        public override ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing)
        {
            switch (lastCommand)
            {
                case ModemCommands.CmdOn:
                    return ModemCommands.BtOff;
                case ModemCommands.BtOff:
                    // The pairing flag is read at two points only, here and after BtPin; the two
                    // branches join again at BtYes.
                    return pairing ? ModemCommands.DPortDataArxOn : ModemCommands.DPortDataArxOff;
                case ModemCommands.DPortDataArxOn:
                    return ModemCommands.DPortDataAtxOn;
                case ModemCommands.DPortDataArxOff:
                    return ModemCommands.DPortDataAtxOff;
                case ModemCommands.DPortDataAtxOn:
                case ModemCommands.DPortDataAtxOff:
                    return ModemCommands.BtPin;
                case ModemCommands.BtPin:
                    return pairing ? ModemCommands.MasterOn : ModemCommands.MasterOff;
                case ModemCommands.MasterOn:
                    return ModemCommands.Dstaddr;
                case ModemCommands.Dstaddr:
                    return ModemCommands.BtYes;
                case ModemCommands.BtYes:
                    return ModemCommands.BtOn;
                case ModemCommands.BtOn:
                    return ModemCommands.Save;
                case ModemCommands.Save:
                    return ModemCommands.None;
                case ModemCommands.DstaddrOff:
                    return ModemCommands.BtYes;
                case ModemCommands.MasterOff:
                    return ModemCommands.DstaddrOff;
                // Any command outside the chain, including None and Info, throws, so callers must
                // pass only the previous step of the chain.
                default:
                    throw new System.Exception("Not supported command");
            }
        }

        /// <summary>
        /// Returns false only for None, CmdOn, Save and BtOn; every other value, including commands
        /// that never occur in the pairing chain, counts as intermediate.
        /// </summary>
        public override bool IsPairIntermediate(ModemCommands command)
        {
            switch (command)
            {
                case ModemCommands.None:
                case ModemCommands.CmdOn:
                case ModemCommands.Save:
                case ModemCommands.BtOn:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// This commander reports the AW model and reports that a reboot is needed.
        /// </summary>
        public override ModemType Model => ModemType.Aw;
        public override bool IsNeedReboot => true;
    }
}
