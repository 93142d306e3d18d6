using System;
using System.Diagnostics;

namespace Torrimex.Toolkit.ExceptionManagement
{
    /// <summary>
    /// Publishes exceptions that were caught and handled.
    /// </summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// Writes the whole exception to Trace as an error.
        /// </summary>
        public static void Publish(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
