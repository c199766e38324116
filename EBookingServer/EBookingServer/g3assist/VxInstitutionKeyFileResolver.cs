/*
 * Looks up an institution key stored as a text file named "<id>.key" in the application's base
 * directory. TryResolve returns true only when that file exists and its content is not blank.
 * Trace lines record only the key's length and the file path, never the key itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace EBookingServer.g3assist
{
    public class VxInstitutionKeyFileResolver
    {
        /// <summary>
        /// Zapisovat log rozhranni
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(
            typeof(VxInstitutionKeyFileResolver).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(VxInstitutionKeyFileResolver).ToString(), "1");

        readonly string serverDir;

        /// <summary>
        /// The folder is captured once here, and every lookup reads from it.
        /// </summary>
        public VxInstitutionKeyFileResolver()
        {
            // the service's own folder (under Mono the process's main module is the runtime, not the service)
            this.serverDir = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// For example, id "abc" is looked up as BaseDirectory/abc.key, and the text is returned
        /// exactly as read, including any trailing newline.
        /// </summary>
        public bool TryResolve(string vxInstitutionId, out string vxInstitutionKey)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+Resolve|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), vxInstitutionId, Thread.CurrentThread.ManagedThreadId));
            vxInstitutionKey = null;

            var keyFilename = vxInstitutionId + ".key";
            var keyFilepath = Path.Combine(this.serverDir, keyFilename);
            if (File.Exists(keyFilepath))
            {
                // Errors from reading the file propagate to the caller, and no "-Resolve" line is
                // written then.
                vxInstitutionKey = File.ReadAllText(keyFilepath);
                Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|Loaded vxInstitutionKey from file|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), vxInstitutionId, (vxInstitutionKey ?? "").Length, keyFilepath));
            }
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|-Resolve|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), vxInstitutionId, (vxInstitutionKey ?? "").Length));
            // A whitespace-only file gives false, but the out value is still set to that text
            // rather than reset to null.
            return !string.IsNullOrWhiteSpace(vxInstitutionKey);
        }

    }
}
