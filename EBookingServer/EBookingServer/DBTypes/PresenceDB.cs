/*
 * Maps a row of ebooking.presence: a presence_state_id recorded for patient_ais_id on an
 * appointment, with a note and a creation time. appointment_id carries the Dapper.Contrib [Key].
 */
using Dapper.Contrib.Extensions;
using System;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.presence")]
    public class PresenceDB
    {
        public static string TableName = "ebooking.presence";
        [Key]
        public Guid appointment_id { get; set; }
        public DateTime created { get; set; }
        public string note { get; set; }
        public string patient_ais_id { get; set; }
        public Guid presence_state_id { get; set; }

        public static string[] GetTableDescription()
        {
            return new[] { "appointment_id", "patient_ais_id", "presence_state_id", "note", "created" };
        }

        public PresenceDB()
        {
        }
    }
}
