/*
 * Model of the quick "new appointment" bubble: the appointment being created, the activity chosen
 * for it and the counter of the patient's appointments with that activity. Everything else the
 * bubble reads from the main window model (Parent).
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Xml;

namespace EBooking
{
    public class NewAppointmentBubble2Model : IPatientAppsCounterByActivityModelParent, IDisposable
    {
        private string selectedActivity;

        public event PropertyChangedEventHandler PropertyChanged;

        public NewAppointmentBubble2Model(INewAppointmentBubble2ModelParent parent, AppointmentCli app)
        {
            Parent = parent;
            App = app;
            selectedActivity = app.Activity;
            patientAppsCounterByActivityModel = new PatientAppsCounterByActivityModel(this);
        }

        public INewAppointmentBubble2ModelParent Parent { get; }

        public AppointmentCli App { get; }

        public PatientAppsCounterByActivityModel patientAppsCounterByActivityModel { get; }

        /// <summary>Label of the activity chosen in the bubble.</summary>
        public string SelectedActivity
        {
            get { return selectedActivity; }
            set
            {
                if (selectedActivity != value)
                {
                    selectedActivity = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedActivity)));
                }
            }
        }

        /// <summary>AIS id of the (first) patient of the appointment.</summary>
        public string SelectedPatientId
        {
            get
            {
                var patient = App.Patients != null ? App.Patients.FirstOrDefault() : null;
                return patient != null ? patient.PatientAisId : null;
            }
        }

        public bool ShowPatientActivityCount => Parent.ShowPatientActivityCount;

        public bool ShowAppNotifyByClickDoc => Parent.ShowAppNotifyByClickDoc;

        public Guid[] ClickDocCalendars => Parent.ClickDocCalendars;

        public void Init(Dispatcher dispatcher)
        {
            patientAppsCounterByActivityModel.Init(dispatcher);
        }

        public IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam)
        {
            return Parent.GetAppointmentsByXmlObservable(xmlParam);
        }

        public List<Calendar> GetCalendars(bool activeOnly)
        {
            return Parent.GetCalendars(activeOnly);
        }

        public void Dispose()
        {
            patientAppsCounterByActivityModel.Dispose();
        }
    }
}
