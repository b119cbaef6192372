using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Terminal;

namespace App
{
    /// <summary>
    /// The terminal's screen: what the device sent, appended as it arrives; the command line with
    /// its history and toggles; logging the received bytes to a file, and sending a binary file.
    /// </summary>
    public partial class TerminalView : UserControl
    {
        // What each terminal received, kept while another device's screen is shown (the session
        // holds only the latest chunk).
        private static readonly ConditionalWeakTable<TerminalSession, StringBuilder> Received = new ConditionalWeakTable<TerminalSession, StringBuilder>();

        public TerminalView()
        {
            InitializeComponent();
        }

        private TerminalViewModel Terminal => DataContext as TerminalViewModel;

        private static StringBuilder Keep(TerminalSession session)
        {
            var text = new StringBuilder();
            session.PropertyChanged += (s, e) => { lock (text) text.Append(session.Data); };
            return text;
        }

        private void TerminalChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is TerminalViewModel old)
                old.Session.PropertyChanged -= Append;
            received.Clear();
            if (Terminal == null) return;
            var text = Received.GetValue(Terminal.Session, Keep);
            lock (text)
            {
                received.Text = text.ToString();
                Terminal.Session.PropertyChanged += Append;
            }
        }

        /// <summary>
        /// The session tells of each chunk on the thread that received it.
        /// </summary>
        private void Append(object sender, PropertyChangedEventArgs e)
        {
            var chunk = ((TerminalSession)sender).Data;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                received.AppendText(chunk);
                received.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Sends the command line, with a line end when the terminal asks for one and its escape
        /// sequences (\r, \n, \x1B ...) turned into characters when asked; the command goes to the
        /// top of the history.
        /// </summary>
        private void Send(object sender, RoutedEventArgs e)
        {
            var text = command.Text;
            if (Terminal == null || string.IsNullOrEmpty(text)) return;
            try
            {
                var line = Terminal.IsEscapeSeq ? Regex.Unescape(text) : text;
                Terminal.Send(Terminal.IsEndline ? line + "\r\n" : line);
            }
            catch (ArgumentException ex)
            {
                UIUtilities.ShowErrorMessageBox(ex.Message);
                return;
            }
            Terminal.ClearCommand(text);
            Terminal.LastCommands.Insert(0, text);
            command.Text = text;
        }

        private void RemoveCommand(object sender, RoutedEventArgs e) => Terminal?.ClearCommand(command.Text);

        private void ClearHistory(object sender, RoutedEventArgs e) => Terminal?.ClearCommands();

        /// <summary>
        /// Logs what the terminal receives into a file the user picks; pressed while it logs, stops.
        /// </summary>
        private void Log(object sender, RoutedEventArgs e)
        {
            if (Terminal == null) return;
            if (Terminal.IsLogging)
            {
                Terminal.StopLogging();
                return;
            }
            Terminal.StartLogging(UIUtilities.GetSaveFilePath("terminal.log", string.Empty, string.Empty, string.Empty));
        }

        private void SendFile(object sender, RoutedEventArgs e)
        {
            var file = UIUtilities.OpenFile(string.Empty, string.Empty);
            if (Terminal != null && !string.IsNullOrEmpty(file)) Terminal.LoadBinaryData(file);
        }
    }
}
