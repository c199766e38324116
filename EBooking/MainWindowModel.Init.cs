/*
 * Sets up the main calendar model's background work once a UI dispatcher is available. Init first
 * passes the dispatcher to the child models. It then builds Rx pipelines that run server calls off
 * the UI thread and deliver results back on the dispatcher: a periodic appointment refresh of the
 * visible date segments, timed reminder SMS sending and delivery checks, an optional pending
 * pre-appointment check, patient selection, open requests that resolve an appointment and a
 * calendar before moving the cursor, day-note marking, and server-pushed invalidations. The
 * timers, and several other pipelines, stop once the shared closed flag is set. The refresh and
 * open-request pipelines only start after the data manager signals that config has loaded.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using cz.valvivex.com.EBooking;
using Patient = cz.valvivex.com.EBooking.Patient;
using EBooking;
using CxLibrary;
using EbookingContract;
using CalendarCntl.Contract;

namespace EBooking
{
  public partial class MainWindowModel : IDisposable, INotifyPropertyChanged, ICalendarsPanelModelParent,
    IActiveActivityModelParent, IActivityTypesSearchModelParent, IImplementationFormModelParent,
    IServiceFunctionMainWindowParent, IActivePatientModelParent,
    IPresenceConfig, IPatientSearchNoteConfig,
    ISelectorSwitchModelParent,
    IOrientationSwitchModelParent,
    IGroupingSwitchModelParent,
    IActiveCalendarModelParent, 
    ICalendarSearch,
    ICalMatrixModelParent,
    ICalendarControlCommandParent, ICalendarControlSnapshot,
    IMainFormEmbededModelParent,
    IAppointmentEventModelParent, IPrintMainModelParent, ISmsTemplateSelectAndSendFormModelParent,
    IEmailTemplateSelectAndSendFormModelParent, IAppointmentEventsDataManager, ICursorLabelControlModelParent,
    IHolidayDefinitionModelParent, INewAppointmentBubble2ModelParent, ICalendarsManagementModelParent,
    IActiveCalendarManager, IActivePatientAppSummaryParent, IWorkingHoursModelParent, EBooking.EServices.IEservicesModelParent,
    IDayNoteModelParent, IPatientNoteModelParent, IEbEmailBuilderParent, IWHExceptionsModelParent,
    EBooking.WorkingHours.IWorkingHoursMainModelParent, EBooking.EServices.IEservicesServerModelParent,
    ITimeSegmentWrapperParent, IActivePatientContactsModelParent, ISummaryMenuModelParent, IActivePatientToDoTasksModelParent, IActivePatientInfoModelParent, ICalendarsGroupsManagementModelParent
  {

    #region methods

    /// <summary>
    /// Every pipeline below observes on the given dispatcher for its UI work. Each call builds new
    /// subscriptions and assigns them to the subscription fields, replacing whatever those fields
    /// held.
    /// </summary>
    public void Init(Dispatcher dispatcher)
    {
      Trace.WriteLineIf(ssIntf.Enabled,
       string.Format("[{0}]|+Init|{1}|",
         ssIntf.DisplayName,
         DateTime.Now.ToString("o")));
      // Child models get the same dispatcher before any subscription below can start delivering
      // data into them.
      calPanelModel.Init(dispatcher);
      activePatientAppSummaryModel.Init(dispatcher);
      _embededFormsModel.Init(dispatcher);
      activePatientModel.Init(dispatcher);
      // Clears the calendar snapshot and the panel-open flag, so each Init starts from that state.
      calendarControlSnapshot = null;
      isEsPanelOpen = false;
      dayNoteModel.Init(dispatcher);
      patientNoteModel.Init(dispatcher);

      this.ActivePatientContactsModel.Init(dispatcher);
      this.ActivePatientToDoTasksModel.Init(dispatcher);
      this.ActivePatientInfoModel.Init(dispatcher);

      // Runs on every config load, not only the first one, and asks HelpSupport whether to show
      // help until closed is set.
      showHelpSubscription = dataManager.ConfigLoadedObservable.
        Where(dummy => !closed).
        Subscribe(dummy => { HelpSupport.ShowHelpIfNeeded(dataManager.Config); });

      // Read this chain from the inside out. On config load, a timer starts. Each tick reads
      // RequestedCalSegments, and those segments are fetched on the thread pool with errors turned
      // into null. Null results are dropped, and the refs to redraw are computed from the cache,
      // the requested segments and the returned appointments. Finally
      // RefreshCalendarDateSegmentRef runs on the dispatcher.
      refreshSubscription =
          ObservableExtensions.Subscribe(
            DispatcherObservable.ObserveOn(
            Observable.Select(
            Observable.Where(
            Observable.Do(
            Observable.SelectMany(
              // pocatek roztoceni cyklu
              Observable.ObserveOn(
              Observable.Do(
              Observable.Select(
                Observable.Do(
                  Observable.SelectMany(
                    dataManager.ConfigLoadedObservable,
                    (object configLoaded) =>
                    {
                      Trace.WriteLineIf(ssIntf.Enabled,
                        string.Format("[{0}]|refreshSubscription.ConfigLoaded|{1}|{2}",
                          ssIntf.DisplayName,
                          DateTime.Now.ToString("o"),
                          dataManager.Config));

                      int REFRESH_PERIOD = 10; // z configu nemuze byt mensi, tady je default odpovididcu configu
                      // The throttle is half of the smaller value between the refresh period and
                      // the pre-appointment first-period constant, in whole seconds. With a period
                      // of 10 and a larger constant, it is 10 / 2 = 5. With a period of 1, integer
                      // division gives 0, and ticks pass undelayed.
                      int REFRESH_THROTTLE = Math.Min(CHECKCLICKDOCPENDINGAPPS_PERIOD_FIRST, REFRESH_PERIOD) / 2;
                      // A null config, or a null CalendarRefreshPeriodSeconds, keeps the 10-second
                      // default and its throttle.
                      if (dataManager.Config != null)
                      {
                        if (dataManager.Config.CalendarRefreshPeriodSeconds != null)
                        {
                          // A configured period replaces the default, and the throttle is
                          // recomputed from it. The throttle stays at most half the period, so
                          // each timer tick survives the Throttle and is only delayed by it.
                          REFRESH_PERIOD = (int)dataManager.Config.CalendarRefreshPeriodSeconds;
                          REFRESH_THROTTLE = Math.Min(CHECKCLICKDOCPENDINGAPPS_PERIOD_FIRST, REFRESH_PERIOD) / 2; 
                        }
                      }

                      Trace.WriteLineIf(ssIntf.Enabled,
                        string.Format("[{0}]|refreshSubscription.REFRESH_PERIOD|{1}|per:{2}s|thr:{3}s",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o"),
                        REFRESH_PERIOD,
                        REFRESH_THROTTLE
                        ));

                      // The first tick comes after 15 seconds, then one every REFRESH_PERIOD
                      // seconds. TakeWhile ends the timer on the first tick after closed is set.
                      return
                      Observable.Timer(TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(REFRESH_PERIOD)).
                      TakeWhile(dummy => !closed).
                        Throttle(TimeSpan.FromSeconds(REFRESH_THROTTLE));
                    }),
                  (long tick) =>
                  {
                    Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|refreshSubscription.RefreshTimerTick|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));
                  }
                ),
                tick => RequestedCalSegments),
              (DateSegmentRef[] requestedCalSegments) =>
                  {
                    // The segments were read from RequestedCalSegments at the moment of the tick,
                    // so each refresh asks for whatever was requested then. The server call that
                    // follows runs on the thread pool.
                    Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|refreshSubscription.BeforeGetAppointments|{1}|{2}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o"),
                        string.Join<DateSegmentRef>("^", requestedCalSegments)));
                  }),
                  ThreadPoolScheduler.Instance),
              requestedCalSegments => Observable.Select(Observable.Catch(dataManager.GetAppointmentsObservable(requestedCalSegments),
                (Exception ex) =>
                {
                  // A failed fetch becomes a single null value instead of an error. One server
                  // failure therefore skips this tick but does not end the refresh subscription.
                  Trace.WriteLineIf(ssIntf.Enabled,
                           string.Format("[{0}]|REFRESH FAILED|{1}|{2}",
                             ssIntf.DisplayName,
                             DateTime.Now.ToString("o"),
                             ex.ToString()));
                  // A single null value completes the fetch for this tick.
                  return Observable.Return((AppointmentCli[])null); // vracim null predpokladaje ze dalsi subscribe s tim umi zachazet 
                }),
                (AppointmentCli[] apps) =>  // jak je apps null tak nasleduje zase if
                {
                  // A null result from the catch stays null and is dropped by the filter that
                  // follows. A real result is paired with the segments it was requested for,
                  // because the invalidation step needs both.
                  if (apps != null)
                    return new { RequestedCalSegments = requestedCalSegments, Apps = apps }; 
                  else
                    return null;
                }
              )),
            serverResult =>
            {
              // Logs -1 as the count when the fetch failed.
              Trace.WriteLineIf(ssIntf.Enabled,
                       string.Format("[{0}]|refreshSubscription.AfterGetAppointments|{1}|{2}",
                         ssIntf.DisplayName,
                         DateTime.Now.ToString("o"),
                         serverResult != null && serverResult.Apps != null ? serverResult.Apps.Length : -1)); 
            }
            ),
            serverResult => serverResult != null),
            serverResult =>  // serverResult je v tuto chvili vzdy vyplnen 
              GenerateDateSegmentRefForInvalidate(this.DataManager.Cache, serverResult.RequestedCalSegments, serverResult.Apps).ToArray()
          ),
          dispatcher),
          RefreshCalendarDateSegmentRef,
          (Exception ex) =>
          {
            // An error arriving here ends the refresh subscription. Fetch errors never get this
            // far, since they are caught above.
            valvivex.lib.ValvivexContainer.FailException(ex,
                      "refreshSubscription",
                      new StackTrace(true),
                      null);
          }
          );

      // The throttle for the SMS timer is half of the smaller of its two constants, in whole
      // seconds. It is computed the same way on the timer itself.
      Trace.WriteLineIf(ssIntf.Enabled,
        string.Format("[{0}]|Observable.sendVirtualSms|{1}|per:{2}s|thr:{3}s",
          ssIntf.DisplayName,
          DateTime.Now.ToString("o"),
          SENDVIRTUALSMS_PERIOD_NEXT, 
          Math.Min(SENDVIRTUALSMS_PERIOD_FIRST, SENDVIRTUALSMS_PERIOD_NEXT) / 2
          ));

      // jen priprava v pripade ze budou smsky v dohrani automat. nastaveny..
      sendVirtualSms =
          Observable.Timer(TimeSpan.FromSeconds(SENDVIRTUALSMS_PERIOD_FIRST), TimeSpan.FromSeconds(SENDVIRTUALSMS_PERIOD_NEXT)). // kazdou hodinu od 7:00 do 19:00 
            Throttle(TimeSpan.FromSeconds(Math.Min(SENDVIRTUALSMS_PERIOD_FIRST, SENDVIRTUALSMS_PERIOD_NEXT) / 2)).
            Do(tick =>
            {
              Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|Observable.sendVirtualSmsTimerTick|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));
            }).
            TakeWhile(dummy => !closed).
            Subscribe(x =>
            {
              Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|Observable.sendVirtualSmsTimerTick.+Subscribe|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));
              // An SMS batch is sent only when all of these hold: config exists, automatic
              // reminder mode is explicitly true, AutoGenerateReminderSmsDaysBefore is set and
              // positive, and the local hour is 7 to 18 inclusive. Any null, false or non-positive
              // value skips the tick silently.
              if (Config != null)
              {
                if (Config.SmsInAutoModeForReminder.HasValue)
                {
                  if (Config.SmsInAutoModeForReminder.Value)
                  {
                    if (AutoGenerateReminderSmsDaysBefore.HasValue)
                    {
                      if (AutoGenerateReminderSmsDaysBefore.Value > 0)
                      {
                        var now = DateTime.Now;
                        // Hour 18 still passes, so a tick at 18:59 sends and one at 19:00 does
                        // not. Ticks come hourly, starting 60 seconds after Init, so the minute
                        // within the hour depends on when Init ran.
                        if( (now.Hour >= 7) && (now.Hour <= 18) )
                        {
                          SendVirtualSms();
                        }
                      }
                    }
                  }
                }
              }

              Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|Observable.sendVirtualSmsTimerTick.-Subscribe|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));

            },
            (Exception ex) =>
            {
              // An error delivered here ends the SMS timer for the rest of the session.
              valvivex.lib.ValvivexContainer.FailException(ex,
                "sendVirtualSmsSubscription",
                new StackTrace(true),
                null);
            }
        );

      Trace.WriteLineIf(ssIntf.Enabled,
        string.Format("[{0}]|Observable.CheckSmsStatusOnClient|{1}|per:{2}s|thr:{3}s",
          ssIntf.DisplayName,
          DateTime.Now.ToString("o"),
          CHECKSMSSTATUS_PERIOD_NEXT,
          Math.Min(CHECKSMSSTATUS_PERIOD_FIRST, CHECKSMSSTATUS_PERIOD_NEXT) / 2
          ));

      // The first check comes 120 seconds after Init, then one every 1800 seconds, throttled the
      // same way as the SMS timer.
      checkSmsStatusOnClient =
          Observable.Timer(TimeSpan.FromSeconds(CHECKSMSSTATUS_PERIOD_FIRST), TimeSpan.FromSeconds(CHECKSMSSTATUS_PERIOD_NEXT)).
            Throttle(TimeSpan.FromSeconds(Math.Min(CHECKSMSSTATUS_PERIOD_FIRST, CHECKSMSSTATUS_PERIOD_NEXT) / 2)).
            Do(tick =>
            {
              Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|Observable.CheckSmsStatusOnClientTimerTick|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));
            }).
            TakeWhile(dummy => !closed).
            Subscribe(x =>
            {
              Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|Observable.CheckSmsStatusOnClientTimerTick.+Subscribe|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));
              {
                var now = DateTime.Now;
                // Runs from 03:00 through 22:59 local time. On each tick, the delivery status is
                // refreshed before CheckSmsStatusOnClient runs.
                if ((now.Hour >= 3) && (now.Hour <= 22))
                {
                  RefreshSmsDeliveryStatus();
                  CheckSmsStatusOnClient();
                }
              }

              Trace.WriteLineIf(ssIntf.Enabled,
                      string.Format("[{0}]|Observable.CheckSmsStatusOnClientTimerTick.-Subscribe|{1}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o")));

            },
            (Exception ex) =>
            {
              valvivex.lib.ValvivexContainer.FailException(ex,
                "CheckSmsStatusOnClientSubscription",
                new StackTrace(true),
                null);
            }
        );


      // The pre-appointment timer is created only when the data manager reports the feature as
      // implemented. Otherwise no timer is started for it here.
      if (dataManager.GetClickDocInfo().IsImplemented())
      {
        Trace.WriteLineIf(ssIntf.Enabled,
          string.Format("[{0}]|Observable.checkClickDocPendingPreAppointments|{1}|per:{2}s|thr:{3}s",
            ssIntf.DisplayName,
            DateTime.Now.ToString("o"),
            CHECKCLICKDOCPENDINGAPPS_PERIOD_NEXT,
            Math.Min(CHECKCLICKDOCPENDINGAPPS_PERIOD_FIRST, CHECKCLICKDOCPENDINGAPPS_PERIOD_NEXT) / 2
            ));

        // The first check comes 15 seconds after Init, then one every 90 seconds.
        checkClickDocPendingPreAppointments =
            Observable.Timer(TimeSpan.FromSeconds(CHECKCLICKDOCPENDINGAPPS_PERIOD_FIRST), 
            TimeSpan.FromSeconds(CHECKCLICKDOCPENDINGAPPS_PERIOD_NEXT)).
              Throttle(TimeSpan.FromSeconds(Math.Min(CHECKCLICKDOCPENDINGAPPS_PERIOD_FIRST, CHECKCLICKDOCPENDINGAPPS_PERIOD_NEXT) / 2)).
              Do(tick =>
              {
                Trace.WriteLineIf(ssIntf.Enabled,
                  string.Format("[{0}]|Observable.checkClickDocPendingPreAppointmentsTimerTick|{1}",
                    ssIntf.DisplayName,
                    DateTime.Now.ToString("o")));
              }).
              TakeWhile(dummy => !closed).
              Subscribe(x =>
              {
                Trace.WriteLineIf(ssIntf.Enabled,
                  string.Format("[{0}]|Observable.checkClickDocPendingPreAppointmentsTimerTick.+Subscribe|{1}",
                    ssIntf.DisplayName,
                    DateTime.Now.ToString("o")));
                try
                {
                  var clickDocPendingPreApp = dataManager.GetClickDocPendingPreAppointments();
                  // The panel gets the distinct ids of calendars that have pending
                  // pre-appointments, across all calendars, not just active ones.
                  calPanelModel.ClickDocCalendarsWithPendingPreApps =
                    clickDocPendingPreApp.Select(itm => itm.CalendarId).Distinct().ToArray();

                  var clickDocPendingPreAppCalendarIds =
                    clickDocPendingPreApp.Select(itm => itm.CalendarId).Distinct().ToArray();

                  // True only when a calendar with pending pre-appointments is also active.
                  // Pending {A, B} with active {B, C} gives true; pending {A, B} with active {C}
                  // gives false.
                  ClickDocPendingPreAppExist =
                    clickDocPendingPreAppCalendarIds.Intersect(ActiveCalendarIds).Any();
                }
                catch (Exception ex)
                {
                  // A failed check is only traced. Both values keep what the last successful check
                  // set, and the next tick tries again.
                  Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|Observable.checkClickDocPendingPreAppointmentsTimerTick.-Exception|{1}|{2}",
                      ssIntf.DisplayName,
                      DateTime.Now.ToString("o"),
                      ex.ToString()));
                }
                Trace.WriteLineIf(ssIntf.Enabled,
                  string.Format("[{0}]|Observable.checkClickDocPendingPreAppointmentsTimerTick.-Subscribe|{1}",
                    ssIntf.DisplayName,
                    DateTime.Now.ToString("o")));

              }, 
              (Exception ex) => { 
                valvivex.lib.ValvivexContainer.FailException(ex,
                  "checkClickDocPendingPreAppointments",
                  new StackTrace(true),
                  null); 
              });
      }

      // Patient ids of zero or below are ignored. SelectMany merges the lookups, so when several
      // ids arrive close together, the patients are applied in the order the responses arrive.
      selectPatientSubscription = 
            DispatcherObservable.ObserveOn(
            Observable.Do(
            Observable.Where(
            Observable.SelectMany(
            Observable.Where(
              (IObservable<int>)selectPatientObserver, 
              pacId => pacId > 0),
              ((int pacId) =>
              {
                // Defer makes Retry issue a fresh server call on each attempt, with at most three
                // attempts in all. After that, the error is logged and replaced by null.
                return Observable.Catch(Observable.Retry(Observable.Defer(() =>
                        Observable.FromAsyncPattern<int, Patient>(Server.BeginGetPatientInfo, Server.EndGetPatientInfo)(pacId)), 3),
                    (Exception ex) =>
                    {
                      Trace.WriteLineIf(ssIntf.Enabled,
                        string.Format("[{0}]|selectPatientObserver FAILED GetPatientInfo|{1}|{2}",
                          ssIntf.DisplayName,
                          DateTime.Now.ToString("o"),
                          ex.ToString()));
                      valvivex.lib.ValvivexContainer.LogException(ex,
                            "selectPatientSubscription",
                            new StackTrace(true),
                            null);
                      // The null keeps the selection stream alive and is removed by the filter
                      // that follows. A failed lookup therefore leaves the active patient
                      // unchanged.
                      return Observable.Return<Patient>(null);
                    });
              })),
              pacient => pacient != null
              ),
            x => 
            {
              Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|Observable.SelectPacientRequest|{1}",
                  ssIntf.DisplayName,
                  DateTime.Now.ToString("o")));
            }),
            dispatcher
            ).
            Subscribe(
            (Patient activePac) =>
            {
              Trace.WriteLineIf(ssIntf.Enabled,
               string.Format("[{0}]|Observable.SelectPacientRequest.+Subscribe|{1}",
                 ssIntf.DisplayName,
                 DateTime.Now.ToString("o")));
              // Runs on the dispatcher and replaces the active patient with a wrapper around the
              // fetched one.
              ActivePatientAbstract = new AbstractPatient(activePac);
              Trace.WriteLineIf(ssIntf.Enabled,
               string.Format("[{0}]|Observable.SelectPacientRequest.-Subscribe|{1}",
                 ssIntf.DisplayName,
                 DateTime.Now.ToString("o")));
            },
            (Exception ex) =>
            {
              valvivex.lib.ValvivexContainer.FailException(ex,
                            "selectPatientSubscription",
                            new StackTrace(true),
                            null);
            }
            );

      // Read this chain from the inside out. Once config has loaded, each G2OpenRequest from
      // openRequestSubject is wrapped in an OpenRequest. The request is then enriched first with
      // an appointment and then with a calendar id, and it is handled on the dispatcher. The
      // server calls here are not caught, so a failure reaches the error handler at the end and
      // ends this subscription.
      openRequestObserverSubscription =
      DispatcherObservable.ObserveOn(Observable.Do(Observable.Do(Observable.SelectMany(Observable.Do(Observable.SelectMany(Observable.Do(Observable.Select(Observable.Do(Observable.SelectMany(Observable.Do(dataManager.ConfigLoadedObservable,
       config =>
       {
         Trace.WriteLineIf(ssIntf.Enabled,
            string.Format("[{0}]|OpenRequestObserver.ConfigLoadedObservable|{1}|{2}",
                ssIntf.DisplayName,
                DateTime.Now.ToString("o"),
                config));
       }
       ),
       dummyConfig => openRequestSubject), 
        openRequest =>
        {
          Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|OpenRequestObserver.openRequestObserver|{1}|{2}",
                        ssIntf.DisplayName,
                        DateTime.Now.ToString("o"),
                        openRequest));
        }),
        g2OpenRequest => new OpenRequest(g2OpenRequest)),
        openRequest =>
        {
          Trace.WriteLineIf(ssIntf.Enabled,
            string.Format("[{0}]|OpenRequestObserver.OpenRequest|{1}|{2}",
                    ssIntf.DisplayName,
                    DateTime.Now.ToString("o"),
                    openRequest));
        }),
        openRequest =>
        {
          // With an appointment id, the appointment is fetched for AisUserId. Without one, the
          // request passes on unchanged.
          if(openRequest.G2OpenRequest.AppointmentId != null)
            return Observable.Select(Observable.Do(Observable.Defer(
              () => Observable.FromAsyncPattern<Guid, int, Appointment>(Server.BeginGetAppointmentById, Server.EndGetAppointmentById)(openRequest.G2OpenRequest.AppointmentId.Value, AisUserId)
              ),
            appointment =>
            {
              // A live appointment is converted with the current config and stored. A cancelled
              // one only leaves its calendar id and its start, which is date plus begin time, so
              // the view can still go there. A null result changes nothing.
              if (appointment != null)
              {
                if (appointment.Canceled == false)
                {
                  openRequest.Appointment = DataManager.App2AppCli(appointment, Config);
                }
                else
                {
                  openRequest.CalendarId = appointment.CalendarId;
                  openRequest.Date = appointment.Date.Add(appointment.BeginTime);
                }
              }
            }),
            _ => openRequest);
          else
            return Observable.Return(openRequest);
        }),
        openRequest => 
        {
          Trace.WriteLineIf(ssIntf.Enabled,
             string.Format("[{0}]|OpenRequestObserver.OpenRequest2|{1}|{2}",
                     ssIntf.DisplayName,
                     DateTime.Now.ToString("o"),
                     openRequest));
        }),
        openRequest =>
        {
          // The calendar is looked up in this priority order: the stored appointment's calendar,
          // the request's CalendarId, the id left by a cancelled appointment, then
          // GetCalendarByAisId on a task using G2CalendarId. With none of these, the result is
          // null.
          IObservable<Calendar> ocal;
          if (openRequest.Appointment != null)
          {
            ocal = Observable.Defer(() => Observable.FromAsyncPattern<Guid, Calendar>(Server.BeginGetCalendar, Server.EndGetCalendar)(openRequest.Appointment.CalendarId));
          }
          else
          {
            if (openRequest.G2OpenRequest.CalendarId.HasValue)
            {
              ocal = Observable.Defer(() => Observable.FromAsyncPattern<Guid, Calendar>(Server.BeginGetCalendar, Server.EndGetCalendar)(openRequest.G2OpenRequest.CalendarId.Value));
            }
            else if (openRequest.CalendarId.HasValue)
            {
              ocal = Observable.Defer(() => Observable.FromAsyncPattern<Guid, Calendar>(Server.BeginGetCalendar, Server.EndGetCalendar)(openRequest.CalendarId.Value));
            }
            else
            {
              if (openRequest.G2OpenRequest.G2CalendarId != null)
              {
                ocal = Task.Factory.StartNew(() => dataManager.GetCalendarByAisId(openRequest.G2OpenRequest.G2CalendarId.Value)).ToObservable();
              }
              else
              {
                ocal = Observable.Return((Calendar)null);
              }
            }
          }
          // A found calendar overwrites CalendarId with its id. A null calendar leaves CalendarId
          // as it was.
          return Observable.Select(Observable.Do(ocal, c =>
          {
            if (c != null)
            {
              openRequest.CalendarId = c.Id;
            }
          }),
          _ => openRequest);
        }),
        openRequest =>
        {
          Trace.WriteLineIf(ssIntf.Enabled,
           string.Format("[{0}]|OpenRequestObserver|{1}|{2}",
                   ssIntf.DisplayName,
                   DateTime.Now.ToString("o"),
                   openRequest));
        }),
        x => 
        {
          Trace.WriteLineIf(ssIntf.Enabled,
                                string.Format("[{0}]|Observable.OpenRequestObserver|{1}",
                                    ssIntf.DisplayName,
                                    DateTime.Now.ToString("o")));
        }),
        dispatcher
        ).Subscribe(
        openRequest =>
        {
          Trace.WriteLineIf(ssIntf.Enabled,
                                string.Format("[{0}]|Observable.OpenRequestObserver.+Subscribe|{1}",
                                  ssIntf.DisplayName,
                                  DateTime.Now.ToString("o")));

          // The target calendar is the appointment's calendar, or else the resolved CalendarId. It
          // may be null.
          Guid? requestedCalendarId = null;
          if (openRequest.Appointment != null)
          {
            requestedCalendarId = openRequest.Appointment.CalendarId;
          }
          else if (openRequest.CalendarId != null)
          {
            requestedCalendarId = openRequest.CalendarId.Value;
          }

          if (requestedCalendarId != null)
          {
            // An inactive calendar is only requested, and only if the data manager knows it. An
            // active calendar that is not pinned gets pinned. An active, pinned one needs nothing.
            if (!ActiveCalendars.Any(cal => cal.Id == requestedCalendarId.Value))
            {
              Calendar calendar = dataManager.Calendars.Where(sc => sc.Id == requestedCalendarId.Value).FirstOrDefault();
              if (calendar != null)
              {
                RequestedCalendar = calendar;
              }
            }
            else
            {
              if (!PinnedCalendars.Any(sc => sc == requestedCalendarId.Value))
              {
                PinCalen(requestedCalendarId.Value);
              }
            }
          }

          DateTime? requestedDateTime = null;

          // The default position takes precedence over any date in the request and targets the
          // current time.
          if (openRequest.G2OpenRequest.IsDefaultPosition)
          {
            requestedDateTime = DateTime.Now;
          }
          else if (openRequest.Appointment != null || openRequest.G2OpenRequest.Date != null || openRequest.Date != null)
          {
            DateTime date;

            // The source of the date is the appointment's start, else the date left by a cancelled
            // appointment, else the request's own Date.
            if (openRequest.Appointment != null)
            {
              date = openRequest.Appointment.Date;
              date = date.Add(openRequest.Appointment.BeginTime);
            }
            else if (openRequest.Date != null)
            {
              date = (DateTime)openRequest.Date;
            }
            else
            {
              date = openRequest.G2OpenRequest.Date.Value;
            }

            // Target times are clamped to between 07:00 and 16:59. For example, 05:30 becomes
            // 07:00 that day, 17:45 becomes 16:00, and 16:59 stays, since only hours above 16 are
            // moved. Clamping from below drops the minutes too, so 06:45 becomes 07:00.
            if (date.Hour < 7)
            {
              date = date.Date + new TimeSpan(7,0,0);
            }
            if (date.Hour > 16)
            {
              date = date.Date + new TimeSpan(16,0,0);
            }

            requestedDateTime = date;
          }

          // With no requested time and no existing cursor, the cursor goes to today at the larger
          // of 7 and ViewHourMin. ViewHourMin 9 gives 09:00; 5 or null gives 07:00. After this
          // step, a null requested time always comes with a non-null current cursor.
          if(requestedDateTime == null && currentCursorRef == null)
          {
            int rhodinMin = 7;
            if (ViewHourMin != null)
            {
              if (ViewHourMin > 7)
                rhodinMin = (int)ViewHourMin;
            }
            requestedDateTime = DateTime.Now.Date.AddHours(rhodinMin);
          }

          IDateTimeSegmentRef cursorRef;
          if (requestedDateTime != null)
          {
            // A weekend target while the range is WorkWeek switches the range to Week before the
            // cursor is built.
            if (requestedDateTime.Value.IsWeekendDay() && DisplayRangeEx == DisplayRangeTypeEx.WorkWeek)
            {
              DisplayRangeEx = DisplayRangeTypeEx.Week;
            }

            DateTime refDateTime = (DateTime)requestedDateTime;
            // The cursor's calendar is the requested one, else the first pinned one, else
            // Guid.Empty.
            Guid refCalendarId = Guid.Empty;
            if (requestedCalendarId != null)
            {
              refCalendarId = (Guid)requestedCalendarId;
            }
            else
            {
              if (PinnedCalendars.Count() > 0)
              {
                refCalendarId = PinnedCalendars.FirstOrDefault();
              }
            }
            cursorRef = new DateTimeSegmentRef(refCalendarId, refDateTime);
            Trace.WriteLineIf(ssIntf.Enabled,
                        string.Format("[{0}]|cursor set|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), cursorRef));
          }
          else
          {
            // Keeps the existing cursor when no new time was requested.
            cursorRef = currentCursorRef;
          }

          // The command carries the cursor, the requested time (null when the cursor was kept) and
          // the appointment, if any. It goes out on calendarControlCommandSubject.
          CalendarControlCommand calendarControlCommand = new CalendarControlCommand(this, null, cursorRef, requestedDateTime, openRequest.Appointment, CalendarControlCommandExtension.None);
          calendarControlCommandSubject.OnNext(calendarControlCommand);
          Trace.WriteLineIf(ssIntf.Enabled,
                                string.Format("[{0}]|Observable.OpenRequestObserver.-Subscribe|{1}",
                                    ssIntf.DisplayName,
                                    DateTime.Now.ToString("o")));

        },
        (Exception ex) =>
        {
          // Errors from any stage of the open-request chain arrive here and end it.
          valvivex.lib.ValvivexContainer.FailException(ex,
                        "focusDateSubscription",
                        new StackTrace(true),
                        null);
        }
        );

      // Maps invalidated day-note dates to the visible date-segment descriptions on those dates,
      // so only visible days are re-marked. Every visible description on a matched date is
      // included. With no visible descriptions, the list is empty.
      IObservable<List<DateSegmentDescription>> iodi =
        Observable.Select(InvalidatedDayNotesObserver,
          (DateTime[] invalidatedDates) =>  // invalidatedDates not null
          {
            return invalidatedDates.
              SelectMany(invalidatedDate => (visibleDateSegmentDescriptions ?? new List<DateSegmentDescription>()).
              Where(visibleDateSegmentDescription => (visibleDateSegmentDescription.Date == invalidatedDate))).
              ToList();
          });
      // Explicit description lists and those from invalidated day notes share one stream. On the
      // thread pool, each list queries notes for its dates. Switch drops an older query as soon as
      // a newer list arrives, so the dispatcher only applies the latest result.
      getDateSegmentNoteSubscription =
      ObservableExtensions.Subscribe(
            DispatcherObservable.ObserveOn(
            Observable.Switch(
            Observable.Select(
              Observable.ObserveOn(Observable.Merge(dateSegmentsDescriptionsSubject, iodi), ThreadPoolScheduler.Instance),
              (List<DateSegmentDescription> dsd) => // predpokladam, ze list<> nikdy nebdue null
              {
                // Duplicate dates are removed, so each date is queried once. For example, three
                // descriptions on two dates query two dates.
                var dateLenght = dsd.Select(d => d.Date).Distinct().ToArray();
                return Observable.Select(this.DataManager.GetDayNoteByDatesObservable(dateLenght), (DayNote[] dn) => new { DateSegmentDescriptions = dsd, DayNotes = dn });
              }
            )),
            dispatcher),
        dsdDn =>
        {
          foreach (var item in dsdDn.DateSegmentDescriptions)
          {
            // A day is marked when any note's Date equals the description's Date exactly, time of
            // day included. The two config display options are copied only when set; otherwise the
            // item keeps its current value.
            item.IsDayNote = dsdDn.DayNotes.ToList().Where(dn => item.Date.CompareTo(dn.Date) == 0).ToList().Any();
            if (Config.PermanentDisplayNumberOfOrders != null)
            {
              item.PermanentDisplayNumberOfOrders = Config.PermanentDisplayNumberOfOrders.Value;
            }
            if (Config.MarkAreaByActionDuration != null)
            {
              item.MarkAreaByActionDuration = Config.MarkAreaByActionDuration.Value;
            }
          }
        });

      // for update ESERVICES config calendarDefinitionUpgrade
      eSERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver =
          GenerateESERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver(dispatcher);

      // When an embedded form is ready, the calendar control is reinitialised. For an appointment
      // form, the form's original appointment goes into the command; otherwise the command carries
      // none.
      currentModelIsReadyHandler =
          (object s, EventArgs e) =>
          {
            IAppointment currentAppointment = null;
            if (_embededFormsModel.CurrentEmbededFormType == EmbededFormType.AppointmentForm)
            {
              currentAppointment = ((AppointmentEmbededModel)_embededFormsModel.CurrentModel).OrigAppointment;
            }
            calendarControlReinitNeeded.OnNext(new CalendarControlCommand(this, null, null, null, currentAppointment, CalendarControlCommandExtension.None));
            OnPropertyChanged("IsPatientSummaryEmbededForm", true);
          };
      // The handlers are kept in fields so the same delegate instances can later be removed from
      // these events.
      _embededFormsModel.CurrentModelIsReady += currentModelIsReadyHandler;

      currentModelClosedHandler =
          (object s, EventArgs e) =>
          {
            // Closing a form reinitialises the control with no appointment. It also raises change
            // notifications for the embedded-form flag and the display range.
            calendarControlReinitNeeded.OnNext(new CalendarControlCommand(this, null, null, null, null, CalendarControlCommandExtension.None));
            OnPropertyChanged("IsPatientSummaryEmbededForm", true);
            OnPropertyChanged("DisplayRangeEx", true);
          };
      _embededFormsModel.CurrentModelClosed += currentModelClosedHandler;

      // Server invalidations are throttled by 300 ms, so within a burst only the last array is
      // handled.
      invalidatedDateSegmentRefsSubscriprion =
      ObservableExtensions.Subscribe(
      Observable.Throttle(dataManager.InvalidatedDateSegmentRefs, TimeSpan.FromMilliseconds(300)),
        (DateSegmentRef[] serverDsr) =>
        {
          // A null or empty array triggers a full RefreshCalendar instead of a per-segment
          // refresh.
          if ((serverDsr != null) && (serverDsr.Length > 0))
          {
            // Null refs are dropped, and each ref is reduced to its calendar plus the date at
            // midnight, then deduplicated. Calendar A at 14:30 and A at 09:00 on the same day
            // collapse into one ref.
            var srvDS = serverDsr.Where(ds => ds != null).Select(ds => new DateSegmentRef(ds.CalendarId, ds.Date.Date)).Distinct().ToArray();
            // The cache is revoked for every invalidated segment, whether it is visible or not.
            foreach (var item in srvDS)
              dataManager.Cache.RevokeAppointmentsForDateSegmentRef(item);
            var rCalS = RequestedCalSegments;
            if (rCalS == null) rCalS = new DateSegmentRef[] { };
            // http://stackoverflow.com/questions/5232629/fast-intersection-of-2-collections
            var invalidatedSet = new HashSet<DateSegmentRef>(srvDS);
            // Only segments that are both requested and invalidated are refreshed now. For
            // example, requested {A-day1, A-day2} with invalidated {A-day2, B-day1} refreshes just
            // A-day2. The hash set keeps this lookup linear in the number of requested segments.
            DateSegmentRef[] invalidatedDateSegmentRefs = rCalS.Where(ds => invalidatedSet.Contains(ds)).ToArray();
            Trace.WriteLineIf(ssIntf.Enabled,
                    string.Format("[{0}]|invalidatedDateSegmentRefs|{1}|invalidatedDtSegs={2}|visibleDtSegs={3}|{4}", 
                      ssIntf.DisplayName, 
                      DateTime.Now.ToString("o"),
                      srvDS.Length,
                      invalidatedDateSegmentRefs.Length,
                      string.Join<DateSegmentRef>(",", invalidatedDateSegmentRefs)));
            if (invalidatedDateSegmentRefs.Length > 0)
              RefreshCalendarDateSegmentRef(invalidatedDateSegmentRefs);
          }
          else
            RefreshCalendar();
        },
        (Exception ex) =>
        {
          valvivex.lib.ValvivexContainer.FailException(ex,
                        "invalidatedDateSegmentRefs",
                        new StackTrace(true),
                        null);
        }
        );

      // Finally, the avatars model gets the dispatcher and the calendar control takes focus, after
      // all subscriptions exist.
      this.AvatarsModel.Init(dispatcher);

      FocusCalendarControl();

      Trace.WriteLineIf(ssIntf.Enabled,
       string.Format("[{0}]|-Init|{1}|",
         ssIntf.DisplayName,
         DateTime.Now.ToString("o")));
      
    }

    #endregion methods

  }
}
