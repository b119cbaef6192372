/*
 * Reuses the AW modem command table but replaces its Xmod entry so it sends Constants.Mcu and
 * expects an answer containing the character with code 21.
 */
using System.Globalization;

namespace Communication.Radio
{
    public class AwMcuCommander:AwModemCommander
    {
        public AwMcuCommander()
        {
            Commands[ModemCommands.Xmod] = new ModemCommand { Command = Constants.Mcu,
                AnswerOk = ((char) 21).ToString(CultureInfo.InvariantCulture),
                ValidAnswer = new System.Text.RegularExpressions.Regex(((char) 21).ToString(CultureInfo.InvariantCulture))
            };
        }
    }
}
