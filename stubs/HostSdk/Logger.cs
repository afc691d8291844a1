// Stand-in for the host SDK's logger: it writes each line to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Genetec.Sdk.Diagnostics.Logging.Core
{
    public class Logger
    {
        private readonly string m_name;

        private Logger(string name)
        {
            m_name = name;
        }

        public static Logger CreateClassLogger(Type type)
        {
            return new Logger(type.Name);
        }

        public void TraceDebug(string message, params object[] details)
        {
            Write("Debug", message, details);
        }

        public void TraceInformation(string message, params object[] details)
        {
            Write("Information", message, details);
        }

        public void TraceWarning(string message, params object[] details)
        {
            Write("Warning", message, details);
        }

        public void TraceError(string message, params object[] details)
        {
            Write("Error", message, details);
        }

        private void Write(string level, string message, object[] details)
        {
            Trace.WriteLine($"{level} {m_name}: {message} {string.Join(" ", details)}");
        }
    }
}
