/*
 * Times a block of work: Start begins a stopwatch inside a disposable, and disposing it logs the
 * owner's type name, the label and the elapsed milliseconds at Info level.
 */
using System;
using System.Diagnostics;
using PellaRa.BridaRa.Commons.Log;

namespace PellaRa.BridaRa
{
    /// <summary>Times a piece of work: Start(...) until Dispose, logged as "&lt;owner type&gt;.&lt;name&gt;: n ms".</summary>
    public static class PerformanceHelper
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public static IDisposable Start(object owner, string name)
        {
            // A null owner leaves the type part empty, so the log line reads ".name: n ms".
            return new Measure(owner == null ? "" : owner.GetType().Name, name);
        }

        private class Measure : IDisposable
        {
            private readonly string owner, name;
            private readonly Stopwatch watch = Stopwatch.StartNew();

            public Measure(string owner, string name)
            {
                this.owner = owner;
                this.name = name;
            }

            public void Dispose()
            {
                // The IsRunning check makes a second Dispose log nothing, because the first one
                // stops the watch.
                if (watch.IsRunning && Logger.IsInfoEnabled)
                {
                    Logger.Info("{0}.{1}: {2} ms", owner, name, watch.ElapsedMilliseconds);
                }
                watch.Stop();
            }
        }
    }
}
