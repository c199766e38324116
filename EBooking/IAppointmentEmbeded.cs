using System;
using System.Collections.Generic;
using System.ComponentModel;
using cz.valvivex.com.EBooking;
using CalendarCntl.Contract;
using CalendarCntlTypes;


namespace EBooking
{
    using EbookingContract;

    using EBooking.EmbededFormsModels;


    public interface IAppointmentEmbededDataManager : IPatientSearchDataManager, IClientPermissionManager, IAppointmentEventsDataManager
    {
        Guid AisDbId { get; }

        int InitialAisUserId { get; }

        /// <summary> Enqueue g2 open patient data request.</summary>
        /// <param name="g2PatientId"> Identifier for the g2 patient. </param>
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);

        void EnqueueG2OpenPatientPersonalDataRequest(string g2PatientId);

        Activity[] GetActivities(Guid[] activityIDs, string userid);

        /// <summary> Gets all categories for current user</summary>
        /// <returns>A List of <see cref="Category"/></returns>
        List<Category> GetCategories();

        Activity[] GetUserSelectedFreeTimeBlocksAsActivities();

        List<User> GetUsers(int aisUserId, string compName);

        void SetAppointment(IAppointment app, IAppointment origApp);
    }

    /// <summary> AppointmentEmbeded abstraction</summary>
    public interface IAppointmentEmbededModel : IActivityTypesSearchModelParent, IPatientAppsCounterByActivityModelParent, INotifyPropertyChanged
    {
        /// <summary>Occurs when a duration changes</summary>
        event Action<int> DurationChanged;

        int AnimationTime { get; }

        IAppointmentEmbededForm AppointmentForm { get; set; }

        Guid CalendarFilter { get; set; }

        AppointmentUICommand Command { get; }

        /// <summary>Gets a value, indicating whether the selected aciton / workhour should be visible only</summary>
        bool DisplayOnlySelActionWH { get; }

        int Duration { get; set; }

        /// <summary>Gets the faces, that will be displayed in the faces combobox</summary>
        AppoimtmentFaceItem[] Faces { get; set; }

        IPatientSearchDataManager PatientSearch { get; }

        IPresenceConfig PresenceConfig { get; }

        /// <summary>Gets a value indicating whether the search string should be taken from comboboxes text
        /// or from the text in focused category button (<see cref="CalendarCntl.EmbededFormXml.ControllerXml"/>)</summary>
        bool SearchInCtlCategory { get; }

        Activity SelectedActivityType { get; set; }

        /// <summary>Sets the selected appointment color. Intended only for plugins code.</summary>
        AppointmentFace SelectedAppointmentColor { set; }

        /// <summary>Gets the selected appointment face item. Is directly updated by <see cref="AppointmentFaceCbBehavior"/></summary>
        AppoimtmentFaceItem SelectedAppointmentFaceItem { get; }

        Patient SelectedPatient { get; set; }

        bool ShowActivityByCategory { get; }

        IAppEmbededVisualAppointment VisualApp { get; }

        void Cancel();

        /// <summary> Enqueue g2 open patient data request.</summary>
        /// <param name="g2PatientId"> Identifier for the g2 patient. </param>
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);

        void EnqueueG2OpenPatientPersonalDataRequest(string g2PatientId);

        string[,] GetAppBrushesDefs();

        /// <summary> Gets all categories for current user</summary>
        /// <returns>A List of <see cref="Category"/></returns>
        List<Category> GetCategories();

        /// <summary> Gets the Calendar instances, which were selected as CalendarFilter. Returned IList is then
        /// loaded into CalendarComboBox.</summary>
        /// <returns> A List of <see cref="Calendar"/>. </returns>
        List<Calendar> GetSelCalendars();

        IDateSegment GetViewDataSegment();

        /// <summary> Will reload faces in comboboxes. No <see cref="SearchCriterion"/> will be set.</summary>
        /// <param name="appFaces"> If true, appointment faces will be reloaded, if false - delete faces. </param>
        void ReloadFaces(bool appFaces);

        void Save();

        /// <summary>Sets mutually exclusive states to checkboxes</summary>
        void SetActivityByCheckboxex();

        /// <summary>Just a wrapper method for <see cref="IAppointmentEmbededForm.SetDurationValidator"/>. Intended only for plugins code.</summary>
        void SetDurationValidator();

        void StartEdit();
    }

    public interface IAppointmentEmbededForm
    {
        void SetDurationValidator(TimeSpan begintime, TimeSpan endtime);
    }
}
