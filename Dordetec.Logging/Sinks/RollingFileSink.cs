/*
 * Appends each formatted entry to one file and, before a write, archives the file and opens a new
 * one when it has reached its size limit or its time slot has passed. fileStart marks the start of
 * the current slot and, after construction, is changed only by Roll. In async mode a single
 * background task drains the queue in order, so only that task calls WriteNow; in sync mode it
 * runs on the caller's thread, which Logger holds under its lock.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dordetec.Logging.Configuration;
using Dordetec.Logging.Interfaces;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks;

namespace Dordetec.Logging.Sinks
{
    /// <summary>
    /// Writes formatted entries to a file that rolls by size and by interval as FileSinkConfig says.
    /// A rolled file is archived beside it as "name.{timestamp}.ext" (with ".n" before ".ext" when
    /// that name is taken and FileExistsBehavior is Increment), and only the newest
    /// MaxArchivedFiles archives are kept. With IsAsync the entries are written on a background task
    /// in the order they came.
    /// </summary>
    public class RollingFileSink : IDisposable
    {
        /// <summary>
        /// UTF-8 without a byte order mark, so appending to an existing file never puts a mark in
        /// the middle of it.
        /// </summary>
        private static readonly Encoding encoding = new UTF8Encoding(false);

        private readonly FileSinkConfig config;
        private readonly IEventTextFormatter formatter;
        private readonly string path;
        private readonly BlockingCollection<EventEntry> queue;
        private readonly Task worker;
        private StreamWriter writer;
        private DateTime fileStart;

        public RollingFileSink(FileSinkConfig config, IEventTextFormatter formatter)
        {
            this.config = config;
            this.formatter = formatter;

            var fileName = config.ExpandFileNameVariables ? Environment.ExpandEnvironmentVariables(config.FileName) : config.FileName;
            path = Path.GetFullPath(fileName);

            if (config.CreateDirectory)
                Directory.CreateDirectory(Path.GetDirectoryName(path));

            // An existing file keeps its creation time as the slot start, so an interval counts
            // from when the file was first made, not from when this sink started.
            fileStart = File.Exists(path) ? File.GetCreationTime(path) : DateTime.Now;
            Open();

            if (config.IsAsync)
            {
                queue = new BlockingCollection<EventEntry>();
                worker = Task.Factory.StartNew(() =>
                {
                    foreach (var entry in queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            WriteNow(entry);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Log sink file failed: " + e.GetFlatMessage("\n"));
                        }
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        public void Write(EventEntry entry)
        {
            if (queue != null)
                queue.Add(entry);
            else
                WriteNow(entry);
        }

        private void WriteNow(EventEntry entry)
        {
            var text = LogSinks.Format(formatter, entry);
            if (text.Length == 0)
                return;

            var now = DateTime.Now;
            // Checked before writing and only for a non-empty file, so a file never rolls while
            // empty, and the entry that crosses the limit stays in the old file: with RollSizeKB 1
            // and a 1000-byte file, a 200-byte entry is written (1200 bytes) and the roll happens
            // at the next write.
            if (writer.BaseStream.Length > 0 && (IsFull() || now >= NextRoll()))
                Roll(now);

            writer.Write(text);
        }

        private bool IsFull()
        {
            // Multiplying by 1024L keeps the product a long; zero or less means no size limit.
            return config.RollSizeKB > 0 && writer.BaseStream.Length >= config.RollSizeKB * 1024L;
        }

        private DateTime NextRoll()
        {
            switch (config.RollInterval)
            {
                case RollInterval.Minute: return fileStart.AddMinutes(1);
                case RollInterval.Hour: return fileStart.AddHours(1);
                case RollInterval.Day: return fileStart.AddDays(1);
                case RollInterval.Week: return fileStart.AddDays(7);
                case RollInterval.Month: return fileStart.AddMonths(1);
                case RollInterval.Year: return fileStart.AddYears(1);
                // Rolls at the first midnight after the slot start: a file started at 23:10 rolls
                // on the first write after 00:00.
                case RollInterval.Midnight: return fileStart.Date.AddDays(1);
                default: return DateTime.MaxValue;
            }
        }

        private void Open()
        {
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            writer = new StreamWriter(stream, encoding) { AutoFlush = true };
        }

        private void Roll(DateTime now)
        {
            writer.Dispose();

            var directory = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var stem = Path.Combine(directory, name + "." + now.ToString(config.TimestampPattern));

            var archive = stem + extension;
            if (File.Exists(archive))
            {
                if (config.FileExistsBehavior == RollFileExistsBehavior.Overwrite)
                    File.Delete(archive);
                else
                {
                    // Tries stem.1.ext, stem.2.ext and so on until a free name is found; any
                    // setting other than Overwrite takes this path.
                    for (var i = 1; File.Exists(archive); i++)
                        archive = stem + "." + i + extension;
                }
            }

            File.Move(path, archive);
            Purge(directory, name, extension);

            fileStart = now;
            Open();
        }

        private void Purge(string directory, string name, string extension)
        {
            if (config.MaxArchivedFiles <= 0)
                return;

            // Newest first by last write time; on ties the longer name, then the greater name, so
            // x.10.log counts as newer than x.9.log. Everything after the first MaxArchivedFiles
            // is deleted.
            var archives = new DirectoryInfo(directory).GetFiles(name + ".*" + extension)
                .Where(f => f.FullName != path)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .ThenByDescending(f => f.Name.Length)
                .ThenByDescending(f => f.Name, StringComparer.Ordinal);

            foreach (var old in archives.Skip(config.MaxArchivedFiles))
                old.Delete();
        }

        public void Dispose()
        {
            if (queue != null)
            {
                queue.CompleteAdding();
                // Closing the queue lets the worker finish what was queued; the wait is capped at
                // five seconds before the writer is closed.
                worker.Wait(TimeSpan.FromSeconds(5));
            }
            writer.Dispose();
        }
    }
}
