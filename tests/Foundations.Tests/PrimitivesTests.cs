/*
 * Tests three primitives. ConfigLoader reads a configuration section from a given file, or falls
 * back to defaults. LockAsync gives a releasing handle over a semaphore. DisposableContext cleans
 * up its resources in order. The config test writes its own temporary file for each case and
 * deletes it in finally.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.ControlPatterns.Primitives;
using Xunit;

namespace Foundations.Tests
{
    public class TestSectionConfig : ConfigurationSection
    {
        /// <summary>
        /// The loader is expected to return 5555 when the file declares the section but contains no
        /// element for it.
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = 5555)]
        public int Port => (int)this["port"];
    }

    public class PrimitivesTests
    {
        [Theory]
        [InlineData("<testSection port=\"6001\" />", 6001)]
        [InlineData("", 5555)]
        public void ConfigLoaderReadsSectionOrFallsBackToDefaults(string sectionXml, int expectedPort)
        {
            var path = Path.Combine(Path.GetTempPath(), "foundations-" + Guid.NewGuid() + ".config");
            // The section's type string names this class and the test assembly, so renaming either
            // one leaves the section unloadable.
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
                "<section name=\"testSection\" type=\"Foundations.Tests.TestSectionConfig, Foundations.Tests\" />" +
                "</configSections>" + sectionXml + "</configuration>");
            try
            {
                var config = ConfigLoader.LoadFromFileOrDefaultConfig<TestSectionConfig>("testSection", path);
                Assert.Equal(expectedPort, config.Port);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task LockAsyncHoldsUntilDisposedAndReleasesOnce()
        {
            var semaphore = new SemaphoreSlim(1, 1);
            var first = await semaphore.LockAsync();

            var second = semaphore.LockAsync();
            // A 50 ms pause gives a wrongly granted wait time to complete before the test asserts
            // that it is still pending.
            await Task.Delay(50);
            Assert.False(second.IsCompleted);

            first.Dispose();
            // Disposing twice must release only once. A second Release on a semaphore with a
            // maximum of 1 would throw, and the counts checked below would not match.
            first.Dispose();
            var handle = await second.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(0, semaphore.CurrentCount);
            handle.Dispose();
            Assert.Equal(1, semaphore.CurrentCount);

            using (var cts = new CancellationTokenSource())
            using (await semaphore.LockAsync(cts.Token))
            {
                cts.Cancel();
                // A token that is already cancelled must fail the wait while the lock is held. The
                // count of 1 after the block shows that the failed attempt took nothing.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => semaphore.LockAsync(cts.Token));
            }
            Assert.Equal(1, semaphore.CurrentCount);
        }

        sealed class Resource : IDisposable
        {
            readonly List<string> log;
            readonly string name;
            public Resource(List<string> log, string name) { this.log = log; this.name = name; }
            public void Dispose() => log.Add(name);
        }

        [Fact]
        public async Task DisposableContextDisposesAllInReverseOnFailure()
        {
            var log = new List<string>();
            var context = new DisposableContext();
            context.Add(() => new Resource(log, "a"));
            await context.AddAsync(() => Task.FromResult(new Resource(log, "b")));
            // Execute returns the body's value and leaves the registered resources undisposed.
            Assert.Equal(3, context.Execute(() => 3));
            Assert.Empty(log);

            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                context.ExecuteAsync(() => throw new InvalidOperationException()));

            // A failing body disposes every resource in reverse registration order, and the
            // exception still reaches the caller.
            Assert.Equal(new[] { "b", "a" }, log);
            Assert.Throws<ObjectDisposedException>(() => context.Execute(() => { }));
            context.Dispose();
            // After the context has been disposed, another Dispose does not dispose its resources
            // a second time.
            Assert.Equal(2, log.Count);
        }
    }
}
