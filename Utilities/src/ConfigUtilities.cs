/*
 * Locates and opens XML configuration files through Nini. Each section lives in a file named after
 * the section, except Controllers, which uses the file named after the entry assembly. Both kinds
 * of file sit under a machine-wide folder, with a per-user roaming folder as the fallback. The
 * section overload of CreateConfig picks the path, the path overload creates the file and the
 * section on demand, and CreateConfigFile writes the empty file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Nini.Config;
using LocalResources.Properties;

namespace Utilities
{
    public static class ConfigUtilities
    {
        /// <summary>
        /// Machine-wide root: the common application data folder, then a fixed subfolder, then the
        /// entry assembly name.
        /// </summary>
        public static string AppDataPath =>
            $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}" +
            $"DRAVIRIX NET{Path.DirectorySeparatorChar}{AppName}";

        /// <summary>
        /// Per-user counterpart of AppDataPath, rooted in the roaming application data folder.
        /// </summary>
        public static string AppDataPathLocal =>
             $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}{Path.DirectorySeparatorChar}" +
            $"DRAVIRIX NET{Path.DirectorySeparatorChar}{AppName}";


        public static string AppName => Assembly.GetEntryAssembly().GetName().Name;

        public static string AsmName => Assembly.GetExecutingAssembly().GetName().Name;

        public static string ConfigFileName => $"{AppDataPath}{Path.DirectorySeparatorChar}{AppName}.xml";
        public static string ConfigFileNameLocal => $"{AppDataPathLocal}{Path.DirectorySeparatorChar}{AppName}.xml";

        public static string ConfigAsmFileName(string configSectionName)=> $"{AppDataPath}{Path.DirectorySeparatorChar}" +
            $"{configSectionName}.xml";

        public static string ConfigAsmFileNameLocal(string configSectionName) => $"{AppDataPathLocal}{Path.DirectorySeparatorChar}" +
            $"{configSectionName}.xml";

        public static IConfig CreateConfig(string configSectionName)
        {
            IConfig config = null;
            var fileName = configSectionName == "Controllers" ? ConfigFileName : ConfigAsmFileName(configSectionName);
            var fileNameLocal = configSectionName == "Controllers" ? ConfigFileNameLocal : ConfigAsmFileNameLocal(configSectionName);

            // If the shared file is missing, the code goes straight to the per-user file and
            // creates it if needed; failing there as well is fatal.
            if (!File.Exists(fileName))
            {
                config = CreateConfig(AppDataPathLocal, fileNameLocal, configSectionName);

                if(config != null) return config;

                var ex = new DravirixNetException(Resources.ConfigCreateUnSuccess);
                Logger.TraceError(ex);
                throw ex;
            }

            config = CreateConfig(AppDataPath, fileName, configSectionName);

            // A null result here means access to the shared file was denied, so the per-user copy
            // is tried instead; that attempt can also return null.
            if (config == null)
                config = CreateConfig(AppDataPathLocal, fileNameLocal, configSectionName);


            return config;
        }

        /// <summary>
        /// Returns null only on UnauthorizedAccessException; every other failure is logged and
        /// rethrown, wrapped with the read-failure message.
        /// </summary>
        public static IConfig CreateConfig(string appDataFolder, string configFile, string configSectionName)
        {
            IConfig config = null;

            try
            {
                if (!File.Exists(configFile))
                {
                    CreateConfigFile(appDataFolder, configFile);
                }

                // AutoSave makes Nini write the file back when its settings change.
                var source = new XmlConfigSource(configFile) {AutoSave = true};

                if (source.Configs[configSectionName] == null)
                {
                    source.Configs.Add(configSectionName);
                }

                config = source.Configs[configSectionName];


                Logger.TraceInfo($"{Resources.ConfigReadSuccess} {configFile} - {configSectionName}");
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (Exception e)
            {
                var ex = new DravirixNetException(Resources.ConfigReadUnSuccess, e);
                Logger.TraceError(ex);
                throw ex;
            }

            return config;
        }
        public static void CreateConfigFile(string configDirectoryName, string configFullFilePath)
        {
            if (string.IsNullOrEmpty(configDirectoryName))
                throw new ArgumentNullException(nameof(configDirectoryName));

            if (string.IsNullOrEmpty(configFullFilePath))
                throw new ArgumentNullException(nameof(configFullFilePath));

            try
            {
                // The folder is created first, because saving the empty source into a missing
                // directory would fail.
                if (!Directory.Exists(configDirectoryName))
                    Directory.CreateDirectory(configDirectoryName);

                var result = new XmlConfigSource();

                result.Save(configFullFilePath);
            }
            catch (Exception e)
            {
                throw new DravirixNetException(Resources.ConfigCreateUnSuccess,e);
            }
            
        }


        /// <summary>
        /// Reads every public property of type through reflection and discards the values, so only
        /// the getters' side effects matter; a getter that throws is logged and the remaining
        /// getters still run.
        /// </summary>
        public static void GenerateAllKeys(IConfig instance, Type type)
        {
            var props = type.GetProperties();

            foreach (var p in props)
            {
                try
                {
                    p.GetValue(instance, BindingFlags.Instance, null, null, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                }
            }
        }
    }
}
