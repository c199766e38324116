/*
 * Serializes a user's permissions to JSON and writes a row of database id, user id and JSON into
 * permissionsuser, then revokes the cached permissions for the database.
 */
using System;
using System.Diagnostics;
using System.Threading;
using cz.valvivex.com;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using MSQL;

namespace EBookingServer
{
    using System.Runtime.CompilerServices;

    public partial class DataManagerServerRaw
    {
        public void SetUserPermissions(string authUserId, UserPermissions permissions)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetUserPermissions|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            if (permissions == null)
            {
                throw new ArgumentNullException("permissions");
            }

            var permissionsString = permissions.ToJson();

            // The full JSON is traced only through the separate data switch, not the interface
            // switch.
            Trace.WriteLineIf(ssIntfData.Enabled, "+SetUserPermissions-data to set=" + permissionsString);

            // The table's existence is checked on every call. Without the table the method traces
            // and throws a plain Exception, and the cache is left alone.
            if (con.Database.Schema.ExistsTable("permissionsuser"))
            {
                object[] columnValues = {
                                            dbid,
                                            authUserId,
                                            permissionsString
                                        };

                string[] colnames = {"dbid", "userid", "permissions"};

                con.Set("permissionsuser", colnames, columnValues);
                // Revocation covers the whole database, not just this user.
                cache.RevokeUserPermissions(dbid);
            }
            else
            {
                var errMsg = "SetPreappointmentToFalse; Table permissionsuser do not exists";
                Trace.WriteLine(errMsg);
                throw new Exception(errMsg);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetUserPermissions|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }
    }
}
