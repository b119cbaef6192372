/*
 * Writes a modem command and reply transcript to a new text file under the user's application-data
 * folder. Each command that arrives through the inherited observer path is written with an "In: "
 * prefix. Each reply is written as received, and every write is flushed. Ending or failing the
 * observed command stream closes the file, and Dispose also releases the writer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Utilities;

namespace Controllers
{
    public class CommandReplyFileLogger: CommandObserverReplyConsumer
    {
        private string _command;
        private string _reply;
        private readonly TextWriter _logFile;
        private bool _disposed;
        
        public CommandReplyFileLogger()
        {
            const string logPath = @"DRAVIRIX NET\Logs";
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), logPath);
            // The name is unique to the millisecond, so two modems connected in the same second do
            // not open one file (the second open failed, and that connection with it).
            var fileName = Assembly.GetEntryAssembly().GetName().Name + "_modem_" + DateTime.Now.ToString("yy_MM_dd__H_mm_ss_fff") + ".log";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // CreateText replaces any existing file of that name; the writer stays open for the
            // object's lifetime unless closed or disposed.
            _logFile = File.CreateText(Path.Combine(directory, fileName));
        }
        
        public override string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                // No line break is added, so the command runs straight into the reply unless the
                // text carries its own line ends.
                WriteFile(string.Format(CultureInfo.InvariantCulture, "In: {0}", value));
            }
        }

        public override string Reply
        {
            get { return _reply; }
            set
            {
                _reply = value;
                WriteFile(value);
            }
        }

        public void WriteFile(string data)
        {
            // Failures are traced instead of thrown, so writes after OnError or OnCompleted has
            // closed the file only produce a trace entry.
            try
            {
                _logFile.Write(data);
                _logFile.Flush();
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
        }

        public override void OnError(Exception error)
        {
            _logFile.Close();
        }

        public override void OnCompleted()
        {
            _logFile.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes a second Dispose do nothing; the finalizer path skips the managed
            // writer.
            if (_disposed)
            {
                return;
            }
            if (disposing && _logFile != null)
            {
                _logFile.Dispose();
            }
            _disposed = true;
        }

        ~CommandReplyFileLogger()
        {
            Dispose(false);
        }
    }
}
