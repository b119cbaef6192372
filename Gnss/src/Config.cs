/*
 * A lazily created singleton over a Nini config section named after this assembly, exposing
 * receiver start and stop commands and offset and magnitude limits. Each getter first checks,
 * ignoring case, whether its key exists. If the key is missing, the getter writes the built-in
 * default through the setter and then reads the value back, so the first read of a missing key
 * adds it to the section. Setters write straight into Configuration.
 */
using System;
using System.Linq;
using System.Globalization;

using Nini.Config;

using Utilities;

namespace Gnss
{
    internal class Config
    {
        private const string StringArraySeparator = "|\r\n";
        private const string KeyAutoStartCommand = "AutoStartCommand";
        private const string DefaultAutoStartCommand = "";

        private const string KeyAutoStopCommand = "AutoStopCommand";
        private const string DefaultAutoStopCommand = "";

        private const string KeyOffsetMin = "OffsetMin";
        /// <summary>
        /// Defaults are offsets -10 to 10, strong offsets -7 to 7 and magnitude 997.5 to 1000;
        /// getters store them only when a key is missing.
        /// </summary>
        private const float DefaultOffsetMin = -10.0f;

        private const string KeyOffsetMax = "OffsetMax";
        private const float DefaultOffsetMax = 10.0f;

        private const string KeyOffsetStrongMin = "OffsetStrongMin";
        private const float DefaultOffsetStrongMin = -7.0f;

        private const string KeyOffsetStrongMax = "OffsetStrongMax";
        private const float DefaultOffsetStrongMax = 7.0f;

        private const string KeyMagnitudeMin = "MagnitudeMin";
        private const float DefaultMagnitudeMin = 997.5f;

        private const string KeyMagnitudeMax = "MagnitudeMax";
        private const float DefaultMagnitudeMax = 1000.0f;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even when several threads
        /// ask for it first.
        /// </summary>
        private static readonly Lazy<Config> lazy = new Lazy<Config>(() => new Config());

        public static Config Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private Config()
        {
            // The section from ConfigUtilities.CreateConfig is the store that every property reads
            // and writes.
            Configuration = ConfigUtilities.CreateConfig(ConfigSectionName);
        }

        public IConfig Configuration { get; private set; }

        /// <summary>
        /// The section name comes from the assembly, so renaming the assembly points the settings
        /// at a different section.
        /// </summary>
        private static string ConfigSectionName
        {
            get
            {
                return typeof(Config).Assembly.GetName().Name;
            }
        }

        /// <summary>
        /// Scans all keys and compares lower-cased forms in the current culture, so "offsetmin"
        /// matches OffsetMin; each property read does this linear search.
        /// </summary>
        private bool KeyExists(string keyName)
        {
            return Configuration.GetKeys().Any(key => 
                key.ToLower(CultureInfo.CurrentCulture) == keyName.ToLower(CultureInfo.CurrentCulture));
        }

        #region properties

        public string AutoStartCommand
        {
            get 
            {
                // Writing the default before reading ensures GetString always finds the key.
                if (!KeyExists(KeyAutoStartCommand))
                {
                    AutoStartCommand = DefaultAutoStartCommand;
                }
                return Configuration.GetString(KeyAutoStartCommand);
            }
            set 
            {
                Configuration.Set(KeyAutoStartCommand, value);
            }
        }

        public string AutoStopCommand
        {
            get
            {
                if (!KeyExists(KeyAutoStopCommand))
                {
                    AutoStopCommand = DefaultAutoStopCommand;
                }
                return Configuration.GetString(KeyAutoStopCommand);
            }
            set
            {
                Configuration.Set(KeyAutoStopCommand, value);
            }
        }

        /// <summary>
        /// OffsetMin and OffsetMax are stored and read independently, and nothing here checks that
        /// the minimum stays below the maximum.
        /// </summary>
        public float OffsetMin
        {
            get
            {
                if (!KeyExists(KeyOffsetMin))
                {
                    OffsetMin = DefaultOffsetMin;
                }
                return Configuration.GetFloat(KeyOffsetMin);
            }
            set { Configuration.Set(KeyOffsetMin, value); }
        }

        public float OffsetMax
        {
            get
            {
                if (!KeyExists(KeyOffsetMax))
                {
                    OffsetMax = DefaultOffsetMax;
                }
                return Configuration.GetFloat(KeyOffsetMax);
            }
            set { Configuration.Set(KeyOffsetMax, value); }
        }

        /// <summary>
        /// The strong limits are a narrower pair whose defaults lie inside the plain offset range,
        /// kept under separate keys.
        /// </summary>
        public float OffsetStrongMin
        {
            get
            {
                if (!KeyExists(KeyOffsetStrongMin))
                {
                    OffsetStrongMin = DefaultOffsetStrongMin;
                }
                return Configuration.GetFloat(KeyOffsetStrongMin);
            }
            set { Configuration.Set(KeyOffsetStrongMin, value); }
        }

        public float OffsetStrongMax
        {
            get
            {
                if (!KeyExists(KeyOffsetStrongMax))
                {
                    OffsetStrongMax = DefaultOffsetStrongMax;
                }
                return Configuration.GetFloat(KeyOffsetStrongMax);
            }
            set { Configuration.Set(KeyOffsetStrongMax, value); }
        }

        public float MagnitudeMin
        {
            get
            {
                if (!KeyExists(KeyMagnitudeMin))
                {
                    MagnitudeMin = DefaultMagnitudeMin;
                }
                return Configuration.GetFloat(KeyMagnitudeMin);
            }
            set { Configuration.Set(KeyMagnitudeMin, value); }
        }

        public float MagnitudeMax
        {
            get
            {
                if (!KeyExists(KeyMagnitudeMax))
                {
                    MagnitudeMax = DefaultMagnitudeMax;
                }
                return Configuration.GetFloat(KeyMagnitudeMax);
            }
            set { Configuration.Set(KeyMagnitudeMax, value); }
        }
        #endregion
    }
}
