/*
 * Holds the application's persistent settings as a lazily created singleton over a Nini
 * configuration section named after this assembly. Every property follows one pattern. The getter
 * checks KeyExists, and if the key is absent it assigns the default through the property's own
 * setter. It then reads the stored value back with the matching typed getter, so the first read
 * both records the default and returns it. List settings are kept as XML strings through
 * XmlUtilities and deserialised again on each read, so changing a returned list alters nothing
 * until it is assigned back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Controllers.Connections;
using Nini.Config;
using Utilities;

namespace Controllers
{
    public sealed class Config
    {
        /// <summary>
        /// Default terminal command history: one entry, "%%".
        /// </summary>
        private readonly List<string> DefaultLastTerminalCommands = new List<string>{"%%"};
        /// <summary>
        /// No saved TCP connections by default.
        /// </summary>
        private readonly List<TcpPort> DefaultLastTcpConnections = new List<TcpPort>();

        /// <summary>
        /// Both file dialogs start in the user's Personal (documents) folder until a path is
        /// stored.
        /// </summary>
        private readonly string DefaultLastPathLogFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private readonly string DefaultLastPathScriptFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Key names are the literal strings stored in the section; renaming one orphans the values
        /// saved under the old name, and the getter then writes the default again.
        /// </summary>
        private const string KeyLastPathLogFile = "LastPathLogFile";
        private const string KeyLastPathScriptFile = "LastPathScriptFile";


        private const string KeyTerminalIsEscapeSeq = "TerminalIsEscapeSeq";
        /// <summary>
        /// Not initialised, so the default is false.
        /// </summary>
        private readonly bool DefaultTerminalIsEscapeSeq;

        private const string KeyTerminalIsEndline = "TerminalIsEndline";
        private readonly bool DefaultTerminalIsEndline = true;

        /// <summary>
        /// Readonly fields rather than constants, but used as key names like the constants around
        /// them.
        /// </summary>
        private readonly string KeyLastTerminalCommands = "LastTerminalCommands";
        private readonly string KeyLastTcpConnections = "LastTcpConnections";
        private const string KeyOptionsCount = "OptionsCount";
        private const int DefaultOptionsCount = 300;

        private const string KeyFirstStart = "FirstStart";
        private const bool DefaultFirstStart = true;

        private const string KeyFwUri = "FwUri";
        /// <summary>
        /// Default firmware service address, stored into the section on the first read of FwUri.
        /// </summary>
        private readonly string DefaultFwUri = "http://dravirix.com/cgi-bin/jgnss/cgi";
        // Options (OAF) web service; the default is the namespace its contract names.
        private const string KeyOafUri = "OafUri";
        private readonly string DefaultOafUri = "http://dravirix.com/services/OAFService";
        //window size

        private const string KeyWindowSizeInitialized = "WindowSizeInitialized";
        /// <summary>
        /// The names ending in Default below hold default values, not keys: 800 by 600, not full
        /// screen, not yet initialised.
        /// </summary>
        private const bool KeyWindowSizeInitializedDefault = false;
        private const string KeyWindowSizeWidth = "WindowSizeWidth";
        private const int KeyWindowSizeWidthDefault = 800;
        private const string KeyWindowSizeHeight = "WindowSizeHeight";
        private const int KeyWindowSizeHeightDefault = 600;
        private const string KeyWindowFullScreen = "WindowSizeFullScreen";
        private const bool KeyWindowFullScreenDefault = false;

        //Omega
        private const string KeyOmegaBltBlock = "OmegaBltBlock";
        private const int KeyOmegaBltBlockDefault = 1024;

        //Calibrations test
        private const string KeyCalibTestFolder = "CalibTestFolder";

        // The real-time logging program; by default RealTimeLogger in ExecutableDirectoryName.
        private const string KeyRealTimeLoggerPath = "RealTimeLoggerPath";

        //hidden "Development" functions
        private const string KeyDevelopment = "Development";
        private const bool DefaultDevelopment = false;

        #region Singleton

        /// <summary>
        /// Lazy&lt;T&gt; with no mode given is thread-safe, so concurrent first calls to Instance
        /// still build one Config and one configuration section.
        /// </summary>
        static readonly Lazy<Config> lazy = new Lazy<Config>(()=> new Config());

        public static Config Instance
        {
            get {
                return lazy.Value;
            }
        }

        private Config()
        {
            // The section must exist before any property is read, since every getter and setter
            // goes through Configuration.
            Configuration = ConfigUtilities.CreateConfig(ConfigSectionName);
        }

        #endregion

        public IConfig Configuration { private set; get; }

        /// <summary>
        /// The assembly's simple name, without version or culture.
        /// </summary>
        static string ConfigSectionName
        {
            get { return typeof (Config).Assembly.GetName().Name; }
        }

        public string LastPathLogFile
        {
            get
            {
                // Writing the default first means the GetString below finds the key, and the
                // default is kept in the section from then on.
                if (!KeyExists(KeyLastPathLogFile))
                {
                    LastPathLogFile = DefaultLastPathLogFile;
                }
                // The default is applied only when the key is missing, not when its stored value
                // is empty.
                return Configuration.GetString(KeyLastPathLogFile);
            }
            set { Configuration.Set(KeyLastPathLogFile, value); }
        }

        public string LastPathScriptFile
        {
            get
            {
                if (!KeyExists(KeyLastPathScriptFile))
                {
                    LastPathScriptFile = DefaultLastPathScriptFile;
                }
                return Configuration.GetString(KeyLastPathScriptFile);
            }
            set { Configuration.Set(KeyLastPathScriptFile, value); }
        }

        public bool TerminalIsEscapeSeq
        {
            get
            {
                if (!KeyExists(KeyTerminalIsEscapeSeq))
                {
                    TerminalIsEscapeSeq = DefaultTerminalIsEscapeSeq;
                }
                return Configuration.GetBoolean(KeyTerminalIsEscapeSeq);
            }
            set { Configuration.Set(KeyTerminalIsEscapeSeq, value); }
        }

        public bool TerminalIsEndline
        {
            get
            {
                if (!KeyExists(KeyTerminalIsEndline))
                {
                    TerminalIsEndline = DefaultTerminalIsEndline;
                }
                return Configuration.GetBoolean(KeyTerminalIsEndline);
            }
            set { Configuration.Set(KeyTerminalIsEndline, value); }
        }

        public List<string> LastTerminalCommands
        {
            get
            {
                if (!KeyExists(KeyLastTerminalCommands))
                {
                    LastTerminalCommands = DefaultLastTerminalCommands;
                }
                // The as cast turns any object that is not a List<string> into null, so callers
                // may receive null.
                return XmlUtilities.GetObjectFromXml(typeof (List<string>), Configuration.GetString(KeyLastTerminalCommands)) as List<string>;
            }
            // The whole list is serialised to one XML string under a single key.
            set { Configuration.Set(KeyLastTerminalCommands, XmlUtilities.ObjectToXml(typeof (List<string>), value)); }
        }

        public List<TcpPort> LastTcpConnections
        {
            get
            {
                if (!KeyExists(KeyLastTcpConnections))
                {
                    // The default list is serialised, not stored by reference, so later edits to a
                    // returned list never reach DefaultLastTcpConnections.
                    LastTcpConnections = DefaultLastTcpConnections;
                }
                // Only a missing key falls back to the default; stored XML is deserialised with no
                // further fallback.
                return XmlUtilities.GetObjectFromXml(typeof(List<TcpPort>), Configuration.GetString(KeyLastTcpConnections)) as List<TcpPort>;
            }
            set { Configuration.Set(KeyLastTcpConnections, XmlUtilities.ObjectToXml(typeof(List<TcpPort>), value)); }
        }

        public bool KeyExists(string keyName)
        {
            // Key names match case-insensitively under the current culture; each call enumerates
            // every key, so each getter costs a scan of the section.
            return Configuration.GetKeys().Any(key => key.ToLower(CultureInfo.CurrentCulture) == keyName.ToLower(CultureInfo.CurrentCulture));
        }

        public int OptionsCount
        {
            get
            {
                if (!KeyExists(KeyOptionsCount))
                {
                    OptionsCount = DefaultOptionsCount;
                }
                return Configuration.GetInt(KeyOptionsCount);
            }
            set { Configuration.Set(KeyOptionsCount, value); }
        }

        public bool FirstStart
        {
            get
            {
                if (!KeyExists(KeyFirstStart))
                {
                    // Defaults to true, so a fresh configuration reports a first start until
                    // something sets it to false.
                    FirstStart = DefaultFirstStart;
                }
                return Configuration.GetBoolean(KeyFirstStart);
            }
            set { Configuration.Set(KeyFirstStart, value); }
        }

        public string FwUri
        {
            get
            {
                if (!KeyExists(KeyFwUri))
                {
                    FwUri = DefaultFwUri;
                }
                return Configuration.GetString(KeyFwUri);
            }
            set { Configuration.Set(KeyFwUri, value); }
        }

        public string OafUri
        {
            get
            {
                if (!KeyExists(KeyOafUri))
                {
                    OafUri = DefaultOafUri;
                }
                return Configuration.GetString(KeyOafUri);
            }
            set { Configuration.Set(KeyOafUri, value); }
        }

        //window size
        public bool WindowSizeInitialized
        {
            get
            {
                if (!KeyExists(KeyWindowSizeInitialized))
                {
                    WindowSizeInitialized = KeyWindowSizeInitializedDefault;
                }
                return Configuration.GetBoolean(KeyWindowSizeInitialized);
            }
            set { Configuration.Set(KeyWindowSizeInitialized, value); }
        }

        public int WindowSizeWidth
        {
            get
            {
                if (!KeyExists(KeyWindowSizeWidth))
                {
                    WindowSizeWidth = KeyWindowSizeWidthDefault;
                }
                return Configuration.GetInt(KeyWindowSizeWidth);
            }
            set { Configuration.Set(KeyWindowSizeWidth, value); }
        }

        public int WindowSizeHeight
        {
            get
            {
                if (!KeyExists(KeyWindowSizeHeight))
                {
                    WindowSizeHeight = KeyWindowSizeHeightDefault;
                }
                return Configuration.GetInt(KeyWindowSizeHeight);
            }
            set { Configuration.Set(KeyWindowSizeHeight, value); }
        }

        public bool WindowSizeFullScreen
        {
            get
            {
                if (!KeyExists(KeyWindowFullScreen))
                {
                    WindowSizeFullScreen = KeyWindowFullScreenDefault;
                }
                return Configuration.GetBoolean(KeyWindowFullScreen);
            }
            // The full-screen flag is stored under WindowSizeFullScreen, while its constant is
            // named KeyWindowFullScreen.
            set { Configuration.Set(KeyWindowFullScreen, value); }
        }

        //Omega
        public int OmegaBltBlock
        {
            get
            {
                if (!KeyExists(KeyOmegaBltBlock))
                {
                    // Default block size 1024, stored on first read like the other settings.
                    OmegaBltBlock = KeyOmegaBltBlockDefault;
                }
                return Configuration.GetInt(KeyOmegaBltBlock);
            }
            set { Configuration.Set(KeyOmegaBltBlock, value); }
        }

        public static string ExecutableDirectoryName
        {
            // A relative path, Resources then Exec joined with the platform separator, resolved
            // against the current directory when used for file access.
            get { return Path.Combine("Resources", "Exec"); }
        }

        public string RealTimeLoggerPath
        {
            get
            {
                if (!KeyExists(KeyRealTimeLoggerPath))
                {
                    // The default is the RealTimeLogger name under ExecutableDirectoryName, for
                    // example Resources\Exec\RealTimeLogger on Windows, with no file extension
                    // added.
                    RealTimeLoggerPath = Path.Combine(ExecutableDirectoryName, Constants.RealTimeLogger);
                }
                return Configuration.GetString(KeyRealTimeLoggerPath);
            }
            set { Configuration.Set(KeyRealTimeLoggerPath, value); }
        }

        public string CalibTestFolder
        {
            get
            {
                if (!KeyExists(KeyCalibTestFolder))
                {
                    // The default is the DRAVIRIX NET folder under the user's application data,
                    // the same folder whose Logs subfolder CommandReplyFileLogger writes into.
                    CalibTestFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DRAVIRIX NET");
                }
                return Configuration.GetString(KeyCalibTestFolder);
            }
            set { Configuration.Set(KeyCalibTestFolder, value); }
        }

        public bool Development
        {
            get
            {
                if (!KeyExists(KeyDevelopment))
                {
                    // Off unless set, which keeps development functions hidden by default.
                    Development = DefaultDevelopment;
                }
                return Configuration.GetBoolean(KeyDevelopment);
            }
            set { Configuration.Set(KeyDevelopment, value); }
        }

    }
}
