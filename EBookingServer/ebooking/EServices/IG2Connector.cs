/*
 * Contract for a connector that reads e-services info, patients and users, logs appointment
 * changes and validates appointment requests, exposing its database id through Dbid. Patient
 * lookups come singly, in batches, by search fragment, or through the MapUsrAV and MapUsrE
 * mappings.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBooking;
using System;
using System.Collections.Generic;

using EBooking.EServices;

namespace EBooking.EServices
{
    public interface IG2Connector
    {
        EServicesInfo GetEServicesInfo();

        Patient GetPatientInfo(string patientId);

        Patient[] GetPatientsInfo(string[] patientIds);

        EServicesInfo GetEServicesInfoWithKey();

        /// <summary>
        /// Defaults come from the declaration a call is compiled against, so a call through
        /// IG2Connector that omits them passes 100 and true.
        /// </summary>
        Patient[] GetPatients(string searchFragment, string lastPatientName, int number = 100, bool direction = true);

        User[] GetUsers();

        void LogAppointmentChange(AppointmentChangeInfo info, string oldPhysicianAisId, string newPhysicianAisId);

        Guid Dbid { get; }

        // eservices.MapUsrAV.CustomAction i.e. E patients API
        Dictionary<string, EsAbstractPatient> MapUsrAV(IEnumerable<string> pacIds);

        // eservices.MapUsrE.CustomAction i.e. E patients API
        void MapUsrE(IEservicesPatient esPatient, out string pacId);

        void ValidApp(AppointmentRequest rq);
    }
}
