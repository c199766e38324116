/*
 * Data access for administrative service functions: adding and removing calendars for a user,
 * global activities, users and working hours info, ES appointments overlapping a given moment,
 * service scripts and their execution, an e-services switch-off, patient id remapping and manifest
 * property edits.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    using cz.valvivex.com.EBooking;

    using EbookingContract;

    public interface IServiceFunctionsDataManager
    {
        #region Public Properties

        Calendar[] Calendars { get; }

        #endregion

        void AddCalendarToUserCalendars(string userid, Guid calendarID);

        void DeleteGlobalActivity(Guid globalActId);

        void EServicesTurnOff();

        /// <summary>
        /// Executes the service script.
        /// </summary>
        int ExecuteServiceScript(ServiceScript script);

        CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid);

        GlobalActivityDef[] GetGlobalActivities();

        AppointmentCli[] GetOverlappedEsAppointments(DateTime dateTime);

        List<EbookingContract.ServiceScript> GetServiceScripts();

        List<User> GetUsers();

        WorkingHoursInfo GetWorkingHoursInfo();

        /// <summary>
        /// onlyMarkAsMigrated selects the mode, and the result comes back as a ValidationResponse.
        /// </summary>
        ValidationResponse MigrateWorkingHours(Boolean onlyMarkAsMigrated);

        /// <summary>
        /// Takes no arguments, so the remap covers every e-services patient id the server handles.
        /// </summary>
        void RemapAllEservicesPatientIds();

        void RemoveCalendarFromUserCalendars(string p, Guid calendarID);

        void SetPropertyValueInManifest(string propertyName, string value);
    }
}
