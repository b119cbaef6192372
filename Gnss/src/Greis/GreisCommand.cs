/*
 * Builds the text of one receiver command. Every form except dtp_terminate starts with a newline
 * and a %comment% tag; GreisReply matches replies by this comment. List-style forms add a second
 * line, %comment_end%, whose echo marks the end of a multi-line reply. The command type also sets
 * IsList and, through it, the timeout in milliseconds.
 */
using System;
using System.Linq;
using System.Globalization;
using DorvoTor;

namespace Gnss.Greis
{
    public class GreisCommand : IGreisCommand
    {
        private readonly GreisCommandType _type;
        private readonly string _param;
        private readonly string _term;
        private readonly string _arg;

        public string Comment { get; set; }

        public GreisCommand(GreisCommandType type, string comment, string param = "", string arg = "", string term = "")
        {
            _type = type;
            _param = param;
            _term = term;
            _arg = arg;
            Comment = comment;
            // list, on and raw always get the end marker. For print it is added only if IsList is
            // set afterwards through the public setter.
            IsList = _type == GreisCommandType.list || _type == GreisCommandType.on || _type == GreisCommandType.raw;
        }

        public bool IsList { get; set; }

        /// <summary>
        /// Type check plus IsList, so a print command with IsList set also gets the long timeout.
        /// </summary>
        public bool ListTimeout { get { return _type == GreisCommandType.list || _type == GreisCommandType.on ||
                                               _type == GreisCommandType.raw || IsList; } }

        public string GetCommand
        {
            get
            {
                switch (_type)
                {
                    case GreisCommandType.print:
                        // Example: a print with comment st and param ver gives a line
                        // %st%print,ver, followed by a line %st_end% when IsList is set.
                        return IsList
                                   ? string.Format(
                                       CultureInfo.InvariantCulture,
                                       "\n%{0}%print,{1}\r\n%{0}_end%\r\n",
                                       Comment, _param)
                                   : string.Format( CultureInfo.InvariantCulture,
                                                "\n%{0}%print,{1}\r\n", Comment, _param);
                    case GreisCommandType.on:
                        // Appends :on to the parameter. PredifinedMessageSet uses it with comment
                        // msg on_N and param N, giving %msg on_N%print,N:on followed by %msg
                        // on_N_end%.
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%print,{1}:on\r\n%{0}_end%\r\n", Comment, _param);
                    case GreisCommandType.set:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%set,{1},{2}\r\n", Comment, _param, _arg);
                    case GreisCommandType.em:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%em,{1},{2}\r\n", Comment, _param, _arg);
                    case GreisCommandType.list:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%list,{1}\r\n%{0}_end%\r\n", Comment, _param);
                    case GreisCommandType.raw:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%{1}\r\n%{0}_end%\r\n", Comment, _param);
                    case GreisCommandType.dm:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%dm\r\n", Comment);
                    case GreisCommandType.dm_port:
                        return string.Format( CultureInfo.InvariantCulture,
                                         "\n%{0}%dm,{1}\r\n", Comment, _arg);
                    case GreisCommandType.dm_concr:
                        // The empty field between the commas leaves the first argument blank.
                        return string.Format(CultureInfo.InvariantCulture,
                                             "\n%{0}%dm,,{1}\r\n", Comment, _arg);
                    case GreisCommandType.init:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%init,{1}\r\n", Comment, _param);
                    case GreisCommandType.dtp_terminate:
                        // Only a lone # is sent, with no comment tag or line ending.
                        return string.Format( CultureInfo.InvariantCulture,
                                            "#");
                    case GreisCommandType.remove:
                        // Reading GetCommand for remove and create turns IsList on, so ListTimeout
                        // and Timeout give the long value only after the text has been built once.
                        IsList = true;
                        // The parameter is a file name under /log/; create_msg and remove_msg
                        // below take the parameter as a full path instead.
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%remove,/log/{1}\r\n%{0}_end%\r\n", Comment, _param);
                    case GreisCommandType.create:
                        IsList = true;
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%create,/log/{1}\r\n%{0}_end%\r\n", Comment, _param);
                    case GreisCommandType.create_msg:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%create,{1}\r\n", Comment, _param);
                    case GreisCommandType.remove_msg:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%remove,{1}\r\n", Comment, _param);
                    case GreisCommandType.out_:
                        return string.Format( CultureInfo.InvariantCulture,
                                            "\n%{0}%out,{1},{2}\r\n", Comment, _param, _arg);
                    default:
                        // Types not listed send the parameter itself as the command text.
                        return string.Format( CultureInfo.InvariantCulture,
                                             "\n%{0}%{1}\r\n", Comment, _param);

                }
            }
        }

        /// <summary>
        /// The comment is checked first: one containing ping gets 500 and one containing content
        /// gets 2000. Otherwise list-style commands get 20000 and the rest 2000. Example: a list
        /// command with comment ping_list still gets 500.
        /// </summary>
        public int Timeout
        {
            get
            {
                if (Comment.Contains("ping"))
                    return 500;
                if (Comment.Contains("content"))
                    return 2000;
                return ListTimeout ? 20000 : 2000;
            }
        }
    }
}
