/*
 * Holds the main window model's lifecycle and the many thin entry points its child models reach
 * through the parent interfaces. Most methods forward straight to dataManager, which holds the
 * server connection and client id. CreateCalendarDataToLoadRequest adds a background pipeline that
 * fetches appointments and time segments off the UI thread and delivers the result on the given
 * dispatcher. The shared state is the set of child models, Rx subscriptions and the optional
 * eservices model, all set up elsewhere in the class. Dispose tears these down once, detaching
 * event handlers first and then disposing subscriptions and models.
 */
using valvivex.lib;
using CxLibrary;
using cz.valvivex.com.EBooking;
using Patient = cz.valvivex.com.EBooking.Patient;
using EbookingContract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Reactive.Linq;
using System.Reactive;

namespace EBooking
{
    public partial class MainWindowModel : IDisposable, INotifyPropertyChanged,
                                           ICalendarsPanelModelParent,
                                           IActiveActivityModelParent,
                                           IActivityTypesSearchModelParent,
                                           IImplementationFormModelParent,
                                           IServiceFunctionMainWindowParent,
                                           IActivePatientModelParent,
                                           IPresenceConfig,
                                           IPatientSearchNoteConfig,
                                           ISelectorSwitchModelParent,
                                           IOrientationSwitchModelParent,
                                           IGroupingSwitchModelParent,
                                           IActiveCalendarModelParent,
                                           ICalendarSearch,
                                           ICalMatrixModelParent,
                                           ICalendarControlCommandParent,
                                           ICalendarControlSnapshot,
                                           IMainFormEmbededModelParent,
                                           IAppointmentEventModelParent,
                                           IPrintMainModelParent,
                                           ISmsTemplateSelectAndSendFormModelParent,
                                           IEmailTemplateSelectAndSendFormModelParent,
                                           IAppointmentEventsDataManager,
                                           ICursorLabelControlModelParent,
                                           IHolidayDefinitionModelParent,
                                           INewAppointmentBubble2ModelParent,
                                           ICalendarsManagementModelParent,
                                           IActiveCalendarManager,
                                           IActivePatientAppSummaryParent,
                                           IWorkingHoursModelParent,
                                           EBooking.EServices.IEservicesModelParent,
                                           IDayNoteModelParent,
                                           IPatientNoteModelParent,
                                           IEbEmailBuilderParent,
                                           IWHExceptionsModelParent,
                                           EBooking.WorkingHours.IWorkingHoursMainModelParent,
                                           EBooking.EServices.IEservicesServerModelParent,
                                           ITimeSegmentWrapperParent,
                                           IActivePatientContactsModelParent,
                                           ISummaryMenuModelParent,
                                           IActivePatientToDoTasksModelParent,
                                           IActivePatientInfoModelParent,
                                           ICalendarsGroupsManagementModelParent
    {
        // Raises CloseNeeded so whoever handles it can close the window; with no subscriber
        // nothing happens.
        public void Close()
        {
            if (CloseNeeded != null)
                CloseNeeded();
        }

        public void CloseRequestedCalendar()
        {
            RequestedCalendar = null;
        }

        // Builds a one-shot Rx pipeline that does nothing until subscribed, and every subscription
        // repeats the fetch. The request is logged, the fetch moves to the thread pool so the
        // caller's thread is not held, and each result is paired with the original event. The
        // results then return to the given dispatcher, where the final CalendarDataToLoadRequest
        // is built. The request id and requested segments travel with the data so the consumer can
        // match each reply to its request.
        public IObservable<CalendarDataToLoadRequest> CreateCalendarDataToLoadRequest(EventPattern<CalendarCntl.Contract.RequestLoadDateSegmentEntriesEventArgs> request, Dispatcher dispatcher)
        {
            return Observable.Return(request)
            .Do(x =>
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Observable.RequestLoadCalenSegmentEntriesEvent|{1}|{2}|{3}",
                                    ssIntf.DisplayName,
                                    DateTime.Now.ToString("o"),
                                    request.EventArgs.RequestID,
                                    string.Join("^", request.EventArgs.RequestedCalenSegments)));
            })
            .ObserveOn(ThreadPoolScheduler.Instance)
            .SelectMany(ee =>
            {
                // Each requested segment is wrapped in a DateSegmentRef. SelectMany flattens the
                // fetch, so every item the fetch emits becomes a separate reply.
                return dataManager.FetchAppointmentsAndTimeSegments(ee.EventArgs.RequestedCalenSegments.Select(ds => new DateSegmentRef(ds)).ToArray(), this)
                                  .Select(visibleData => new
                                  {
                                      OriginalEvent = ee,
                                      Appointments = visibleData.Appointments,
                                      TimeSegments = visibleData.TimeSegments
                                  });
            })
            .Do(x =>
            {
                // Marks when the data arrived, still on a pool thread, before the switch to the
                // dispatcher.
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Observable.RequestLoadCalenSegmentEntriesEvent.Loaded|{1}",
                                    ssIntf.DisplayName,
                                    DateTime.Now.ToString("o")));

            })
            .ObserveOn(dispatcher)
            .Select(w => new CalendarDataToLoadRequest(w.Appointments, w.OriginalEvent.EventArgs.RequestID, w.OriginalEvent.EventArgs.RequestedCalenSegments, w.TimeSegments));
        }

        public Stream CreatePDF(XDocument dataDoc)
        {
            return dataManager.CreatePDF(dataDoc);
        }

        public void DebuClick()
        {
            var origApp = dataManager.GetAppointmentById(Guid.Parse("bc9e4428-9829-469f-8f28-c6a6155e3e72"));
            origApp.Patients.Add(new Patient() { Name = "Rumburak Novy", PatientAisId = "42", Rc = "121254895" });
            Appointment app = new Appointment(origApp);
            app.Note = DateTime.Now.Ticks + " " + app.Note;
            dataManager.SetAppointment(app, origApp);
        }

        public void DeletePrintTemplate(Guid templateid)
        {
            dataManager.DeletePrintTemplate(templateid);
        }

        // Repeat calls only write the trace lines. The disposed flag is set before any teardown,
        // so a second call made during teardown also skips it.
        public void Dispose()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Dispose|{1}",
                                  ssIntf.DisplayName,
                                  DateTime.Now.ToString("o")));
            if (!disposed)
            {
                disposed = true;
                // Handlers are detached before the child models are disposed, so later property
                // changes from those models no longer reach this model. Removing a newly created
                // delegate works because delegates compare equal when their target and method
                // match.
                patientNoteModel.PropertyChanged -= new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
                activePatientAppSummaryModel.PropertyChanged -= new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
                activePatientToDoTasksModel.PropertyChanged -= new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
                activePatientInfoModel.PropertyChanged -= new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);
                activePatientContactsModel.PropertyChanged -= new PropertyChangedEventHandler(activePatientInfoPanels_PropertyChanged);

                // These handlers are kept in fields so the same instances that were subscribed can
                // be removed here.
                calPanelModel.PropertyChanged -= calPanelModelPropertyChangedHandler;

                _embededFormsModel.PropertyChanged -= embededFormsModelPropertyChangedHandler;

                this.PropertyChanged -= propertyChangedHandler;

                _embededFormsModel.CurrentModelIsReady -= currentModelIsReadyHandler;

                _embededFormsModel.CurrentModelClosed -= currentModelClosedHandler;

                if (eservicesModelCoreSharedSubscription != null)
                {
                    eservicesModelCoreSharedSubscription.Dispose();
                }
                // Subscriptions and child models are disposed and then set to null, so the null
                // checks skip them on any later pass and the objects are no longer referenced from
                // here.
                if (invalidatedDateSegmentRefsSubscriprion != null)
                {
                    invalidatedDateSegmentRefsSubscriprion.Dispose();
                    invalidatedDateSegmentRefsSubscriprion = null;
                }

                if (this.SummaryMenuModel != null)
                {
                    this.SummaryMenuModel.Dispose();
                    this.SummaryMenuModel = null;
                }

                if (refreshToDoTasksSubscription != null)
                {
                    refreshToDoTasksSubscription.Dispose();
                    refreshToDoTasksSubscription = null;
                }
                if (showHelpSubscription != null)
                {
                    showHelpSubscription.Dispose();
                    showHelpSubscription = null;
                }
                if (activePatientContactsModel != null)
                {
                    activePatientContactsModel.Dispose();
                    activePatientContactsModel = null;
                }
                if (activePatientInfoModel != null)
                {
                    activePatientInfoModel.Dispose();
                    activePatientInfoModel = null;
                }
                if (activePatientToDoTasksModel != null)
                {
                    activePatientToDoTasksModel.Dispose();
                    activePatientToDoTasksModel = null;
                }
                if (activePatientAppSummaryModel != null)
                {
                    activePatientAppSummaryModel.Dispose();
                    activePatientAppSummaryModel = null;
                }
                if (this.getDateSegmentNoteSubscription != null)
                {
                    this.getDateSegmentNoteSubscription.Dispose();
                    this.getDateSegmentNoteSubscription = null;
                }

                if (this.refreshSubscription != null)
                {
                    this.refreshSubscription.Dispose();
                    this.refreshSubscription = null;
                }
                if (this.showHelpSubscription != null)
                {
                    this.showHelpSubscription.Dispose();
                    this.showHelpSubscription = null;
                }

                if (this.configLoadSubscription != null)
                {
                    this.configLoadSubscription.Dispose();
                    this.configLoadSubscription = null;
                }
                if (dayNoteModel != null)
                {
                    dayNoteModel.Dispose();
                    dayNoteModel = null;
                }

                if (patientNoteModel != null)
                {
                    patientNoteModel.Dispose();
                    patientNoteModel = null;
                }

                if (this._embededFormsModel != null)
                {
                    this._embededFormsModel.Dispose();
                    this._embededFormsModel = null;
                }

                if (selectPatientSubscription != null)
                {
                    selectPatientSubscription.Dispose();
                    selectPatientSubscription = null;
                }

                if (this.eservices != null)
                {
                    this.eservices.Dispose();
                    this.eservices = null;
                }

                if (this.openRequestObserverSubscription != null)
                {
                    this.openRequestObserverSubscription.Dispose();
                    this.openRequestObserverSubscription = null;
                }

                if (this.sendVirtualSms != null)
                {
                    this.sendVirtualSms.Dispose();
                    this.sendVirtualSms = null;
                }

                if (this.checkSmsStatusOnClient != null)
                {
                    this.checkSmsStatusOnClient.Dispose();
                    this.checkSmsStatusOnClient = null;
                }

                if(this.checkClickDocPendingPreAppointments != null)
                {
                    checkClickDocPendingPreAppointments.Dispose();
                    checkClickDocPendingPreAppointments = null;
                }

                // These models are disposed without null checks, so they must already exist when
                // Dispose runs.
                this.AvatarsModel.Dispose();

                activeActivityModel.Dispose();
                activeCalendarModel.Dispose();
                activePatientModel.Dispose();
                cursorLabelControlModel.Dispose();
                groupingSwitchModel.Dispose();
                orientationSwitchModel.Dispose();
                selectorSwitchModel.Dispose();
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Dispose|{1}",
                                  ssIntf.DisplayName,
                                  DateTime.Now.ToString("o")));
        }

        public void EditDayNoteByDate(DateTime startDate){
            // Any open e-services panel is closed before the day note editor opens. When eservices
            // is null, only the editor opens.
            if (eservices != null)
            {
                eservices.CloseEsPanelIfOpened();
            }
            dayNoteModel.EditDate(startDate);
        }

        public void EditPatientNote(){
            if (eservices != null)
            {
                eservices.CloseEsPanelIfOpened();
            }
            // Needs an active patient, because its PatientAisId selects the note to edit.
            PatientNoteModel.EditNote(ActivePatient.PatientAisId);
        }

        // The three enqueue methods pass the ids unchanged to dataManager; queueing and any later
        // processing happen there.
        public void EnqueueG2CreatePatientDataRequest(string appId)
        {
            dataManager.EnqueueG2CreatePatientDataRequest(appId);
        }

        public void EnqueueG2OpenPatientDataRequest(string g2PatientId)
        {
            dataManager.EnqueueG2OpenPatientDataRequest(g2PatientId);
        }

        public void EnqueueG2OpenPatientPersonalDataRequest(string g2PatientId)
        {
            dataManager.EnqueueG2OpenPatientPersonalDataRequest(g2PatientId);
        }

        public void EsButtonClick()
        {
            if (eservices != null)
                eservices.EsButtonClick();
        }

        public IObservable<AppointmentsAndTimeSegments> FetchAppointmentsAndTimeSegments(DateSegmentRef[] dateSegmentRef)
        {
            // Passes this model as the parent to the data manager, the same call the load pipeline
            // above makes on a pool thread.
            return this.DataManager.FetchAppointmentsAndTimeSegments(dateSegmentRef, this);
        }

        public IObservable<DayNote[]> FetchDayNotes(DateSegmentRef[] dateSegment)
        {
            // Only the date of each segment is sent. Several segments on one date, such as one per
            // calendar, send that date several times.
            DateTime[] dates = dateSegment.Select(ds => ds.Date).ToArray();
            return this.DataManager.GetDayNoteByDatesObservable(dates);
        }

        public DateSegmentRef[] FindFreeTimeForActivity(Guid activityID, Guid[] calendarIDs, DateTime startDate, int direction)
        {

            // Starts as an empty array, so callers get no segments rather than null when there is
            // no DataManager; the search direction is passed through unchanged.
            DateSegmentRef[] reply = new DateSegmentRef[0];


            if (this.DataManager != null)
                reply = this.DataManager.FindFreeTimeForActivity(activityID, calendarIDs, startDate, direction);

            return reply;

        }

        #region funkce posila na server pozadavek na smazani cachovanych appointmentu v dms
        /// <summary>
        /// odeslani pozadavku na vymazani dat ktere jsou "cacheovane" v dms pro tohoto klienta
        /// </summary>
        public void FlushChangesByClientId()
        {
            // Failures from the flush go to ValvivexContainer.FailException with this method's
            // name and a stack trace that includes file information. A failure while reporting is
            // swallowed as well, so exceptions from the flush do not reach the caller.
            try
            {
                // Skipped silently when there is no data manager or no server connection.
                if(dataManager != null && dataManager.Server != null)
                {
                    dataManager.Server.FlushChangesByClientId(this.dataManager.ClientId);
                }
            }
            catch(Exception ex)
            {
                try
                {
                    ValvivexContainer.FailException(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name, new System.Diagnostics.StackTrace(true));
                }
                catch
                { }
            }
        }
        #endregion

        public void FocusCalendarControl()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+FocusCalendarControl|{1}",
                                  ssIntf.DisplayName,
                                  DateTime.Now.ToString("o")));
            // Emits a placeholder object on focusCalendar. Subscribers do the actual focusing, and
            // the value itself carries no data.
            focusCalendar.OnNext(new object());
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-FocusCalendarControl|{1}",
                                  ssIntf.DisplayName,
                                  DateTime.Now.ToString("o")));
        }

        public Activity[] GetActivities(Guid[] activityIDs, string userid)
        {
            return dataManager.GetActivities(activityIDs, userid);
        }

        public List<cz.valvivex.com.EBooking.Calendar> GetAllCalendar()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+GetAllCalendar|{1}|",
                       ssIntf.DisplayName,
                       DateTime.Now.ToString("o")));
            // ToList forces the fetch to finish between the two trace lines, so their timestamps
            // cover the whole load.
            var calens = dataManager.GetAllCalendars().ToList();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-GetAllCalendar|{1}|",
                       ssIntf.DisplayName,
                       DateTime.Now.ToString("o")));
            return calens;
        }

        public AppointmentCli GetAppointmentById(Guid appointmentId)
        {
            return dataManager.GetAppointmentById(appointmentId);
        }

        public IObservable<List<object>> GetAppointmentProtocolDocument(Guid appguid)
        {
            return this.DataManager.GetAppointmentProtocolDocument(appguid);
        }

        public IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam)
        {
            return this.DataManager.GetAppointmentsByXmlObservable(xmlParam);
        }
    }
}
