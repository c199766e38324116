// Stand-in for the vendor's valvivex.tools.Tracer: opens the service's trace log <dir>\<name>.log (appending, shared, flushed).
using System.Diagnostics;
using System.IO;

namespace valvivex.tools
{
    public static class Tracer
    {
        public static TraceListener init(string logDir, string name)
        {
            Directory.CreateDirectory(logDir);
            var stream = new FileStream(Path.Combine(logDir, name + ".log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            return new TextWriterTraceListener(new StreamWriter(stream) { AutoFlush = true }, name);
        }
    }
}
