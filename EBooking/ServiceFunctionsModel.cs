/*
 * Backs an admin window that runs service scripts and inspects online bookings, passing most calls
 * straight to the data manager. LoadData must run before Users and Scripts hold anything.
 * GetOverlappedEsAppointments fetches bookings starting from EsDateFrom. SaveEsAppointmentsToFile
 * writes those bookings as semicolon-separated lines, taking calendar names from whatever
 * Calendars currently returns. Calendars switches between the user's active calendars and all
 * calendars through OnlyUsrActiveCals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

using cz.valvivex.com.EBooking;

using EbookingContract;

namespace EBooking
{
    public class ServiceFunctionsModel : INotifyPropertyChanged
    {
        private IServiceFunctionsDataManager datamanager;
        public CalendarBrushes CalBrushes { get; set; }
        private ICreateEsTestWindowModel esModelParent;

        /// <summary>
        /// Evaluated on every read, so the result follows OnlyUsrActiveCals and whatever the main
        /// window or data manager return at that moment.
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar[] Calendars
        {
            get
            {
                if (this.OnlyUsrActiveCals)
                {
                    return this.UserActiveCals;
                }
                else
                {
                    return this.datamanager.Calendars;
                }
            }
        }
        /// <summary>
        /// The value always comes from the main window; the setter discards whatever is assigned.
        /// </summary>
        public Guid DBID { get { return mainwindowparent.AisDbId; } set { ;} }
        public DateTime EsDateFrom { get; set; }
        IServiceFunctionMainWindowParent mainwindowparent;
        public IWorkingHoursModelParent OldWhModelparent { get; set; }
        private bool onlnyUsrActiveCals;
        public bool OnlyUsrActiveCals
        {
            get
            {
                return this.onlnyUsrActiveCals;
            }
            set
            {
                this.onlnyUsrActiveCals = value;
                // Raises the notification for Calendars rather than for this property, so bindings
                // on the calendar list re-read it with the new filter.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Calendars"));
                }
            }
        }
        private List<ServiceScript> _scripts;
        public List<ServiceScript> Scripts
        {
            get
            {
                return _scripts;
            }
            set
            {
                this._scripts = value;
            }
        }
        public cz.valvivex.com.EBooking.Calendar[] UserActiveCals
        {
            get
            {
                return this.mainwindowparent.ActiveCalendars;
            }
        }
        private List<cz.valvivex.com.EBooking.User> _users;
        public List<cz.valvivex.com.EBooking.User> Users
        {
            get
            {
                return this._users;
            }
            set
            {
                this._users = value;
            }
        }

        public ServiceFunctionsModel(IServiceFunctionMainWindowParent mainwindow,
            IServiceFunctionsDataManager datamanager,
            ICreateEsTestWindowModel esModelParent,
            IWorkingHoursModelParent whmodelparent)
        {
            this.datamanager = datamanager;
            this.mainwindowparent = mainwindow;
            this.esModelParent = esModelParent;
            this.OldWhModelparent = whmodelparent;
            // The overlap search starts from today until the window changes EsDateFrom.
            this.EsDateFrom = DateTime.Today;
        }

        public EsTester.EsTestWindowModel CreateEsTesterModel()
        {
            return this.esModelParent.CreateEsTesterModel();
        }

        public void EServicesTurnOff()
        {
            this.datamanager.EServicesTurnOff();
        }

        /// <summary>
        /// A null script is rejected here before reaching the data manager; otherwise the method
        /// returns whatever integer the data manager reports.
        /// </summary>
        public int ExecuteScript(ServiceScript script)
        {
            if (script == null)
            {
                throw new ArgumentNullException("Script nemuze byt null");
            }
            return this.datamanager.ExecuteServiceScript(script);
        }

        public AppointmentCli[] GetOverlappedEsAppointments()
        {
            return this.datamanager.GetOverlappedEsAppointments(this.EsDateFrom);
        }

        public WorkingHoursInfo GetWorkingHoursInfo()
        {
            return this.datamanager.GetWorkingHoursInfo();
        }

        public void LoadData()
        {
            this._users = this.datamanager.GetUsers();
            // Scripts are sorted by Name with the default string comparer, so the list shows in
            // name order however the data manager returns them.
            this._scripts = this.datamanager.GetServiceScripts().OrderBy(script => script.Name).ToList();
        }

        public void MigrateWH()
        {
            this.datamanager.MigrateWorkingHours(false);
        }

        public void RemapAllEservicesPatientIds()
        {
            this.datamanager.RemapAllEservicesPatientIds();
        }

        public void SaveEsAppointmentsToFile(AppointmentCli[] esAppointments, string filepath)
        {
            // The calendar list is read once, so every line uses the same list. An appointment
            // whose calendar is not in it, for example one excluded by the active-calendar filter,
            // gets an empty name field.
            cz.valvivex.com.EBooking.Calendar[] cals = this.Calendars;
            // Overwrites any existing file (append is false) and writes UTF-8 with a byte order
            // mark.
            using (System.IO.StreamWriter w = new System.IO.StreamWriter(filepath, false, new UTF8Encoding(true)))
            {
                foreach (AppointmentCli item in esAppointments)
                {
                    cz.valvivex.com.EBooking.Calendar cal = cals.FirstOrDefault(c => c.Id == item.CalendarId);
                    w.WriteLine(this.GetCSVFormat(item, cal));
                }
            }
        }

        public void SaveWorkingHoursInvalidEsRulesToFile(WorkingHoursInfo whinfo, string filepath)
        {
            using (System.IO.StreamWriter w = new System.IO.StreamWriter(filepath, false, new UTF8Encoding(true)))
            {
                // Writes the invalid-rules XML as one string, replacing any existing file.
                w.Write(whinfo.EsInvalidRules.OuterXml);
            }
        }

        /// <summary>
        /// Builds one line in this order: calendar name, date, start time, duration, activity and
        /// label, followed by the patient's id, name, Rc, one phone and one e-mail. Every field
        /// ends with ";".
        /// </summary>
        private string GetCSVFormat(AppointmentCli item, cz.valvivex.com.EBooking.Calendar cal)
        {
            StringBuilder sb = new StringBuilder();
            if (cal != null)
            {
                sb.Append(cal.Name + ";");
            }
            else
            {
                sb.Append(";");
            }
            sb.Append(item.Date.ToString("dd.MM.yyyy") + ";");
            sb.Append(item.BeginTime.ToString("hh\\:mm") + ";");
            sb.Append(item.Duration.ToString() + ";");
            sb.Append(item.Activity + ";");
            sb.Append(item.Label + ";");
            if (item.Patients != null && item.Patients.Count > 0)
            {
                // Only the first patient of an appointment is exported.
                cz.valvivex.com.EBooking.Patient pt = item.Patients.FirstOrDefault();
                sb.Append(pt.PatientAisId + ";" + pt.Name + ";" + pt.Rc + ";");
                // The phone is taken by priority: mobile, then abroad, home and work. The first
                // contact with a non-empty value wins, so an empty mobile with a home number set
                // exports the home number. If none matches, the field is left empty.
                cz.valvivex.com.EBooking.Contact c = pt.Contacts.FirstOrDefault(con => con.Type == ContactType.PersonalMobile);
                if (c != null && !string.IsNullOrEmpty(c.ContactValue))
                {
                    sb.Append(c.ContactValue + ";");
                }
                else
                {
                    c = pt.Contacts.FirstOrDefault(con => con.Type == ContactType.PhoneAbroad);
                    if (c != null && !string.IsNullOrEmpty(c.ContactValue))
                    {
                        sb.Append(c.ContactValue + ";");
                    }
                    else
                    {
                        c = pt.Contacts.FirstOrDefault(con => con.Type == ContactType.HomePhone);
                        if (c != null && !string.IsNullOrEmpty(c.ContactValue))
                        {
                            sb.Append(c.ContactValue + ";");
                        }
                        else
                        {
                            c = pt.Contacts.FirstOrDefault(con => con.Type == ContactType.WorkPhone);
                            if (c != null && !string.IsNullOrEmpty(c.ContactValue))
                            {
                                sb.Append(c.ContactValue + ";");
                            }
                            else
                            {
                                sb.Append(";");
                            }

                        }
                    }
                }
                // The e-mail follows the same pattern, falling back from PersonalEmail to WorkEmail
                // and then to an empty field.
                cz.valvivex.com.EBooking.Contact mail = pt.Contacts.FirstOrDefault(con => con.Type == ContactType.PersonalEmail);
                if (mail != null && !string.IsNullOrEmpty(mail.ContactValue))
                {
                    sb.Append(mail.ContactValue + ";");
                }
                else
                {
                    mail = pt.Contacts.FirstOrDefault(con => con.Type == ContactType.WorkEmail);
                    if(mail != null && !string.IsNullOrEmpty(mail.ContactValue))
                    {
                        sb.Append(mail.ContactValue + ";");
                    }
                    else
                    {
                        sb.Append(";");
                    }
                }
            }
            else
            {
                // Without patients the line ends with five empty fields.
                sb.Append(";;;;;");
            }
            return sb.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
