using System;
using System.Diagnostics;
using System.Threading;

namespace Torrimex.Navsuite.Common
{
    /// <summary>
    /// Logs worker threads as they start.
    /// </summary>
    public static class ThreadMonitor
    {
        /// <summary>
        /// Writes the thread's name and managed id to Trace.
        /// </summary>
        public static void LogThreadID(Thread thread)
        {
            Trace.WriteLine(string.Format("Thread '{0}' started, id {1}", thread.Name, thread.ManagedThreadId));
        }
    }
}
