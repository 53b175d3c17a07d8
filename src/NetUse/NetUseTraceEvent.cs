using System;
using System.Diagnostics;

namespace NetUse
{
    /// <summary>
    /// One log entry of a connection, raised through NetUseController.LogEvent and kept on the
    /// connection's Log.
    /// </summary>
    public class NetUseTraceEvent
    {
        public string ConnectionID { get; set; }
        public TraceLevel Level { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}
