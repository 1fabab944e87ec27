using System;
using System.Configuration;
using System.IO;
using Dordetec.Logging.Configuration;
using Xunit;

// The logger's sinks and LoggingConfigLoader are per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Logging.Tests
{
    internal static class TestConfig
    {
        /// <summary>
        /// Reads loggingConfig afresh from the test config file (App.config, found as
        /// testhost.dll.config), with the file sink writing under a new directory, and returns it.
        /// </summary>
        public static LoggingConfig Load(out string directory)
        {
            directory = Path.Combine(Path.GetTempPath(), "logging-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LOGGING_TEST_DIR", directory);

            ConfigurationManager.RefreshSection(LoggingConfigLoader.SectionName);
            LoggingConfigLoader.Reload();
            return LoggingConfigLoader.Config;
        }

        public static string[] ReadLines(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] CaptureConsole(Action write)
        {
            var console = new StringWriter();
            var original = Console.Out;
            Console.SetOut(console);
            try
            {
                write();
            }
            finally
            {
                Console.SetOut(original);
            }
            return console.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
