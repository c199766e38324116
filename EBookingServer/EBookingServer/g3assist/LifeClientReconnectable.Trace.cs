/*
 * Writes one trace line, when ssIntf is enabled, with its display name, the text, local timestamp
 * and thread id.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace EBookingServer.g3assist
{
    public partial class LifeClientReconnectable
    {
        private static void TraceLine(string text)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|{1}|{2}", ssIntf.DisplayName, text, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }
    }
}
