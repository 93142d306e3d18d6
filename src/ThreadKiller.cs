using System;
using System.Threading;

namespace Torrimex.Navsuite.Common
{
    /// <summary>
    /// Stops a worker thread that waits for work.
    /// </summary>
    public static class ThreadKiller
    {
        /// <summary>
        /// Interrupts the thread, waits for it to end and clears the reference. A waiting thread
        /// gets a ThreadInterruptedException; a busy one gets it when it next blocks. Does nothing
        /// when the reference is null.
        /// </summary>
        public static void Kill(ref Thread thread)
        {
            if (thread == null) return;
            thread.Interrupt();
            thread.Join();
            thread = null;
        }
    }
}
