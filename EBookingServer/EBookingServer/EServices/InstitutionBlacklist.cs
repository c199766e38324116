/*
 * Keeps an in-memory set of blocked institution ids, compared case-insensitively, that callers can
 * check before working with an institution. Entries are only ever added, never removed, and last
 * as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EBookingServer.EServices
{
    public class InstitutionBlacklist
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "ABC" and "abc" the same entry.
        /// </summary>
        HashSet<string> blacklist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(InstitutionBlacklist).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(InstitutionBlacklist),
                                            "1");
        public InstitutionBlacklist()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{1}]|InstitutionBlacklist|{0}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, ssIntf.DisplayName));
        }

        public void Blacklist(String vxInstitutionId)
        {
            // Adding an id that is already present, in any letter case, changes nothing, but the
            // trace line is still written.
            blacklist.Add(vxInstitutionId);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{2}]|BLACKLISTING vxInstitutionId|{0}|{1}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, vxInstitutionId, ssIntf.DisplayName));
        }

        public bool IsBlacklisted( String vxInstitutionId)
        {
            // Only hits are traced, so lookups of ids that are not blocked leave no log entry.
            bool blocked = blacklist.Contains(vxInstitutionId);
            if (blocked)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{2}]|vxInstitutionId BLACKLISTED|{0}|{1}", DateTime.Now.ToString("o") + "|R" + System.Threading.Thread.CurrentThread.ManagedThreadId, vxInstitutionId, ssIntf.DisplayName));
            }
            return blocked;
        }
    }
}
