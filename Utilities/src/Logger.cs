/*
 * Writes log entries through one static trace source to a per-program file in a fixed subfolder of
 * the roaming application-data folder. The static constructor runs once before first use: it
 * builds the source, deletes the previous log so each run starts fresh, and attaches a text-file
 * listener. Each public method checks its argument, adjusts listener output options, then calls
 * TraceInternal, which ensures the folder exists, emits the event and flushes every listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;

namespace Utilities
{
    public class Logger
    {
        private static TraceSource _source;
        private static readonly LogType _logType;
        private static string _path;

        static Logger()
        {
            _source = new TraceSource("NetView_Modem Logger");
            _logType = LogType.File;

            // The source passes every level; the real narrowing happens in the file listener's
            // filter below.
            _source.Switch = new SourceSwitch("sourceSwitch", "All")
            {
                Level = SourceLevels.All
            };
            _source.Listeners.Remove("Default");

            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DRAVIRIX NET\Logs");

            string fileName = Assembly.GetEntryAssembly().GetName().Name + ".log";
            string file = Path.Combine(_path, fileName);

            // Deleting here keeps only the current run's entries; a locked or protected file is
            // reported through TraceError instead of stopping startup.
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    TraceError(ex);
                }
            }
            var textWriter = new TextWriterTraceListener(file);
            // SourceLevels.Information passes Critical, Error, Warning and Information only, so
            // Start and Stop events from TraceStart and TraceStop are dropped by this listener.
            textWriter.Filter = new EventTypeFilter(SourceLevels.Information);
            textWriter.TraceOutputOptions |= TraceOptions.DateTime;

            _source.Listeners.Add(textWriter);
        }

        private static void TraceInternal(TraceEventType eventType, string message)
        {
            if(_source != null)
            {
                try
                {
                    // The folder is ensured on every call so the listener can create its file on
                    // first write even if the folder was removed.
                    if(!Directory.Exists(_path))
                    {
                        Directory.CreateDirectory(_path);
                    }

                    if(_logType == LogType.File)
                    {
                        _source.TraceEvent(eventType, (int) eventType, message);
                        // Flushing after each event puts the entry on disk at once instead of
                        // leaving it in the writer's buffer.
                        foreach(TraceListener listener in _source.Listeners)
                        {
                            listener.IndentSize = 4;
                            listener.Flush();
                        }
                    }
                }
                catch(SecurityException)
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

            foreach(TraceListener listener in _source.Listeners)
            {
                // Assigns rather than ORs, so this clears the Callstack flag that warning, error
                // and critical calls add; an information entry carries only the timestamp.
                listener.TraceOutputOptions = TraceOptions.DateTime;
            }

            TraceInternal(TraceEventType.Information, message);
        }

        public static void TraceWarning(string message)
        {
            if(string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            foreach(TraceListener listener in _source.Listeners)
            {
                // The Callstack flag stays set on the listeners until the next TraceInfo call
                // resets the options.
                listener.TraceOutputOptions |= TraceOptions.Callstack;
            }

            TraceInternal(TraceEventType.Warning, message);
        }

        public static void TraceError(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            foreach (TraceListener listener in _source.Listeners)
            {
                listener.TraceOutputOptions |= TraceOptions.Callstack;
            }

            TraceInternal(TraceEventType.Error, message);
        }

        public static void TraceError(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");

            foreach (TraceListener listener in _source.Listeners)
            {
                listener.TraceOutputOptions |= TraceOptions.Callstack;
            }

            // Only the exception's Message is logged; its type and stack trace are not.
            TraceInternal(TraceEventType.Error, ex.Message);
        }

        public static void TraceCritical(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(message);

            foreach (TraceListener listener in _source.Listeners)
            {
                listener.TraceOutputOptions |= TraceOptions.Callstack;
            }

            TraceInternal(TraceEventType.Critical, message);
        }
    }
}
