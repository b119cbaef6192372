/*
 * Describes one modem request: the text to send, the wait in milliseconds, the reply pattern and
 * the expected ending, each with a default.
 */
using System.Text.RegularExpressions;

namespace Communication.Radio
{
    public class ModemCommand
    {
        public string Command { get; set; }
        public int Timeout { get; set; } = 2000; // ms
        public Regex ValidAnswer { get; set; } = new Regex("(@0\\d\r\n)$");
        public string AnswerOk { get; set; } = Constants.ModemAnswer;

    }
}
