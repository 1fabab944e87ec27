/*
 * Checks that the logging config read by TestConfig.Load decides what Logger writes to the console
 * and to a file. Console entries pass by level and by per-sender filters, the file sink takes
 * every level and rolls by size while keeping a set number of archives, and edits to the loaded
 * config reach a logger made before the load. Each test stores its fresh temporary directory in
 * the field so Dispose can delete it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dordetec.Logging;
using Dordetec.Logging.Interfaces;
using Xunit;

namespace Logging.Tests
{
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// Set through the out parameter of TestConfig.Load; it stays null in a test that never
        /// loads, and Directory.Exists returns false for null, so Dispose then does nothing.
        /// </summary>
        private string directory;

        public void Dispose()
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        [Fact]
        public void ConfigFileDrivesConsoleAndFile()
        {
            TestConfig.Load(out directory);

            var console = TestConfig.CaptureConsole(() =>
            {
                new Logger("Host").Info("below the console level");
                new Logger("Dordetec.Hubs.Chat").Warning("at the console level");
                new Logger("Noisy.Part").Warning("below the filter of Noisy");
                new Logger("Noisy.Part").Error("at the filter of Noisy");
                new Logger("Chatty").Verbose("allowed by the filter of Chatty");
            });

            // Host's Info and Noisy.Part's Warning must be missing, while Chatty's Verbose passes;
            // the sender Dordetec.Hubs.Chat is expected as "Chat" but Noisy.Part keeps its full
            // name.
            Assert.Equal(new[]
            {
                "WARNING Chat: at the console level",
                "ERROR Noisy.Part: at the filter of Noisy",
                "VERBOSE Chatty: allowed by the filter of Chatty"
            }, console);

            // The file sink passes every level; its name comes from an environment variable and
            // its directory does not exist before.
            var file = TestConfig.ReadLines(Path.Combine(directory, "logs", "test.txt"));
            // All five calls reach the file, including the two the console dropped.
            Assert.Equal(5, file.Length);
            // File lines start with a time of day and spell the level out in full, unlike the
            // upper-case console form.
            Assert.Matches(@"^\d\d:\d\d:\d\d Informational Host: below the console level$", file[0]);
            Assert.EndsWith(" Verbose Chatty: allowed by the filter of Chatty", file[4]);
        }

        [Fact]
        public void FileRollsBySizeAndKeepsTheNewestArchives()
        {
            // Worked numbers: 60 lines at 9 per file make 6 full files and 6 lines left in the
            // live file; keeping two archives leaves 2 × 9 + 6 = 24 entries, numbers 36 to 59.
            TestConfig.Load(out directory);
            var logger = new Logger("Roller");

            // About 120 bytes a line, so a 1 KB file holds 9 lines and 60 lines roll 6 times.
            for (var i = 0; i < 60; i++)
                logger.Info($"entry {i:D3} " + new string('x', 80));

            var files = Directory.GetFiles(Path.Combine(directory, "logs"));
            var archives = files.Where(f => Path.GetFileName(f) != "test.txt").ToList();
            Assert.Equal(2, archives.Count);
            // An archive is named from the base name plus a timestamp with '-' between time parts
            // and an optional numeric suffix before the extension.
            Assert.All(archives, a => Assert.Matches(@"^test\.\d{4}-\d\d-\d\dT\d\d-\d\d-\d\d(\.\d+)?\.txt$", Path.GetFileName(a)));
            // An archive holds at least 1 KB but less than one more line on top of that, so
            // rolling happens once a write takes the file past the limit.
            Assert.All(archives, a => Assert.InRange(new FileInfo(a).Length, 1024, 1200));

            // What is left is the newest entries without a gap: the live file and the two latest archives.
            var kept = files.SelectMany(TestConfig.ReadLines)
                .Select(l => int.Parse(Regex.Match(l, @"entry (\d+)").Groups[1].Value))
                .OrderBy(n => n)
                .ToList();
            Assert.Equal(59, kept.Last());
            // Comparing with a range that starts at the smallest kept number proves the kept
            // entries have no gap.
            Assert.Equal(Enumerable.Range(kept.First(), kept.Count), kept);
            Assert.Equal(2 * 9 + 6, kept.Count);
        }

        [Fact]
        public void LoadedConfigCanBeEditedBeforeTheFirstWrite()
        {
            // As the Host does: its logger exists before it edits the loaded section.
            var logger = new Logger("Host");
            // The logger already exists here, so the test passes only if the edits below reach a
            // logger built before the load.
            var config = TestConfig.Load(out directory);

            config.ConsoleSink.Enabled = false;
            // Raising the formatter threshold to Informational keeps the Verbose entry out of the
            // file, leaving only the Warning.
            config.FileSink.TextFormatter.VerbosityThreshold = EventLevel.Informational;
            // Assert.Single below proves the edited file name receives exactly one line.
            config.FileSink.FileName = Path.Combine(directory, "edited.txt");

            var console = TestConfig.CaptureConsole(() =>
            {
                logger.Verbose("below the formatter threshold");
                logger.Warning("written");
            });

            Assert.Empty(console);
            var file = TestConfig.ReadLines(Path.Combine(directory, "edited.txt"));
            Assert.EndsWith(" Warning Host: written", Assert.Single(file));
        }
    }
}
