// Stand-in for the host's tracing: one line a message to standard error.
using System;

namespace ManagedCommon.Utils.Tracing
{
    public static class TraceMessage
    {
        public static void Info(string message)
        {
            Console.Error.WriteLine("INFO " + message);
        }

        public static void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }
    }
}
