/*
 * Serves the main window's reads of calendars, appointments, activities, patients, notes, print
 * data and pending bookings, mostly by forwarding to the shared data manager (reached as both
 * dataManager and DataManager) and sometimes by combining its answers with the model's own state:
 * VisibleAppointments, ActiveCalendarIds, the selected calendars, the active patient and the
 * current embedded form. Several methods do real work on the results: merging activity groups for
 * the current time slot, walking neighbouring days to collect a run of whole-day holidays,
 * choosing a print-data query by plan mode and server version, and building booking-history print
 * rows from an XML request. Failures from the server are traced through ssIntf when it is enabled,
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reactive.Linq;
using EbookingContract;

namespace EBooking {
    public partial class MainWindowModel: IDisposable, INotifyPropertyChanged, ICalendarsPanelModelParent, IActiveActivityModelParent, IActivityTypesSearchModelParent, IImplementationFormModelParent, IServiceFunctionMainWindowParent, IActivePatientModelParent, IPresenceConfig, IPatientSearchNoteConfig, ISelectorSwitchModelParent, IOrientationSwitchModelParent, IGroupingSwitchModelParent, IActiveCalendarModelParent, ICalendarSearch, ICalMatrixModelParent, ICalendarControlCommandParent, ICalendarControlSnapshot, IMainFormEmbededModelParent, IAppointmentEventModelParent, IPrintMainModelParent, ISmsTemplateSelectAndSendFormModelParent, IEmailTemplateSelectAndSendFormModelParent, IAppointmentEventsDataManager, ICursorLabelControlModelParent, IHolidayDefinitionModelParent, INewAppointmentBubble2ModelParent, ICalendarsManagementModelParent, IActiveCalendarManager, IActivePatientAppSummaryParent, IWorkingHoursModelParent, EBooking.EServices.IEservicesModelParent, IDayNoteModelParent, IPatientNoteModelParent, IEbEmailBuilderParent, IWHExceptionsModelParent, EBooking.WorkingHours.IWorkingHoursMainModelParent, EBooking.EServices.IEservicesServerModelParent, ITimeSegmentWrapperParent, IActivePatientContactsModelParent, ISummaryMenuModelParent, IActivePatientToDoTasksModelParent, IActivePatientInfoModelParent, ICalendarsGroupsManagementModelParent {
        /// <summary>
        /// Filters the in-memory VisibleAppointments by the segment's calendar and date, with no
        /// server call; when VisibleAppointments is null the result is an empty array, never null.
        /// </summary>
        public cz.valvivex.com.EBooking.AppointmentCli[] GetAppointmentsInDateRef(CalendarCntl.Contract.IDateSegmentRef dateref) {
            cz.valvivex.com.EBooking.AppointmentCli[] appointments = new cz.valvivex.com.EBooking.AppointmentCli[0];
            if (VisibleAppointments != null) {
                appointments = VisibleAppointments.Where(a => a.CalendarId == dateref.CalendarId && a.Date == dateref.Date).ToArray();
            }
            return appointments;
        }

        public IObservable<cz.valvivex.com.EBooking.Appointment[]> GetAppointmentsWithUnknownPatientObservable(Guid[] calendars, Boolean includeFutureApps) {
            return this.DataManager.GetAppointmentsWithUnknownPatientObservable(calendars, includeFutureApps);
        }

        public IObservable<cz.valvivex.com.EBooking.Appointment[]> GetAppointmentsWithUnknownPatientFilterObservable(Guid[] calendars, DateTime fromDate, DateTime toDate) {
            return this.DataManager.GetAppointmentsWithUnknownPatientFilterObservable(calendars, fromDate, toDate);
        }

        public IObservable<cz.valvivex.com.EBooking.Appointment[]> GetClickDocAppsForApprovalObservable(Guid[] calendars) {
            return this.DataManager.GetClickDocAppsForApprovalObservable(calendars);
        }

        /// <summary>
        /// The activeOnly filter keeps the data manager's calendar order and drops calendars whose
        /// Id is not in ActiveCalendarIds; the call is traced with an ISO 8601 timestamp whenever
        /// ssIntf is enabled.
        /// </summary>
        public List<cz.valvivex.com.EBooking.Calendar> GetCalendars(Boolean activeOnly) {
            List<cz.valvivex.com.EBooking.Calendar> result;
            cz.valvivex.com.EBooking.Calendar[] calendars = dataManager.Calendars;
            if (activeOnly) {
                result = calendars.Where(x => ActiveCalendarIds.Contains(x.Id)).ToList();
            } else {
                result = calendars.ToList();
            }
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]-getCalendars|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        public List<cz.valvivex.com.EBooking.Category> GetCategories() {
            return dataManager.GetCategories();
        }

        /// <summary>
        /// Asks the data manager for activity groups for the slot that FindCurrentTimeSegment
        /// returns, then gives back one array per context type, using user-specific activities
        /// where the slot names a user.
        /// </summary>
        public Dictionary<cz.valvivex.com.EBooking.ActivityContextType, Activity[]> GetCurrentContextActivities() {
            Dictionary<Guid, Activity> activitiesWithUser;
            cz.valvivex.com.EBooking.TimeSegmentWHInfo currentSegment = FindCurrentTimeSegment();
            cz.valvivex.com.EBooking.ActivityContextGroup[] groups = dataManager.GetCurrentContextActivities(currentSegment, LoginInfo.AisUserId, PinnedCalendars, ActiveCalendarIds);
            // User-specific versions are fetched only when there is a current segment with a
            // non-blank UserID; in every other case every activity is built from its group entry
            // with no user.
            if (currentSegment != null && !String.IsNullOrWhiteSpace(currentSegment.UserID)) {
                Guid[] activityIds = groups.SelectMany(cg => cg.Activities).Select(a => a.ID).ToArray();
                activitiesWithUser = GetActivities(activityIds, currentSegment.UserID).ToDictionary(a => a.ID);
            } else {
                activitiesWithUser = null;
            }
            Dictionary<cz.valvivex.com.EBooking.ActivityContextType, Activity[]> result = new Dictionary<cz.valvivex.com.EBooking.ActivityContextType, Activity[]>();
            foreach (cz.valvivex.com.EBooking.ActivityContextGroup group in groups) {
                // Activities missing from the user-specific lookup, or all of them when there is
                // no lookup, fall back to new Activity(g, null).
                Activity[] activities = group.Activities.Select(g => {
                    Activity activity;
                    if (activitiesWithUser == null || !activitiesWithUser.TryGetValue(g.ID, out activity)) {
                        activity = new Activity(g, null);
                    }
                    return activity;
                }).ToArray();
                // Groups that share a context type are merged: Union keeps the earlier array's
                // order, appends the new entries and drops ones that Activity's equality finds
                // equal, so the same instance taken from the lookup twice appears once. Remove
                // then Add replaces the stored array.
                if (!result.ContainsKey(group.ContextType)) {
                    result.Add(group.ContextType, activities);
                } else {
                    activities = result[group.ContextType].Union(activities).ToArray();
                    result.Remove(group.ContextType);
                    result.Add(group.ContextType, activities);
                }
            }
            return result;
        }

        public IObservable<DayNote[]> GetDayNoteByDatesObservable(DateTime[] days) {
            return dataManager.GetDayNoteByDatesObservable(days);
        }

        /// <summary>
        /// Adds one fixed message line per recognised problem, in array order, so a problem
        /// repeated in the array repeats its line; null, an empty array or values with no branch
        /// give an empty string.
        /// </summary>
        public String GetEMessageErrorLabelString(EMessageInitializationProblems[] availability) {
            String label = String.Empty;
            if (availability != null && availability.Length != 0) {
                foreach (EMessageInitializationProblems problem in availability) {
                    if (EMessageInitializationProblems.EMessageDllOld == problem) {
                        label += "Verze modulu CGMsek je zastaralá.\n";
                    }
                    if (EMessageInitializationProblems.EMessageNotConfiguredInG2 == problem) {
                        label += "Pro aktuálního uživatele neexistuje konfigurace pro odesílání sms.\n";
                    }
                    if (EMessageInitializationProblems.EMessageUrlNotDefined == problem) {
                        label += "Funkce není podporována v této verzi Knihy objednávek.\n";
                    }
                    if (EMessageInitializationProblems.UnexceptedError == problem) {
                        label += "Došlo k neočekávané chybě.\n";
                    }
                    if (EMessageInitializationProblems.EbookingServerTooOld == problem) {
                        label += "Verze vašeho serveru je příliš stará,\nvyčkejte prosím automatické aktualizace serverové části programu.\n";
                    }
                }
            }
            return label;
        }

        public cz.valvivex.com.EBooking.GlobalActivityDef[] GetGlobalActivities() {
            return dataManager.GetGlobalActivities();
        }

        public cz.valvivex.com.EBooking.Patient GetPatientInfo(Int32 pacaisid) {
            return dataManager.GetPatientInfo(pacaisid);
        }

        public cz.valvivex.com.EBooking.Patient[] GetPatientsInfo(Int32[] aisPatIds) {
            return dataManager.GetPatientsInfo(aisPatIds);
        }

        public String GetPatientIdByRc(String patientRc) {
            return dataManager.GetPatientIdByRc(patientRc);
        }

        public IObservable<cz.valvivex.com.EBooking.Patient> GetPatientInfoObservable(Int32 patientId) {
            return dataManager.GetPatientInfoObservable(patientId);
        }

        public IObservable<cz.valvivex.com.EBooking.PaciCrate[]> GetPatientsInfo2Observable(Int32[] patientIds, String[] requestedData) {
            return dataManager.GetPatientsInfo2Observable(patientIds, requestedData);
        }

        public IObservable<XmlElement> GetPendingAppointmentsObservable(XmlElement xmlElement) {
            return dataManager.GetPendingAppointmentsObservable(xmlElement);
        }

        public IObservable<EBooking.EServices.GetPendingAppointmentsServerResult> GetPendingAppointmentsServerResultObservable() {
            // Defer starts a fresh asynchronous server call for each subscriber. Catch traces any
            // exception and substitutes null, which Where then filters out, so a failure looks to
            // subscribers like completion with no result rather than an error.
            return Observable.Defer(() => Observable.FromAsyncPattern<XmlElement>(Server.BeginGetPendingAppointmentsServerResult, Server.EndGetPendingAppointmentsServerResult)())
                .Catch<XmlElement, Exception>(ex => {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|GetPendingAppointmentsServerResultObservable - EXCEPTION|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                    return Observable.Return<XmlElement>(null);
                })
                .Where(serverResult => serverResult != null)
                .Select(xml => new EBooking.EServices.GetPendingAppointmentsServerResult(xml));
        }

        /// <summary>
        /// Re-parses the XmlElement's OuterXml to move the print columns from the DOM model into a
        /// LINQ to XML document.
        /// </summary>
        public XDocument GetPrintColumns() {
            XElement columns = XElement.Parse(dataManager.GetPrintColumns().OuterXml);
            return new XDocument(columns);
        }

        public cz.valvivex.com.EBooking.PrintDataDef[] GetPrintData(PrintWorkload workload, Boolean allcalendars) {
            cz.valvivex.com.EBooking.PrintDataDef[] printData = null;
            cz.valvivex.com.EBooking.DateSegmentRef[] dateRefs = null;
            // In this mode only dateRefs is assigned and printData stays null, so the method
            // returns null here.
            if (workload.PrintPlanMode == cz.valvivex.com.EBooking.PrintPlanModeEnum.PatientSelection) {
                dateRefs = workload.PatientDateRefs;
            } else if (workload.PrintPlanMode == cz.valvivex.com.EBooking.PrintPlanModeEnum.PatientHistory || workload.PrintPlanMode == cz.valvivex.com.EBooking.PrintPlanModeEnum.PatientFuture) {
                // CompareTo is at most zero when the server version is 1.1.1424.0 or newer, e.g.
                // 1.1.1500.0 gives -1 and uses the patient-summary call, while 1.1.1400.0 gives 1
                // and takes the older path; a null ServerVersion compares as older.
                if (new Version("1.1.1424.0").CompareTo(dataManager.ServerVersion) <= 0) {
                    printData = dataManager.GetPrintDataForPatientSummary(workload.Date, workload.EndDate, workload.PatientID, true);
                } else {
                    // The older path passes the range as two refs with an empty calendar id, the
                    // first carrying the start date and the second the end date.
                    dateRefs = new cz.valvivex.com.EBooking.DateSegmentRef[] {
                        new cz.valvivex.com.EBooking.DateSegmentRef() { CalendarId = Guid.Empty, Date = workload.Date },
                        new cz.valvivex.com.EBooking.DateSegmentRef() { CalendarId = Guid.Empty, Date = workload.EndDate }
                    };
                    printData = dataManager.GetPrintData(workload.PrintPlanMode, dateRefs, workload.PatientID, workload.PatientAppointments, true);
                }
            } else {
                // All other modes print the workload's own date segments; holiday entries are
                // requested only for ThisMonth.
                dateRefs = workload.GetDateSegmentsToPrint(allcalendars);
                Boolean printHoliday = false;
                if (workload.PrintPlanMode == cz.valvivex.com.EBooking.PrintPlanModeEnum.month) {
                    printHoliday = true;
                }
                printData = dataManager.GetPrintData(workload.PrintPlanMode, dateRefs, workload.PatientID, workload.PatientAppointments, printHoliday);
            }
            return printData;
        }

        public cz.valvivex.com.EBooking.PrintDataDef[] GetPrintDataForES(PrintWorkload workload) {
            Queue<cz.valvivex.com.EBooking.PrintDataDef> printData = new Queue<cz.valvivex.com.EBooking.PrintDataDef>();
            XmlDocument request = new XmlDocument();
            // Requests booking-history appointments for the workload's calendar between its start
            // and end dates, formatted as yyyy-MM-dd, with every status included.
            request.LoadXml(String.Format("<xmlParam><requestType>esHistoryAppointments</requestType><startDate>{0}</startDate><endDate>{1}</endDate><status>{2}</status><calendar>{3}</calendar></xmlParam>", workload.Date.ToString("yyyy-MM-dd"), workload.EndDate.ToString("yyyy-MM-dd"), EsStatusConverter.EsStatusAll(), workload.Calendar));
            cz.valvivex.com.EBooking.AppointmentCli[] appointments = dataManager.GetAppointmentsByXml(request.DocumentElement);
            String[] patientIds = new String[0];
            if (appointments != null) {
                // Patient ids come from the first patient of each appointment that has any, with
                // duplicates kept. Notes are fetched before the null check, so a null appointment
                // list still sends a request with an empty id array.
                patientIds = appointments.Where(app => app.Patients != null && app.Patients.Count > 0).Select(app => app.Patients.First().PatientAisId).ToArray();
            }
            EbookingContract.PatientNote[] patientNotes = dataManager.GetPatientsNote(patientIds);
            if (appointments == null) {
                return printData.ToArray();
            }
            cz.valvivex.com.EBooking.Calendar calendar;
            foreach (cz.valvivex.com.EBooking.AppointmentCli appointment in appointments) {
                // TryGetValue sets calendar to null on a miss, so appointments whose calendar is
                // not in the dictionary produce no print row.
                dataManager.CalendarDictionary.TryGetValue(appointment.CalendarId, out calendar);
                if (calendar != null) {
                    // Duration is in whole minutes, truncated: 08:00 to 08:45:30 gives 45.
                    Int32 duration = (Int32)(appointment.EndTime - appointment.BeginTime).TotalMinutes;
                    String placeholder = "xxx";
                    String status = String.Empty;
                    // Status comes from the first booking-history XML element's appointmentstatus,
                    // or otherwise from the ClickDoc request's approval status, or is left empty.
                    // Any exception is traced and the row is still printed with the status as it
                    // stood, either empty or the raw text when only the conversion threw.
                    try {
                        if (appointment.EsAppointments != null) {
                            status = appointment.EsAppointments[0].GetElementsByTagName("appointmentstatus")[0].InnerText;
                            status = EsStatusConverter.ToEnumStatus(status);
                        } else if (appointment.ClickDocAppointmentRequestXml != null) {
                            status = ClickDocApprovalStatusExtraConverter.ToString(new EBooking.ClickDoc.ClickDocAppointmentRequest(appointment.ClickDocAppointmentRequestXml).ApprovalStatus);
                        } else {
                            status = "";
                        }
                    } catch (Exception ex) {
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetPrintDataForEs|{1:o}|{2}", ssIntf.DisplayName, DateTime.Now, ex.ToString()));
                    }
                    if (appointment.Patients != null && appointment.Patients.Count > 0) {
                        cz.valvivex.com.EBooking.Patient patient = appointment.Patients[0];
                        String label = appointment.Label;
                        // Takes the first note matching the patient's id, or null when the patient
                        // has none.
                        String note = patientNotes.Where(patNote => patNote.PatientAisId == patient.PatientAisId).Select(patNote => patNote.Note).FirstOrDefault();
                        printData.Enqueue(new cz.valvivex.com.EBooking.PrintDataDef(calendar.Name, label, DataToolbox.GetPatientPhone(EBooking.DataManager.AppCli2App(appointment)), placeholder, appointment.Date, appointment.BeginTime, appointment.EndTime, duration, appointment.Activity, appointment.Note, note, patient.Rc, patient.ZP, patient.PatientAisId, calendar.Id, appointment.Id, DataToolbox.GetPatientEmail(EBooking.DataManager.AppCli2App(appointment)), calendar.ShortName, appointment.Canceled, appointment.PresenceStateDate, DataToolbox.GetPatientMobilePhone(EBooking.DataManager.AppCli2App(appointment)), status, DataToolbox.GetPatientCablePhone(EBooking.DataManager.AppCli2App(appointment)), appointment.Source, appointment.ParticipationConfirmed, appointment.ParticipationBySmsReply, null));
                    } else {
                        // Rows without a patient keep the calendar and appointment fields but
                        // leave every patient field as an empty string.
                        printData.Enqueue(new cz.valvivex.com.EBooking.PrintDataDef(calendar.Name, appointment.Label, String.Empty, placeholder, appointment.Date, appointment.BeginTime, appointment.EndTime, duration, appointment.Activity, appointment.Note, String.Empty, String.Empty, String.Empty, String.Empty, calendar.Id, appointment.Id, String.Empty, calendar.ShortName, appointment.Canceled, appointment.PresenceStateDate, String.Empty, status, String.Empty, appointment.Source, appointment.ParticipationConfirmed, appointment.ParticipationBySmsReply, null));
                    }
                }
            }
            // The queue keeps the server's appointment order, so rows are printed in that order.
            return printData.ToArray();
        }

        public cz.valvivex.com.EBooking.PrintTemplate[] GetPrintTemplates(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum) {
            return dataManager.GetPrintTemplates(printPlanModeEnum);
        }

        /// <summary>
        /// Without enddate the workload keeps its default EndDate. Selected and all calendar ids
        /// are captured now, so later selection changes do not affect this workload.
        /// </summary>
        public PrintWorkload GetPrintWorkload(cz.valvivex.com.EBooking.PrintPlanModeEnum printPlanModeEnum, DateTime startdate, Guid calendar, DateTime? enddate = default) {
            PrintWorkload workload = new PrintWorkload();
            if (enddate.HasValue) {
                workload.EndDate = enddate.Value;
            }
            workload.PrintPlanMode = printPlanModeEnum;
            workload.Calendar = calendar;
            workload.SelectedCals = SelCalens.Select(c => c.Id).ToArray();
            workload.AllCals = GetCalendars(false).Select(c => c.Id).ToArray();
            PrintMainModel printModel = EmbededFormsModel.CurrentModel as PrintMainModel;
            // While a print form in patient-future or patient-history mode is open, its start date
            // and the active patient's id are used and the startdate argument is ignored; a null
            // patient id becomes an empty string.
            if (printModel != null && (printModel.PrintPlanMode == cz.valvivex.com.EBooking.PrintPlanModeEnum.PatientFuture || printModel.PrintPlanMode == cz.valvivex.com.EBooking.PrintPlanModeEnum.PatientHistory)) {
                workload.Date = printModel.StartDate;
                workload.PatientID = ActivePatient.PatientAisId ?? String.Empty;
            } else {
                workload.Date = startdate;
                workload.PatientAppointments = null;
                workload.PatientID = String.Empty;
            }
            return workload;
        }

        public IObservable<ToDoTaskSatisfactionSugest[]> GetSatisfactoryToDoTasksObservable(Guid[] calendars, DateTime? startDate, DateTime? endDate) {
            return dataManager.GetSatisfactoryToDoTasksObservable(calendars, startDate, endDate);
        }

        /// <summary>
        /// Collects the run of consecutive days with whole-day holidays in the appointment's
        /// calendar. It walks backward from the appointment's date while days have holidays, then
        /// forward from the next day, and stops at the first empty day on the forward side. For
        /// example, with holidays on the 10th, 11th and 12th and an appointment on the 11th, it
        /// checks 11, 10, 9, then 12, 13 and returns the 10th to the 12th in date order. When the
        /// appointment's own day has none, only the days after it are searched.
        /// </summary>
        public cz.valvivex.com.EBooking.AppointmentCli[] GetSuperHoliday(CalendarCntl.Contract.IAppointment appointment) {
            List<cz.valvivex.com.EBooking.AppointmentCli> holidays = new List<cz.valvivex.com.EBooking.AppointmentCli>();
            DateTime day = appointment.Date;
            Int32 step = 0;
            while (true) {
                List<cz.valvivex.com.EBooking.AppointmentCli> fetched = new List<cz.valvivex.com.EBooking.AppointmentCli>();
                // The list is read right after Subscribe returns and the subscription is disposed,
                // so only items delivered during the Subscribe call count. A fetch error is
                // reported and treated as a day without holidays.
                dataManager.FetchAppointments(new cz.valvivex.com.EBooking.DateSegmentRef[] { new cz.valvivex.com.EBooking.DateSegmentRef(appointment.CalendarId, day) }, Config)
                    .Subscribe(fetched.AddRange, ex => {
                        valvivex.lib.ValvivexContainer.FailException(ex, "getSuperHoliday", new StackTrace(true), null, null);
                    })
                    .Dispose();
                List<cz.valvivex.com.EBooking.AppointmentCli> dayHolidays = fetched.Where(x => HolidayHelper.IsWholeDayHoliday(x)).ToList();
                // step is 0 while walking backward and 2 afterwards, so the day shift -1 + step
                // moves one day back in the first phase and one day forward in the second.
                if (dayHolidays.Count == 0 && step != 0) {
                    break;
                }
                if (dayHolidays.Count == 0 && step == 0) {
                    day = appointment.Date.AddDays(1d);
                    step = 2;
                } else {
                    day = day.AddDays(-1 + step);
                    holidays.AddRange(dayHolidays);
                }
            }
            return holidays.OrderBy(x => x.Date).ToArray();
        }

        public IObservable<ToDoTask[]> GetToDoTasksByPatientObservable(Int32 patId, Boolean includeInactive) {
            return this.DataManager.GetToDoTasksByPatientObservable(patId, includeInactive);
        }

        public IObservable<ToDoTask[]> GetToDoTasksObservable(DateTime startDate, DateTime endDate) {
            return this.DataManager.GetToDoTasksObservable(startDate, endDate);
        }

        public Activity[] GetUserSelectedFreeTimeBlocksAsActivities() {
            return dataManager.GetUserSelectedFreeTimeBlocksAsActivities();
        }
    }
}
