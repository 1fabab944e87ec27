/*
 * Defines the command-line switch strings as constants, and AllOptions gathers all five into a
 * read-only list for lookup or enumeration.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public static class CliOptions
    {
        public const string SkipWizard = "--skipWizard";
        public const string Config2Device = "--config2device";
        public const string Device2Config = "--device2config";
        public const string Port = "--port";
        public const string Config = "--config";

        public static readonly IReadOnlyCollection<string> AllOptions =
            new[] { SkipWizard, Config2Device, Device2Config, Port, Config }.ToList().AsReadOnly();
    }
}
