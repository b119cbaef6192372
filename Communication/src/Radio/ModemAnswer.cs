/*
 * Collects a modem reply and judges it against one command. Valid tests the reply against the
 * pattern, Ok tests it for the expected ending, and the other properties look for fixed markers in
 * the text.
 */
using System.Text.RegularExpressions;

namespace Communication.Radio
{
    public class ModemAnswer
    {
        #region Variables
        private readonly string _command;
        private Regex _validAnswer;
        private readonly string _okAnswer;
        #endregion

        #region Constructor
        public ModemAnswer(ModemCommand command) : this(command.ValidAnswer, command.AnswerOk) 
        { _command = command.Command; }
        #endregion

        #region ModemAnswerMask
        /// <summary>
        /// Current answer
        /// </summary>              
       public string Answer { get; set; } = string.Empty;
        #endregion
             

        #region Constructors
        public ModemAnswer(Regex validAnswer, string okAnswer)
        {
            _validAnswer = validAnswer;
            _okAnswer = okAnswer;
        }
        #endregion

        #region Propertie
        /// <summary>
        /// Answer finished
        /// </summary>
        public bool Ok
        {
            // Tries the raw text, then the fully trimmed text, then the text with only CR and LF
            // trimmed. An ending of CR LF can therefore match on the raw text, while a prompt
            // followed by a space, such as root@jlink:~# plus a space, matches after Trim.
            get { return Answer.EndsWith(_okAnswer) || Answer.Trim().EndsWith(_okAnswer) || Answer.Trim(new []{'\n', '\r'}).EndsWith(_okAnswer);}
        }

        public bool Valid
        {
            get { return _validAnswer.IsMatch(Answer); }
        }

        /// <summary>
        /// 'jlink help' answer
        /// </summary>
        public bool NotSupported
        {
            get { return Answer.Contains("'jlink help'"); }
        }

        /// <summary>
        /// Answer contains the exit marker
        /// </summary>
        public bool IsExit
        {
            get { return Answer.Contains("Exit"); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Removes every occurrence of Constants.ModemAnswer, then trims.
        /// </summary>
        public string TrimmedAnswer { get { return Answer.Replace(Constants.ModemAnswer, string.Empty).Trim(); } }

        /// <summary>
        /// Create copy of item
        /// </summary>
        /// <returns></returns>
        public ModemAnswer Copy()
        {
            // The copy keeps the same pattern and ending, and since strings are immutable, later
            // changes to either Answer do not affect the other.
            return new ModemAnswer(_validAnswer, _okAnswer) { Answer = Answer };
        }
        #endregion
    }
}
