/*
 * Sets the patient id on every appointed-patient row of the given appointment, passing both values
 * as typed query parameters.
 */
using EBookingServer;
using System;
using MSQL;

namespace EBookingServer
{
    public partial class DataManagerServerRaw
    {


        public void UpdatePatientId(Guid appointmentId, string patientid)
        {

            var sqlComm = "UPDATE appointed_patients SET patient_ais_id=@pacid WHERE appointment_id=@id";
            this.con.Query(sqlComm,
                new[] { "@id:Guid", "@pacid:String" },
                new object[] { appointmentId, patientid });
        }
    }
}
