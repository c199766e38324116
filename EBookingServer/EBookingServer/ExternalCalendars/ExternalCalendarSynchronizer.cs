/*
 * Mirrors booking changes to an external calendar through KerioSynchronizer and forwards each
 * change to a set of inner synchronizers. The public methods only push the item into one of four
 * subjects and return. Each subject is observed on the thread pool and routed to its Perform
 * method. Each Perform method first updates the external calendar and then calls every inner
 * client, with every step in its own try/catch, so one failure is logged and the remaining steps
 * still run. Separately, a timer runs Synchronize one second after construction and then daily; it
 * re-puts every appointment of each configured calendar for the next 365 days. Dispose stops the
 * timer and all four subscriptions.
 */
using EBookingServer;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Diagnostics;


namespace EBookingServer.ExternalCalendars {
    /// <summary>
    /// Acts itself as an IExternalCalendarSynchronizer and is also a fan-out point over other
    /// implementations of the same interface. The work per kind of change is queued rather than
    /// done on the caller's thread.
    /// </summary>
    class ExternalCalendarSynchronizer : IExternalCalendarSynchronizer, IDisposable {
        /// <summary>
        /// This and the other subscription fields are the handles returned by Subscribe in the
        /// constructor; Dispose releases them and sets them to null.
        /// </summary>
        IDisposable cancelAppointmentSubscription;
        /// <summary>
        /// Created once in the constructor and read by every Perform method and by Synchronize,
        /// which may run at the same time on different threads.
        /// </summary>
        IExternalCalendarSynchronizerConfigs configs;
        /// <summary>
        /// Iterated by all four Perform methods; a null array makes the foreach throw, which lands
        /// in the outer catch of that method after the external calendar step has already run.
        /// </summary>
        IExternalCalendarSynchronizer[] innerNotinificationClients;
        IDisposable ObservableTimerSubscription;
        /// <summary>
        /// Used only by Synchronize, to fetch the appointments of the configured calendars.
        /// </summary>
        IExternalCalendarSynchronizerParent parent;
        IDisposable setAppointmentSubscription;
        IDisposable setPreappointmentToFalseSubscription;
        IDisposable unCancelAppointmentSubscription;
        /// <summary>
        /// Subjects decouple callers from the slow work; ObserveOn delivers one item at a time per
        /// subscription, so changes of one kind are handled in arrival order, while the four kinds
        /// can run in parallel with each other.
        /// </summary>
        ISubject<Guid> cancelAppointmentSubject = new Subject<Guid>();
        ISubject<cz.valvivex.com.EBooking.Appointment> setAppointmentSubject = new Subject<cz.valvivex.com.EBooking.Appointment>();
        ISubject<cz.valvivex.com.EBooking.Appointment> setPreappointmentToFalseSubject = new Subject<cz.valvivex.com.EBooking.Appointment>();
        ISubject<cz.valvivex.com.EBooking.Appointment> unCancelAppointmentSubject = new Subject<cz.valvivex.com.EBooking.Appointment>();
        /// <summary>How many days ahead the full push goes.</summary>
        const int SynchronizedDays = 365;

        /// <summary>
        /// Switch name is the lower-cased class name and its default value "1" turns interface
        /// tracing on; the configuration file can override it.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ExternalCalendarSynchronizer).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(ExternalCalendarSynchronizer)}", "1");
        /// <summary>
        /// Same name plus the Debug suffix, off by default ("0"); it gates only the entry and exit
        /// lines of Synchronize, so daily runs stay quiet unless enabled.
        /// </summary>
        static BooleanSwitch ssIntfDebug = new BooleanSwitch($"{typeof(ExternalCalendarSynchronizer).Name.ToLowerInvariant()}Debug", $"Protokoluje Debug rozhranni {typeof(ExternalCalendarSynchronizer)}", "0");

        public ExternalCalendarSynchronizer(IExternalCalendarSynchronizerParent parent, IExternalCalendarSynchronizer[] innerNotinificationClients) {
            // Trace lines use "+" on entry and "-" on exit, followed by a round-trip ("o")
            // timestamp and R plus the managed thread id, which lets entry and exit pairs be
            // matched across pool threads.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+KerioSynchronizer|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}");
            configs = ExternalCalendarSynchronizerConfigs.Create();
            this.parent = parent;
            this.innerNotinificationClients = innerNotinificationClients;
            // First tick after 1 second, then every 24 hours, so a full push happens shortly after
            // startup and again each day for as long as the subscription lives.
            ObservableTimerSubscription =
                Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromDays(1))
                    .Subscribe(x => {
                        Synchronize();
                    });
            // The error and completion handlers only write to the log; nothing shown calls OnError
            // or OnCompleted on the subjects, and the Perform methods catch their own exceptions,
            // so normally only the OnNext branch runs.
            cancelAppointmentSubscription =
                cancelAppointmentSubject
                    .ObserveOn(Scheduler.ThreadPool)
                    .Subscribe(
                        appId => {
                            PerformCancelAppointment(appId);
                        },
                        ex => {
                            PerformException("CancelAppointment", ex);
                        },
                        () => {
                            PerformCompleted("CancelAppointment");
                        }
                    );
            setAppointmentSubscription =
                setAppointmentSubject
                    .ObserveOn(Scheduler.ThreadPool)
                    .Subscribe(
                        appId => {
                            PerformSetAppointment(appId);
                        },
                        ex => {
                            PerformException("SetAppointment", ex);
                        },
                        () => {
                            PerformCompleted("SetAppointment");
                        }
                    );
            setPreappointmentToFalseSubscription =
                setPreappointmentToFalseSubject
                    .ObserveOn(Scheduler.ThreadPool)
                    .Subscribe(
                        appId => {
                            PerformSetPreappointmentToFalse(appId);
                        },
                        ex => {
                            PerformException("SetPreappointmentToFalse", ex);
                        },
                        () => {
                            PerformCompleted("SetPreappointmentToFalse");
                        }
                    );
            unCancelAppointmentSubscription =
                unCancelAppointmentSubject
                    .ObserveOn(Scheduler.ThreadPool)
                    .Subscribe(
                        appId => {
                            PerformUnCancelAppointment(appId);
                        },
                        ex => {
                            PerformException("UnCancelAppointment", ex);
                        },
                        () => {
                            PerformCompleted("UnCancelAppointment");
                        }
                    );
            // The exit line also prints configs, so the loaded configuration appears once in the
            // trace at startup.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-KerioSynchronizer|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{configs}");
        }
        /// <summary>
        /// Returns as soon as the id is queued; the delete happens later on a pool thread, and the
        /// caller never sees its failures.
        /// </summary>
        public void CancelAppointment(Guid appId) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+CancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{appId}");
            cancelAppointmentSubject.OnNext(appId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-CancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{appId}");
        }
        /// <summary>
        /// Each handle is null-checked and cleared, so calling Dispose twice does nothing the
        /// second time. Configs, inner clients and subjects are not disposed.
        /// </summary>
        public void Dispose() {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+Dispose|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}");
            if (ObservableTimerSubscription != null) {
                ObservableTimerSubscription.Dispose();
                ObservableTimerSubscription = null;
            }
            if (cancelAppointmentSubscription != null) {
                cancelAppointmentSubscription.Dispose();
                cancelAppointmentSubscription = null;
            }
            if (setAppointmentSubscription != null) {
                setAppointmentSubscription.Dispose();
                setAppointmentSubscription = null;
            }
            if (unCancelAppointmentSubscription != null) {
                unCancelAppointmentSubscription.Dispose();
                unCancelAppointmentSubscription = null;
            }
            if (setPreappointmentToFalseSubscription != null) {
                setPreappointmentToFalseSubscription.Dispose();
                setPreappointmentToFalseSubscription = null;
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-Dispose|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}");
        }
        /// <summary>
        /// Queues the appointment for PerformSetAppointment and returns immediately, without
        /// waiting for the result.
        /// </summary>
        public void SetAppointment(cz.valvivex.com.EBooking.Appointment app) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            setAppointmentSubject.OnNext(app);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
        }
        public void SetPreappointmentToFalse(cz.valvivex.com.EBooking.Appointment app) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            setPreappointmentToFalseSubject.OnNext(app);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
        }
        public void UnCancelAppointment(cz.valvivex.com.EBooking.Appointment app) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+UnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            unCancelAppointmentSubject.OnNext(app);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-UnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
        }
        /// <summary>
        /// Deletes by id without checking any calendar mapping, because only the id is known here.
        /// The inner clients are then notified even if the delete failed.
        /// </summary>
        private void PerformCancelAppointment(Guid appId) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+PerformCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{appId}");
            try {
                try {
                    // A failure here is logged and swallowed, so the loop over inner clients below
                    // still runs.
                    KerioSynchronizer.DeleteAppointment(configs, appId);
                }
                catch (Exception ex) {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION KerioSynchronizer.DeleteAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{appId}");
                    Trace.WriteLine($"{ex.ToString()}");
                }
                // Each client gets its own try/catch; with clients A, B and C, if B throws, the
                // failure is logged with B's ToString and C is still called.
                foreach (var i in innerNotinificationClients) {
                    try {
                        i.CancelAppointment(appId);
                    }
                    catch (Exception ex) {
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION innerNotinificationClient.CancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{i}|{appId}");
                        Trace.WriteLine($"{ex.ToString()}");
                    }
                }
            }
            catch (Exception ex) {
                // Reached only by errors outside the per-step catches, for example a null client
                // array; the finally block still writes the exit line.
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION CancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{appId}");
                Trace.WriteLine($"{ex.ToString()}");
            }
            finally {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-PerformCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{appId}");
            }
        }
        private void PerformCompleted(string operation) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|PerformCompleted|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{operation}");
        }
        /// <summary>
        /// The exception text is written with an unconditional Trace.WriteLine, so it appears even
        /// when the interface switch is off; only the header line depends on the switch.
        /// </summary>
        private void PerformException(string operation, Exception ex) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|PerformException|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{operation}");
            Trace.WriteLine($"{ex.ToString()}");
        }
        /// <summary>
        /// Either puts or deletes the appointment in the external calendar, depending on whether
        /// its calendar has a config, and then forwards the appointment to every inner client.
        /// </summary>
        private void PerformSetAppointment(cz.valvivex.com.EBooking.Appointment app) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+PerformSetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            try {
                try {
                    // A null appointment skips the external calendar but is still passed to each
                    // inner client below.
                    if (app != null) {
                        // If a config exists for the appointment's calendar, the appointment is
                        // written. Otherwise it is deleted by Id, so an appointment whose calendar
                        // has no config does not stay in the external calendar.
                        if (configs.GetKerioConfigByCalendarId(app.CalendarId) != null) {
                            KerioSynchronizer.PutAppointment(configs, app);
                        }
                        else {
                            KerioSynchronizer.DeleteAppointment(configs, app.Id);
                        }
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION KerioSynchronizer.PerformSetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                    Trace.WriteLine($"{ex.ToString()}");
                }
                foreach (var i in innerNotinificationClients) {
                    try {
                        i.SetAppointment(app);
                    }
                    catch (Exception ex) {
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION innerNotinificationClient.PerformSetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{i}|{app}");
                        Trace.WriteLine($"{ex.ToString()}");
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION PerformSetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                Trace.WriteLine($"{ex.ToString()}");
            }
            finally {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-PerformSetAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            }
        }
        /// <summary>
        /// Same shape as PerformSetAppointment, except that an appointment of a calendar without a
        /// config is left alone rather than deleted.
        /// </summary>
        private void PerformSetPreappointmentToFalse(cz.valvivex.com.EBooking.Appointment app) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+PerformSetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            try {
                try {
                    if (app != null) {
                        if (configs.GetKerioConfigByCalendarId(app.CalendarId) != null) {
                            // The whole appointment is put again; this method itself changes no
                            // field of the appointment before sending it.
                            KerioSynchronizer.PutAppointment(configs, app);
                        }
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION KerioSynchronizer.PerformSetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                    Trace.WriteLine($"{ex.ToString()}");
                }
                foreach (var i in innerNotinificationClients) {
                    try {
                        i.SetPreappointmentToFalse(app);
                    }
                    catch (Exception ex) {
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION innerNotinificationClient.PerformSetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{i}|{app}");
                        Trace.WriteLine($"{ex.ToString()}");
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION PerformSetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                Trace.WriteLine($"{ex.ToString()}");
            }
            finally {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-PerformSetPreappointmentToFalse|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            }
        }
        /// <summary>
        /// Restores an appointment by putting it again when its calendar is configured; there is no
        /// delete branch, and inner clients are always notified.
        /// </summary>
        private void PerformUnCancelAppointment(cz.valvivex.com.EBooking.Appointment app) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+PerformUnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            try {
                try {
                    if (app != null) {
                        if (configs.GetKerioConfigByCalendarId(app.CalendarId) != null) {
                            KerioSynchronizer.PutAppointment(configs, app);
                        }
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION KerioSynchronizer.PerformUnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                    Trace.WriteLine($"{ex.ToString()}");
                }
                foreach (var i in innerNotinificationClients) {
                    try {
                        i.UnCancelAppointment(app);
                    }
                    catch (Exception ex) {
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION innerNotinificationClient.PerformUnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{i}|{app}");
                        Trace.WriteLine($"{ex.ToString()}");
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION PerformUnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                Trace.WriteLine($"{ex.ToString()}");
            }
            finally {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-PerformUnCancelAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
            }
        }
        /// <summary>
        /// Full push (at start, then daily): every appointment of a mapped calendar from today on is put to its Kerio calendar again.
        /// </summary>
        private void Synchronize() {
            // Entry and exit use the debug switch for the condition but the interface switch's
            // display name as the tag, so the lines read like the other trace lines.
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|+Synchronize|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}");
            try {
                // One interval per calendar config, from today's midnight to the midnight 365 days
                // later. With two configs, two intervals go to the parent in a single call.
                var intervals = configs.KerioCalendarConfigs
                    .Select(c => new EbookingContract.DateIntervalAppointments(c.EbSynchronizedCalendar, DateTime.Today, DateTime.Today.AddDays(SynchronizedDays)))
                    .ToArray();
                // With no configs, the parent is not called at all and the run ends at once.
                if (intervals.Length > 0) {
                    // Appointments from all intervals are flattened into one sequence, and a null
                    // Appointments list counts as empty. An exception thrown by the parent ends
                    // this run in the outer catch; the next attempt is the next daily tick.
                    foreach (var app in parent.GetDateIntervalAppointments(intervals).SelectMany(i => i.Appointments ?? new cz.valvivex.com.EBooking.Appointment[0])) {
                        try {
                            // There is no mapping check here, because every appointment comes from
                            // an interval built from a config. One failed put is logged and the
                            // loop moves on to the next appointment.
                            KerioSynchronizer.PutAppointment(configs, app);
                        }
                        catch (Exception ex) {
                            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION Synchronize.PutAppointment|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}|{app}");
                            Trace.WriteLine($"{ex.ToString()}");
                        }
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EXCEPTION Synchronize|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}");
                Trace.WriteLine($"{ex.ToString()}");
            }
            Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-Synchronize|{$"{DateTime.Now:o}|R{System.Threading.Thread.CurrentThread.ManagedThreadId}"}");
        }
    }
}
