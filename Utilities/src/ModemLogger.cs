/*
 * Writes modem log entries through one static trace source to a second per-program file beside the
 * main log. A public method checks its argument and calls TraceInternal, which ensures the folder
 * exists, emits the event and flushes every listener. Unlike Logger, it does not delete an earlier
 * log at startup and never changes listener output options, so every entry carries the timestamp
 * and no call stack.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;

namespace Utilities
{
    public class ModemLogger
    {
        private static TraceSource _source;
        private static readonly LogType _logType;
        private static string _path;

        static ModemLogger()
        {
            _source = new TraceSource("NetModemLogger");
            _logType = LogType.File;

            // The default value Information lets Critical through Information pass; Start and
            // Stop, sent by TraceStart and TraceStop, are blocked by both this switch and the
            // listener filter.
            _source.Switch = new SourceSwitch("sourceSwitch", "Information");
            _source.Listeners.Remove("Default");

            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DRAVIRIX NET\Logs");

            // An entry assembly named App writes to App_modem.log.
            string fileName = Assembly.GetEntryAssembly().GetName().Name + "_modem.log";
            var textWriter = new TextWriterTraceListener(Path.Combine(_path, fileName));
            textWriter.Filter = new EventTypeFilter(SourceLevels.Information);
            textWriter.TraceOutputOptions |= TraceOptions.DateTime;

            _source.Listeners.Add(textWriter);
        }

        private static void TraceInternal(TraceEventType eventType, string message)
        {
            if (_source != null)
            {
                // Only SecurityException is swallowed; I/O or access errors from folder creation
                // or writing reach the caller.
                try
                {
                    // Created on each call because the listener's file lives in this folder and is
                    // opened on first write.
                    if (!Directory.Exists(_path))
                    {
                        Directory.CreateDirectory(_path);
                    }

                    if (_logType == LogType.File)
                    {
                        _source.TraceEvent(eventType, (int)eventType, message);
                        foreach (TraceListener listener in _source.Listeners)
                        {
                            listener.IndentSize = 4;
                            listener.Flush();
                        }
                    }
                }
                catch (SecurityException)
                {
                    // Nothing to do here...
                }
            }
        }

        public static void TraceStart(string message)
        {
            TraceInternal(TraceEventType.Start, message);
        }

        public static void TraceStop(string message)
        {
            TraceInternal(TraceEventType.Stop, message);
        }

        public static void TraceInfo(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            TraceInternal(TraceEventType.Information, message);
        }

        public static void TraceWarning(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            TraceInternal(TraceEventType.Warning, message);
        }

        public static void TraceError(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            TraceInternal(TraceEventType.Error, message);
        }

        public static void TraceError(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");

            // Logs only the exception's Message.
            TraceInternal(TraceEventType.Error, ex.Message);
        }

        public static void TraceCritical(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            TraceInternal(TraceEventType.Critical, message);
        }
    }
}
