using System;
using System.Diagnostics;

namespace RALMEDEX.Utilities
{
    /// <summary>
    /// Reports errors met inside the library to the process's trace listeners.
    /// </summary>
    public static class APILogger
    {
        public static void Log(string message, Exception ex)
        {
            Trace.TraceError("{0}{1}", message, ex);
        }
    }
}
