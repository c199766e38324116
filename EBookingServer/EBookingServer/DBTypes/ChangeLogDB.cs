/*
 * Maps a row of ebooking.change_log for one document: action_type, the author fields, comp_name
 * and change_record, identified by doc_id and doc_type at time_stamp.
 */
using Dapper.Contrib.Extensions;
using System;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.change_log")]
    public class ChangeLogDB
    {
        public static string TableName = "ebooking.change_log";
        public string action_type { get; set; }
        public string ais_auth_user_id { get; set; }
        public string author_id { get; set; }
        public string change_record { get; set; }
        public string comp_name { get; set; }
        /// <summary>
        /// doc_id and time_stamp both carry [ExplicitKey], so Dapper.Contrib treats them together
        /// as a key the caller supplies.
        /// </summary>
        [ExplicitKey]
        public Guid doc_id { get; set; }
        public string doc_type { get; set; }
        [ExplicitKey]
        public DateTime time_stamp { get; set; }

        public string[] GetTableDescription()
        {
            return DbTypesHelper.GetTableDescription<ChangeLogDB>(this);
        }
        public ChangeLogDB()
        {
        }
    }
}
