/*
 * Loads the "loggingConfig" section on first read of Config, from the application's own
 * configuration file or from a path given to LoadConfigFile. The mapped path stays in shared
 * static state, so later Reload calls read the same file. If the section is absent, a
 * LoggingConfig with default values is used instead.
 */
using Dordetec.Logging.Interfaces;
using System;
using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    public static class LoggingConfigLoader
    {
        static private readonly ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();

        public const string SectionName = "loggingConfig";

        static LoggingConfig config;
        public static LoggingConfig Config
        {
            get
            {
                if (config == null)
                    Reload();

                return config;
            }
            private set
            {
                config = value;
            }
        }

        public static void LoadConfigFile(string path)
        {
            fileMap.ExeConfigFilename = path;
            Reload();
        }
                
        /// <summary>
        /// A failure is written to the console and to Trace, with the messages of every inner
        /// exception joined by newlines; if a config was loaded earlier, it stays in place, since
        /// only a null config is replaced by defaults.
        /// </summary>
        public static void Reload()
        {
            // try to load config
            try
            {
                // if no config file was explicitly provided...
                if (string.IsNullOrEmpty(fileMap.ExeConfigFilename))
                    Config = (LoggingConfig)ConfigurationManager.GetSection(SectionName);
                else
                {
                    // OpenMappedExeConfiguration reads the file at the mapped path instead of the
                    // running program's own configuration file.
                    var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                    Config = (LoggingConfig)configuration.GetSection(SectionName);
                }

                var connectionString = ConfigurationManager.ConnectionStrings[""];
            }
            catch (Exception ex)
            {
                var msg = "Loading LoggingConfig failed: " + ex.GetFlatMessage("\n");

                System.Console.WriteLine(msg);
                System.Diagnostics.Trace.WriteLine(msg);                       
            }

            // load default config if not found
            if (config == null)
                Config = new LoggingConfig();
        }
    }
}
