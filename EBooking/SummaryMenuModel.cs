/*
 * Keeps two summary-menu indicators fresh from the parent's to-do task services, using Rx
 * pipelines built in the constructor. One pipeline combines a periodic timer with parent
 * notifications (selected calendars, date segments, a clicked task) and re-queries satisfactory
 * tasks for the selected calendars, publishing the list and its count. The other follows the
 * parent's cursor date and loads that day's tasks to set IsAnyTodoTaskActive. Each pipeline
 * compares every result with its previous one and passes tasks that appeared or disappeared to
 * parent.RefreshPatientInfoTodoTasks. Dispose ends both subscriptions.
 */
using valvivex.lib;
using cz.valvivex.com.EBooking;
using CalendarCntl.Contract;
using EbookingContract;
using EBookingContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;

namespace EBooking
{
    public class SummaryMenuModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gates all trace output of this class; it is named after the class in lower case and
        /// defaults to enabled ("1") unless configuration overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(SummaryMenuModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(SummaryMenuModel).ToString(), "1");

        private bool isAnyTodoTaskActive;

        private bool isAnyTodoTaskWithSatisfaction;

        private IDisposable loadToDoTasksSubscription;

        private ISummaryMenuModelParent parent;

        /// <summary>
        /// Starts as an empty array so bindings see no tasks before the first query completes;
        /// later results may set it to null.
        /// </summary>
        private ToDoTaskSatisfactionSugest[] satisfactoryTasks = new ToDoTaskSatisfactionSugest[]
        {
        };

        private string satisfactoryTasksCountLabel = string.Empty;

        /// <summary>
        /// Previous satisfaction result, kept only to work out which tasks changed between
        /// refreshes.
        /// </summary>
        private ToDoTaskSatisfactionSugest[] tasksWithSatisfactionsPrevious;

        private IDisposable ToDoTasksSatisfactionSubscription;

        /// <summary>
        /// Previous set of unresolved tasks for the cursor date, used the same way by the second
        /// pipeline.
        /// </summary>
        private ToDoTask[] validTasksFoundPrevious;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAnyTodoTaskActive
        {
            get
            {
                return this.isAnyTodoTaskActive;
            }
            set
            {
                // Notifies only on a real change, because the subscriber below assigns this on
                // every load.
                if (value != this.isAnyTodoTaskActive)
                {
                    this.isAnyTodoTaskActive = value;
                    this.OnPropertyChanged("IsAnyTodoTaskActive");
                }
            }
        }

        public bool ClickDocIsImplemented
        {
            get
            {
                return this.parent.ClickDocIsImplemented;
            }
        }

        public ToDoTaskSatisfactionSugest[] SatisfactoryTasks
        {
            get
            {
                return this.satisfactoryTasks;
            }

            private set
            {
                this.satisfactoryTasks = value;
                this.OnPropertyChanged("SatisfactoryTasks");
            }
        }

        public string SatisfactoryTasksCountLabel
        {
            get
            {
                return this.satisfactoryTasksCountLabel;
            }

            private set
            {
                this.satisfactoryTasksCountLabel = value;
                this.OnPropertyChanged("SatisfactoryTasksCountLabel");
            }
        }

        /// <summary>
        /// With a null parent no subscriptions are created.
        /// </summary>
        public SummaryMenuModel(ISummaryMenuModelParent parent)
        {
            this.parent = parent;
            if (parent != null)
            {
                int delaySeconds = 30;
                int periodSeconds = 60;
                // The throttle interval is Math.Min(30, 60) / 2 = 15 seconds by integer division;
                // the trace logs the same values the pipeline uses.
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Observable.refreshToDoTasks|{1}|per:{2}s|thr:{3}s", ssIntf.DisplayName, DateTime.Now.ToString("o"), periodSeconds, Math.Min(delaySeconds, periodSeconds) / 2));
                // Timer ticks come at 30 s and then every 60 s, and the 15 s throttle passes each
                // one 15 s later because ticks are far apart. Calendar-selection, segment and
                // click events are merged in; their values (-1, -2) are ignored by the Select. The
                // 3 s throttle collapses bursts into one query. Switch drops a query still running
                // when a newer trigger arrives.
                this.ToDoTasksSatisfactionSubscription = Observable.Timer(TimeSpan.FromSeconds((double)delaySeconds), TimeSpan.FromSeconds((double)periodSeconds))
                    .Throttle(TimeSpan.FromSeconds((double)(Math.Min(delaySeconds, periodSeconds) / 2)))
                    .Do(delegate (long tick)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|refreshToDoTasksSubscription.REFRESH_PERIOD|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                    })
                    .Merge(Observable.FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
                        .Where((EventPattern<PropertyChangedEventArgs> e) => "SelCalens".Equals(e.EventArgs.PropertyName))
                        .Select((EventPattern<PropertyChangedEventArgs> dummy) => -1L))
                    .Merge(this.parent.ChangedDateSegmentRefs.Select((DateSegmentRef[] dummy) => -2L))
                    .Merge(this.parent.ToDoTaskClickedObservable.Select((object dummy) => -2L))
                    .Throttle(TimeSpan.FromSeconds(3.0))
                    .Select((long foooo) => this.parent.GetSatisfactoryToDoTasksObservable((from cal in this.parent.SelCalens
                                                                                             select cal.Id).ToArray<Guid>(), new DateTime?(DateTime.Now), new DateTime?(DateTime.MaxValue))
                    .Catch((Exception ex) =>
                    {
                        // A failed query becomes a single null result, so the outer pipeline keeps
                        // running instead of ending on the error; the subscriber treats null as no
                        // tasks.
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|REFRESH TODOTASKS FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
                        return Observable.Return<ToDoTaskSatisfactionSugest[]>(null);
                    }))
                    .Switch()
                    .Subscribe(delegate (ToDoTaskSatisfactionSugest[] tasksWithSatisfactions)
                    {
                        // Throttle without a scheduler delivers on Rx's default scheduler, so this
                        // handler and the notifications it raises can run on a background thread.
                        // Diffing needs two non-null results: on the first result or after a null,
                        // only the baseline is stored and no refresh is sent.
                        if (this.tasksWithSatisfactionsPrevious == null || tasksWithSatisfactions == null)
                        {
                            this.tasksWithSatisfactionsPrevious = tasksWithSatisfactions;
                        }
                        else
                        {
                            ToDoTask[] currentTasks = (from ts in tasksWithSatisfactions
                                                       select ts.TodoTask).ToArray<ToDoTask>();
                            ToDoTask[] previousTasks = (from ts in this.tasksWithSatisfactionsPrevious
                                                        select ts.TodoTask).ToArray<ToDoTask>();
                            ToDoTask[] changedTasks = currentTasks.Except(previousTasks, new ToDoTaskComparer()).Concat(previousTasks.Except(currentTasks, new ToDoTaskComparer())).ToArray<ToDoTask>();
                            if (changedTasks.Any<ToDoTask>())
                            {
                                this.parent.RefreshPatientInfoTodoTasks(changedTasks);
                            }
                            this.tasksWithSatisfactionsPrevious = tasksWithSatisfactions;
                        }
                        // The count label is blank rather than "0" for a null or empty result.
                        if (tasksWithSatisfactions != null && tasksWithSatisfactions.Length != 0)
                        {
                            this.SatisfactoryTasksCountLabel = tasksWithSatisfactions.Length.ToString();
                        }
                        else
                        {
                            this.SatisfactoryTasksCountLabel = string.Empty;
                        }
                        // Assigned and notified on every result, even when the list is unchanged.
                        this.SatisfactoryTasks = tasksWithSatisfactions;
                    }, delegate (Exception ex)
                    {
                        // Query failures are already caught above; only errors escaping elsewhere
                        // in the pipeline reach here.
                        ValvivexContainer.FailException(ex, "refreshToDoTasksSubscription", new StackTrace(true), null, null);
                    });
                // Reacts only to CurrentCursorRef changes. It reads the cursor date, waits for 300
                // ms of quiet and skips a date equal to the last one. It then loads tasks for that
                // single day, and Switch drops a load superseded by a newer date.
                this.loadToDoTasksSubscription = Observable.FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
                    .Where((EventPattern<PropertyChangedEventArgs> e) => "CurrentCursorRef".Equals(e.EventArgs.PropertyName))
                    .Select((EventPattern<PropertyChangedEventArgs> dummy) => ((IDateSegmentRef)this.parent.CurrentCursorRef).Date)
                    .Throttle(TimeSpan.FromMilliseconds(300.0))
                    .DistinctUntilChanged<DateTime>()
                    .Select((DateTime x) => this.loadToDoTasksData(new ToDoTaskLoadDataCrate
                    {
                        StartDate = new DateTime?(x),
                        EndDate = new DateTime?(x)
                    }))
                    .Switch()
                    .Subscribe(delegate (ToDoTask[] toDoTasksServer)
                    {
                        // Null (including a failed load) or empty clears the flag and returns
                        // without touching validTasksFoundPrevious, so the next diff compares
                        // against the last non-empty result.
                        if (toDoTasksServer == null || toDoTasksServer.Length == 0)
                        {
                            this.IsAnyTodoTaskActive = false;
                            return;
                        }
                        // Keeps tasks with no calendar restriction, or sharing at least one id
                        // with the currently selected calendars.
                        toDoTasksServer = (from x in toDoTasksServer
                                           where x.Calendars == null || !x.Calendars.Any<Guid>() || (from cal in this.parent.SelCalens
                                                                                                     select cal.Id).ToArray<Guid>().Intersect(x.Calendars).Any<Guid>()
                                           select x).ToArray<ToDoTask>();
                        // A task is unresolved when ResolutionType is null or "NONE"; this query
                        // is lazy and is re-evaluated over the filtered array each time it is used
                        // below.
                        IEnumerable<ToDoTask> validTasks = from x in toDoTasksServer
                                                           where x.ResolutionType == null || x.ResolutionType == "NONE"
                                                           select x;
                        // The first non-empty load only sets the baseline; later loads send the
                        // symmetric difference to the parent as the first pipeline does.
                        if (this.validTasksFoundPrevious == null)
                        {
                            this.validTasksFoundPrevious = validTasks.ToArray<ToDoTask>();
                        }
                        else
                        {
                            IEnumerable<ToDoTask> changedTasks = validTasks.Except(this.validTasksFoundPrevious, new ToDoTaskComparer()).Concat(this.validTasksFoundPrevious.Except(validTasks, new ToDoTaskComparer()));
                            if (changedTasks.Any<ToDoTask>())
                            {
                                this.parent.RefreshPatientInfoTodoTasks(changedTasks.ToArray<ToDoTask>());
                            }
                            this.validTasksFoundPrevious = validTasks.ToArray<ToDoTask>();
                        }
                        if (validTasks.Any<ToDoTask>())
                        {
                            this.IsAnyTodoTaskActive = true;
                            return;
                        }
                        this.IsAnyTodoTaskActive = false;
                    });
            }
        }

        /// <summary>
        /// Each subscription is disposed and then nulled, so a second call does nothing; disposing
        /// stops the timer and detaches both parent event streams.
        /// </summary>
        public void Dispose()
        {
            if (this.loadToDoTasksSubscription != null)
            {
                this.loadToDoTasksSubscription.Dispose();
                this.loadToDoTasksSubscription = null;
            }
            if (this.ToDoTasksSatisfactionSubscription != null)
            {
                this.ToDoTasksSatisfactionSubscription.Dispose();
                this.ToDoTasksSatisfactionSubscription = null;
            }
        }

        /// <summary>
        /// Missing dates widen to DateTime.MinValue and MaxValue; a failed request is traced and
        /// yields a single null, which the subscriber treats as no tasks.
        /// </summary>
        private IObservable<ToDoTask[]> loadToDoTasksData(ToDoTaskLoadDataCrate data)
        {
            DateTime startDate = DateTime.MinValue;
            if (data.StartDate != null)
            {
                startDate = data.StartDate.Value;
            }
            DateTime endDate = DateTime.MaxValue;
            if (data.EndDate != null)
            {
                endDate = data.EndDate.Value;
            }
            return this.parent.GetToDoTasksObservable(startDate, endDate).Catch((Exception ex) =>
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|GETTODOTASKS FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
                return Observable.Return<ToDoTask[]>(null);
            });
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
