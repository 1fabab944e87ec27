/*
 * Fluent builder that collects a semaphore, connect and disconnect procedures, and their timeouts
 * in milliseconds into one build-info object, then hands that object to a new ConnectionManager.
 * The semaphore is fixed by the constructor. Each setter overwrites the values in that same object
 * and returns the builder, so calls can be chained and the last call for a procedure wins.
 */
using System.Threading;

using Dordetec.ControlPatterns.Primitives;

namespace Dordetec.Dranetra.Devices.ControlPatterns {
    public class ConnectionManagerBuilder {

        private readonly ConnectionManagerBuildInfo info;

        public ConnectionManagerBuilder(SemaphoreSlim semaphore) {
            info = new ConnectionManagerBuildInfo() {
                Semaphore = semaphore
            };
        }

        public ConnectionManagerBuilder SetConnect(TaskProvider provider, int timeout) {
            info.ConnectingProcedure = provider;
            info.ConnectingTimeout = timeout;
            return this;
        }

        public ConnectionManagerBuilder SetConnect(TaskProvider provider, System.TimeSpan timeout) {
            info.ConnectingProcedure = provider;
            // The TimeSpan overloads round fractional milliseconds up, so 1.2 ms becomes 2 and a
            // sub-millisecond timeout never collapses to 0.
            info.ConnectingTimeout = (int)System.Math.Ceiling(timeout.TotalMilliseconds);
            return this;
        }

        public ConnectionManagerBuilder SetDisconnect(TaskProvider provider, int timeout) {
            info.DisconnectingProcedure = provider;
            info.DisconnectingTimeout = timeout;
            return this;
        }

        public ConnectionManagerBuilder SetDisconnect(TaskProvider provider, System.TimeSpan timeout) {
            info.DisconnectingProcedure = provider;
            info.DisconnectingTimeout = (int)System.Math.Ceiling(timeout.TotalMilliseconds);
            return this;
        }

        /// <summary>
        /// Passes the builder's single info instance rather than a fresh copy.
        /// </summary>
        public ConnectionManager GetManager() {
            return new ConnectionManager(info);
        }
    }

    internal class ConnectionManagerBuildInfo {
        public SemaphoreSlim Semaphore { get; set; }
        public TaskProvider ConnectingProcedure { get; set; }
        public TaskProvider DisconnectingProcedure { get; set; }
        /// <summary>
        /// The timeouts stay -1 unless the matching SetConnect or SetDisconnect overload is called.
        /// </summary>
        public int ConnectingTimeout { get; set; } = -1;
        public int DisconnectingTimeout { get; set; } = -1;
    }
}
