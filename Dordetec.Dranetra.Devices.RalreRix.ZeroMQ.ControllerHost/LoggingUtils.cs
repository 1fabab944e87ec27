/*
 * Adjusts the shared logging configuration for one host: the console sink is switched off, the
 * file sink gets fixed formatting and rolling limits, and its file name gets a suffix built from
 * the host name. The suffix is made file-name friendly by percent-escaping the host name and then
 * turning every percent sign into an underscore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Dordetec.Logging.Configuration;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost
{
    public static class LoggingUtils
    {
        private static readonly IReadOnlyDictionary<string, string> forbiddenChars = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>
        {
            {":",  "%3A"},
            {"*",  "%2A"},
            {"?",  "%3F"},
            {@"/", "%2F"}
        });

        private static string SanitizeHostName(string input)
        {
            var buf = new StringBuilder(Uri.EscapeUriString(input));
            foreach (var repl in forbiddenChars)
            {
                buf.Replace(repl.Key, repl.Value);
            }

            // Literal underscores are escaped before percent signs become underscores, so they
            // can't be confused; for example "a:b_c" becomes "a%3Ab%5Fc" and then "a_3Ab_5Fc".
            buf.Replace("_", "%5F");
            buf.Replace("%", "_");
            return buf.ToString();
        }

        public static void ConfigureLogging(string hostName)
        {
            var cfg = LoggingConfigLoader.Config;
            cfg.ConsoleSink.Enabled = false;

            cfg.FileSink.TextFormatter.FullInfo = false;
            cfg.FileSink.TextFormatter.VerbosityThreshold = Logging.Interfaces.EventLevel.Informational;
            cfg.FileSink.RollSizeKB = 10240;
            cfg.FileSink.MaxArchivedFiles = 5;
            cfg.FileSink.TextFormatter.DateTimeFormat = "o";

            // GetDirectoryName can give null, and the empty fallback keeps Path.Combine working;
            // logs/app.log with host "a:b" becomes logs/app_a_3Ab.txt.
            var dir = Path.GetDirectoryName(cfg.FileSink.FileName) ?? string.Empty;
            var filename = Path.GetFileNameWithoutExtension(cfg.FileSink.FileName);
            cfg.FileSink.FileName = Path.Combine(dir, filename + "_" + SanitizeHostName(hostName) + ".txt");
        }
    }
}
