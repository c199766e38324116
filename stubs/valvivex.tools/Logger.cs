// Stand-in for the vendor's valvivex.Logger: writes one trace line "[switch]|method|time|arg|arg..." when the switch is on.
using System;
using System.Diagnostics;
using System.Linq;

namespace valvivex
{
    public static class Logger
    {
        public static void WriteToLog(BooleanSwitch sw, string method, params object[] args)
        {
            if (sw == null || !sw.Enabled) return;
            Trace.WriteLine(string.Format("[{0}]|{1}|{2}|{3}", sw.DisplayName, method, DateTime.Now.ToString("o"),
                string.Join("|", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString()))));
        }
    }
}
