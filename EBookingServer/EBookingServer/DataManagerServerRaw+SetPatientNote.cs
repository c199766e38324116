/*
 * Stores a patient note row and then drops the cached note for that patient.
 */
using valvivex.lib.service;
using valvivex.servermanager;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using MSQL;
using Npgsql;
using System.Runtime.Caching;
using System.ServiceModel;
using cz.valvivex.com;

namespace EBookingServer
{
    public partial class DataManagerServerRaw
    {
        public void SetPatientNote(PatientNote patNote)
        {
            var colNames = PatientNote.GetTableDescription();
            var columnValues = patNote.CreateDbRecord();
            // A null first value is filled with the logged-in database id before the write. An
            // empty record is passed through unchanged.
            if (columnValues.Length > 0 && columnValues[0] == null)
            {
                columnValues[0] = this.LoginInfo.AisDbId;
            }


            this.con.Set("notepatient", colNames, columnValues);

            // The cache is revoked after the write, so the next read loads the stored note.
            this.cache.RevokePatientNote(this.loginInfo.AisDbId, patNote.PatientAisId);
        }
    }
}
