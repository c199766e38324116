/*
 * Saves a user avatar row. A missing hash and database id are filled in first, and the cached user
 * list for this database is revoked afterwards.
 */
using System;
using System.Diagnostics;
using System.Threading;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using MSQL;

namespace EBookingServer
{
    using System.Runtime.CompilerServices;

    public partial class DataManagerServerRaw
    {
        public void SetUserAvatar(AvatarDef avatarDef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetUserAvatar|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            // The null check runs after the entry trace line, so a null argument still leaves a
            // "+" trace without a matching "-".
            if (avatarDef == null)
            {
                throw new ArgumentNullException("avatarDef");
            }

            string[] colnames = AvatarDef.GetTableDescription();

            if (string.IsNullOrEmpty(avatarDef.MD5Hash))
            {
                // The hash is computed from AvatarString only when none was supplied; a hash
                // supplied by the caller is kept.
                avatarDef.MD5Hash = avatarDef.AvatarString.GetMD5Hash();
            }

            // An empty DBID is replaced with the current database id before the record is built,
            // so the written row carries it.
            if (avatarDef.DBID == Guid.Empty)
            {
                avatarDef.DBID = this.dbid;
            }


            object[] columnValues = avatarDef.CreateDbRecord();
            this.con.Set("user_avatar", colnames, columnValues);
            cache.RevokeUsers(this.dbid);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetUserPermissions|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

        }
    }
}
