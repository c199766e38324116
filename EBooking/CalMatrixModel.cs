/*
 * Keeps a calendar-matrix control in step with a parent calendar view model. The parent supplies
 * the cursor, the display range, pinned calendars and invalidation streams. Init wires several Rx
 * subscriptions. The main one gathers refresh triggers, throttles them, and snapshots the visible
 * dates on the dispatcher. It then fetches appointments, time segments or day notes on the thread
 * pool, computes workload, and hands it back to the control on the dispatcher. A per-date cache of
 * workload segments for the last loaded calendar lets later refreshes skip dates already fetched.
 * Other subscriptions align the matrix's dates with the cursor and display range, mirror the
 * panel-open state, and sync the matrix calendar count with the parent. Dispose detaches all of
 * them.
 */
namespace EBooking
{
    using CalendarCntl.Contract;
    using CalendarCntlTypes;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reactive.Concurrency;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Threading;
    using System.Reactive.Subjects;
    using System.Reactive.Linq;
    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using valvivex.lib;

	#region WorkLoad

	/// <summary>
	/// Pripravi calenmatrix pracovni zatez
	/// </summary>
	public class CalMatrixModel: INotifyPropertyChanged, IDisposable
    {
		/// <summary>
		/// Trace switch named after the lower-cased class name. Its default value is "1", so
		/// tracing is on unless configuration sets the switch otherwise. Every Trace.WriteLineIf in
		/// this class checks it.
		/// </summary>
		private static BooleanSwitch ssIntf  = new BooleanSwitch(typeof(CalMatrixModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(CalMatrixModel).ToString(), "1");
		
		/// <summary>
		/// Quiet period, in milliseconds, that the workload refresh pipeline waits after the last
		/// trigger before it recomputes. A burst of triggers therefore causes only one fetch.
		/// </summary>
		private const int THROTTLE_TIMEOUT_MATRIX = 800;

        private readonly ICalMatrixModelParent parent;
        /// <summary>
        /// The handler is kept in a field so Dispose can detach the same delegate instance from the
        /// parent.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;
		
		private System.IDisposable calMatrixCountSubscription = null;					// Subskription observeru pro vser potiji MV
		private System.IDisposable calMatrixCountSaveSubscription = null;				// Subskription observeru pro vser potiji MV pro ulozeni, aby neto puilo vickrat
		private System.IDisposable calendarControlChangedCurrentDateSubsription = null;
		private System.IDisposable calenMatrixRefreshWorkloadSubscription = null;
		private System.IDisposable calMatrixCollabsedSubscription = null;				// Subskribce pro sbaleni eS casti MV

		/// <summary>
		/// Set only by Init. Until then CalMatrixHeight returns NaN, and the other members that use
		/// it must not run.
		/// </summary>
		private IMatrixControl calMatrix = null;						// Roxhrani na control pro zobrazeeni matice agend
		/// <summary>
		/// Calendar whose workload was last applied to the control. It stays Guid.Empty until the
		/// first refresh completes. It decides whether the cached segments belong to the calendar
		/// now being shown.
		/// </summary>
		private Guid loadedCalendarId = Guid.Empty;

        /// <summary>
        /// Dictionary of reusable workloads, that have been obtained in preceding workload refresh.
        /// Key-Date of Reusable workload, Value - reusable workload segment.
        /// </summary>
        private readonly IDictionary<DateTime, WorkLoadSegment> loadedWorkLoadSegments = new Dictionary<DateTime, WorkLoadSegment>();

		/// <summary>
		/// Expects a non-null parent. The constructor subscribes to it at once, and the
		/// subscription is only removed in Dispose.
		/// </summary>
		public CalMatrixModel(ICalMatrixModelParent parent)
        {
            this.parent = parent;
            this.propertyChangedHandler = (oba, e) =>
            {
                // Reakce na zmeny vlastnosti parenta
                string propertyName = e.PropertyName;
                // Only these two parent properties affect the available height. Either one makes
                // listeners re-read CalMatrixHeight. Other property names are ignored here.
                switch (propertyName)
                {
                    case "ActualHeight":    // "ActualHeight" se meni po zmene vyska okna nebo jinych casti okna
                    case "CalendarsPanelItemModelsCount":   // "CalendarsPanelItemModelsCount" se meni po pinnuti casti eS.
                        if (this.PropertyChanged != null)
                        {
							System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "CalMatrixHeight", this.ToString(), DateTime.Now.ToString(@"o"), ""));
							this.PropertyChanged(this, new PropertyChangedEventArgs("CalMatrixHeight"));
                        }
                        break;
                }
            };
            this.parent.PropertyChanged += this.propertyChangedHandler;
        }

		#region Zmena vlastnosti

		/// <summary>
		/// Udalost pro zmenu vlastnosti
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Returns NaN, meaning no fixed height, unless the visible calendars do not fit. Each
        /// calendar needs 220 units plus a fixed 150. The space available is the parent's
        /// ActualHeight minus 175. When the calendars do not fit, the getter lowers the visible
        /// count until they do, pushes that count to the control, and returns the fitting height
        /// plus 5. Reading this property can therefore change the control.
        /// </summary>
        public double CalMatrixHeight
        {
            get
            {
                double result = double.NaN;
				if (calMatrix != null)
				{
					int countOfVisibleCalendars = calMatrix.GetCountOfVisibleCalendars();
					// Example: 3 visible calendars need 3*220+150 = 810.
					int calMatrixMinHeight = countOfVisibleCalendars * 220 + 150;
					// Example: a parent ActualHeight of 600 leaves 600-65-110 = 425.
					int calMatrixMaxHeight = (int)parent.ActualHeight - 65 - 110;

					if (calMatrixMinHeight > calMatrixMaxHeight)
					{
						// Musim snizit pocet agend tak, aby se vesla matice agen
						int countOfCalendardsByForm = 220;
						// Continuing the example, 2 calendars need 590, which is still above 425.
						// 1 calendar needs 370, which fits. So the loop stops at 1 and sets the
						// height to 370.
						while (countOfVisibleCalendars >= 1)
						{
							countOfVisibleCalendars--;
							calMatrixMinHeight = countOfVisibleCalendars * 220 + 150;
							if (calMatrixMinHeight <= calMatrixMaxHeight)
							{
								countOfCalendardsByForm = calMatrixMinHeight;
								break;
							}
						}

						// In the example the result is 375. If even zero calendars (150) do not
						// fit, the loop ends with count 0 and the initial 220 is kept, giving 225.
						result = countOfCalendardsByForm + 5;

						// The control is told to show the reduced count. It may then report the
						// new count on CalMatrixCountObservable, which feeds both the refresh
						// trigger and the save subscription in Init.
						calMatrix.SetCountOfCalendars(countOfVisibleCalendars);
					}
					else if (parent.CalendarsPanelItemModelsCount > 1)
					{
						// With more than one calendar panel item, the height is left unset even
						// when the calendars fit.
						result = double.NaN;
					}
				}
                return result;
            }
        }

        /// <summary>
        /// Returns currently selected calendar.
        /// </summary>
        public Guid CurrentCalendarID
        {
            get
            {
                // Needs both a pinned calendar and a cursor. Otherwise Guid.Empty is returned, and
                // the refresh pipeline then loads day notes only.
                if (this.parent.PinnedCalendars.Length > 0 && this.parent.CurrentCursorRef != null)
                {
                    return this.parent.CurrentCursorRef.CalendarId;
                }
                return Guid.Empty;
            }
        }

		/// <summary>
		/// Poslední zadané datum pro nastavení Work Week, Week nebo Two Weeks
		/// </summary>
		public DateTime? LastMatrixSelectedDate { get; private set; }

		/// <summary>
		/// Poslané datum do Calendar Contextu
		/// </summary>
		public DateTime? MatrixSelectedDateRequest
		{
			set
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SelectedDateRequest.set|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), value));

				// A null request moves nothing but is still recorded in LastMatrixSelectedDate.
				if (value != null)
				{
					// In a work-week range, Saturday and Sunday are not forwarded to the cursor.
					// They are still stored as the last selected date.
					if (this.parent.DisplayRangeEx == DisplayRangeTypeEx.WorkWeek)
					{
						if (value.Value.DayOfWeek != DayOfWeek.Saturday && value.Value.DayOfWeek != DayOfWeek.Sunday)
						{
							this.parent.CalendarControlMoveCursorDate(value.Value);
						}
					}
					else
					{
						this.parent.CalendarControlMoveCursorDate(value.Value);
					}
				}
				this.LastMatrixSelectedDate = value;
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SelectedDateRequest.set|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
			}
		}

		/// <summary>
		/// IDispose
		/// </summary>
		public void Dispose()
        {
            // The parent handler is removed first so no CalMatrixHeight notifications are raised
            // during teardown. Each subscription is then disposed and nulled, so a second Dispose
            // call finds nothing left to dispose.
            this.parent.PropertyChanged -= this.propertyChangedHandler;

			if (this.calMatrixCountSaveSubscription != null)
			{
				this.calMatrixCountSaveSubscription.Dispose();
				this.calMatrixCountSaveSubscription = null;
			}

			if (this.calMatrixCountSubscription != null)
			{
				this.calMatrixCountSubscription.Dispose();
				this.calMatrixCountSubscription = null;
			}

			if (this.calMatrixCollabsedSubscription != null)
			{
				this.calMatrixCollabsedSubscription.Dispose();
				this.calMatrixCollabsedSubscription = null;
			}

			if (this.calendarControlChangedCurrentDateSubsription != null)
			{
				this.calendarControlChangedCurrentDateSubsription.Dispose();
				this.calendarControlChangedCurrentDateSubsription = null;
			}

			if (this.calenMatrixRefreshWorkloadSubscription != null)
			{
				this.calenMatrixRefreshWorkloadSubscription.Dispose();
				this.calenMatrixRefreshWorkloadSubscription = null;
			}
		}

		#endregion

		#region Pracovni zatez

        /// <summary>
        /// inicializujo komponenty pracovni zateze
        /// </summary>
        /// <param name="dispatcher">Dispetcher instance of main window</param>
        /// <param name="matrixControl">CalenMatrix control</param>
        public void Init(Dispatcher dispatcher, IMatrixControl matrixControl)
		{ 
            // A plain Subject does not replay values. Its single OnNext at the end of Init
            // triggers the first refresh only because all the subscriptions already exist by then.
            Subject<object> initSubject = new Subject<object>();

            // The control must be assigned before the pipelines below are built, because their
            // lambdas and CalMatrixCountObservable dereference it.
            this.calMatrix = matrixControl;

            //---------------------
            // Chci pracovni zateze
            var calendarControlSelectedDatesObserver =
                Observable.FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
                .Where(x => (x.EventArgs.PropertyName == "CurrentCursorRef" || 
                x.EventArgs.PropertyName == "PinnedCalendars") && loadedCalendarId != CurrentCalendarID)
                .Select(dummy => new object());

            //-------------------------------
            // chc neplatn syp pracovni zatee s calenmatrixkontroly
            var invalidateCalMatrixRequest = parent.InvalidatedDateSegmentRefs
                .Do(invalidateddsrf => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.parent.InvalidatedDateSegmentRefs|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), string.Join<object>(",", invalidateddsrf))))
                .SelectMany(dsrs => dsrs.GroupBy(dsr => dsr.CalendarId).ToObservable())
                .Where(g => g.Key == this.loadedCalendarId)
                .ObserveOn(dispatcher)
                //---------------------------
                // Akce, pro neplatne syp pracovni zatee
                .Do(g =>
                {
                    // Only the group for the loaded calendar reaches this point, so these dates
                    // are invalidated for the calendar whose segments are cached.
                    var dates = g.Select(dsr => dsr.Date).ToList();

                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrix.ResetWorkload|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), string.Join(",", dates.ToArray())));

                    foreach (DateTime date in dates)
                    {
                        // Removing the dates from the cache makes getNonReusableDateSegmentRefs
                        // report them again. Because this stream is also merged as a trigger, the
                        // next refresh fetches them anew.
                        this.loadedWorkLoadSegments.Remove(date);
                    };

                    // This runs on the dispatcher, so the control and the cache dictionary are
                    // touched only on the UI thread.
                    this.calMatrix.ResetWorkload(dates);
                });

			//-------------------
			// chci poznamky dnu
			var invalidateDayNoteRequest = this.parent.InvalidatedDayNotesObserver
				.Do(invalidateDayNote => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.parent.InvalidatedDayNotesObserver|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), string.Join(",", invalidateDayNote))))
				.ObserveOn(dispatcher)
                //---------------------------
                // Akce, pro neplatne poznamky dnu
                .Do(g =>
                {
                    // Day-note invalidations clear the cached workload for each item's date
                    // whatever the calendar, because a cached segment includes day notes.
                    var dates = g.Select(date => date.Date).ToList();

                    foreach (DateTime date in dates)
                    {
                        this.loadedWorkLoadSegments.Remove(date);
                    };

                    this.calMatrix.ResetWorkloadDayNote(dates);
                });

            //------------------------------
            // Podsedi na stisknuti tlacitka
            this.calenMatrixRefreshWorkloadSubscription = this.calMatrix.VisibleDatesObservable
				.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENMATRIXREFRESHWORKLOADSUBSCRIPTION.calMatrix.VisibleDatesObservable|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"))))
				.Merge<object>(calendarControlSelectedDatesObserver.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENMATRIXREFRESHWORKLOADSUBSCRIPTION.topSelectedCalendarChanged|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")))))
				.Merge(this.calMatrix.CalMatrixCountObservable.Select(count => new object()).Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENMATRIXREFRESHWORKLOADSUBSCRIPTION.CalMatrixCountObservable|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")))))
				.Merge<object>(invalidateCalMatrixRequest.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENMATRIXREFRESHWORKLOADSUBSCRIPTION.invalidateCalMatrixRequest|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")))))
				.Merge<object>(invalidateDayNoteRequest.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENMATRIXREFRESHWORKLOADSUBSCRIPTION.invalidateCalMatrixRequest|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")))))
				.Merge(initSubject.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENMATRIXREFRESHWORKLOADSUBSCRIPTION.initSubject|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")))))
                .Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.calMatrix.PropertyChanged.SelectedDates|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"))))
                .Throttle(TimeSpan.FromMilliseconds(THROTTLE_TIMEOUT_MATRIX))
                .Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.calMatrix.PropertyChanged.SelectedDates.Throttle|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"))))
                .ObserveOn(dispatcher)
                .Select(dummy =>
                {
                    // This snapshot is taken on the dispatcher after the throttle. The visible
                    // dates, current calendar, reusable segments and dates still to fetch are all
                    // read from the control and the cache in one consistent moment. Each result is
                    // materialised with ToArray before the work moves to the thread pool.
                    var dates = this.calMatrix.VisibleDates.ToArray();
                    // Downstream there are three branches. With no calendar (Guid.Empty), only day
                    // notes are fetched, and every date gets an empty-calendar segment ref. With a
                    // calendar and uncached dates, only those dates are fetched. With everything
                    // cached, the stream is empty and the subscriber does not run, so neither the
                    // control nor the cache changes.
                    return new
                    {
                        SelectedDates = dates,
                        CalendarId = this.CurrentCalendarID,
                        ReusableWorkloads = this.getReusableWorkloads(this.CurrentCalendarID, dates).ToArray(),
                        NonReusableDates = this.getNonReusableDateSegmentRefs(this.CurrentCalendarID, dates).ToArray()
                    };
                })
				.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.calMatrix.PropertyChanged.SelectedDates.DateSegmentRefs|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), string.Join("^", x.SelectedDates))))
				.ObserveOn(ThreadPoolScheduler.Instance)
				.SelectMany(dsgs =>
                {
                    /* Získám data, to be used to construct workload of calmatrix */
                    return (dsgs.CalendarId == Guid.Empty ?
                            this.parent.GetDayNoteByDatesObservable(dsgs.SelectedDates)
                                       .Select(daynotes => new AppointmentsAndTimeSegments
                                        {
                                            Appointments = new AppointmentCli[] { },
                                            DayNotes = daynotes,
                                            TimeSegments = new TimeSegment[] { },
                                            RqCalenSegments = dsgs.SelectedDates.Select(date => new DateSegmentRef(Guid.Empty, date)).ToArray()
                                        })
                         : (dsgs.NonReusableDates.Length > 0 ?
                            this.parent.FetchAppointmentsAndTimeSegments(dsgs.NonReusableDates)
                            .Catch<AppointmentsAndTimeSegments, Exception>(ex =>
                            {
                                // A failed fetch is logged and turned into an empty sequence. That
                                // refresh is skipped, and the outer subscription keeps running for
                                // later triggers.
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|REFRESH MATRIX FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), ex.ToString()));
                                return Observable.Empty<AppointmentsAndTimeSegments>();
                            })
                         : Observable.Empty<AppointmentsAndTimeSegments>()))
                    .Select(workloadInfo => new
                    {
                        /* and return, not changed data parameters and fetched Data parameters */
                        Original = dsgs,
                        WorkloadInfo = workloadInfo,
                    });
                })
                .Select(info =>
                {

                    /* Vypočítám pracovní zátěž */
                    var appointments = info.WorkloadInfo.Appointments.ToList();
                    // This step runs on the thread pool, after the ObserveOn before SelectMany.
                    // Workload.GetWorkload therefore does not block the UI. DayNotes may be null,
                    // so it is replaced with an empty list.
                    var timeSegments = info.WorkloadInfo.TimeSegments.ToList();
                    var calenSegments = info.WorkloadInfo.RqCalenSegments.ToList();
                    var daynotes = info.WorkloadInfo.DayNotes != null ? info.WorkloadInfo.DayNotes.ToList() : new List<DayNote>();
                    return new
                    {
                        calenSegments,
                        Workload = Workload.GetWorkload(appointments, timeSegments, calenSegments, daynotes).ToArray(),
                        Info = info
                    };
                })
				.ObserveOn(dispatcher)
				.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.calMatrix.PropertyChanged.SelectedDates.WorkloadLoaded|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"))))
				.Subscribe(workloadResult =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.calMatrix.PropertyChanged.SelectedDates.+Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));

                    // The cache is rebuilt from this result alone. After a refresh it holds only
                    // the segments computed here, not the reused ones passed along from the
                    // snapshot.
                    this.loadedWorkLoadSegments.Clear();
                    // If there is nothing to show, SetWorkload is not called, but loadedCalendarId
                    // is still updated below.
                    if (workloadResult.Info.Original.ReusableWorkloads.Length > 0 ||
                        workloadResult.Workload.Length > 0)
                    {
                        // Reused cached segments are combined with the new ones. Union drops
                        // duplicates according to WorkLoadSegment's equality.
                        var combinedWorkLoadSegments =
                            workloadResult.Info.Original.ReusableWorkloads
                                          .Union(workloadResult.Workload);

                        this.calMatrix.SetWorkload(combinedWorkLoadSegments);

                        foreach (WorkLoadSegment workLoadSegment in workloadResult.Workload)
                        {
                            // Segments are keyed by their Date, the same key getReusableWorkloads
                            // looks up. A later segment with the same date replaces an earlier
                            // one.
                            this.loadedWorkLoadSegments[workLoadSegment.Date] = workLoadSegment;
                        }
                    }

                    /* Save this Calendar. If Loaded CalmMatrix was for pinned calendars, than I have to save Empty Guid.
                     * check condition in first filter */
                    this.loadedCalendarId = workloadResult.Info.Original.CalendarId;

					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|this.calMatrix.PropertyChanged.SelectedDates.-Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
				},
                ex => 
		            {
		                // An error reaching this point ends the refresh subscription. Only fetch
		                // errors are caught earlier in the chain.
		                ValvivexContainer.FailException(ex, "calenMatrixRefreshWorkloadSubscription", new StackTrace(true), null, null);
		            }
                );
            #endregion

            #region Pracovni zatez

            //--------------------------
            // Odchytím změnu "CurrentCursorRef", "DisplayRangeEx" nebo "FirstDayForDisplayRange" a srovnám datum v calenmatrix
            this.calendarControlChangedCurrentDateSubsription = Observable.FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
				.Where(x => x.EventArgs.PropertyName=="CurrentCursorRef" || x.EventArgs.PropertyName == "DisplayRangeEx" || x.EventArgs.PropertyName == "FirstDayForDisplayRange")
				.Select(ev => new { Date = (this.parent.CurrentCursorRef != null) ? this.parent.CurrentCursorRef.Date : DateTime.Today, 
					this.parent.DisplayRangeEx, 
					firstDayForDisplayRange = this.parent.FirstDayForDisplayRange
				})
				.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calendarControlChangedCurrentDate.DistinctUntilChanged|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), x.ToString())))
				.Throttle(TimeSpan.FromMilliseconds(200))
				.Do(x => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calendarControlChangedCurrentDate|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), x.ToString())))
				.ObserveOn(dispatcher)
				.Subscribe(
				selectedDate =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SelectedDatesObserver.+Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
					// The cursor date is the parent's cursor date, or today when there is no
					// cursor. The date list comes from generateSelectedDates and is throttled by
					// 200 ms, so rapid cursor or range changes rearrange the matrix once.
					List<DateTime> list = generateSelectedDates(selectedDate.Date, selectedDate.DisplayRangeEx, selectedDate.firstDayForDisplayRange);
					this.calMatrix.ArrangeCalenMatrix(selectedDate.Date, list);

					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SelectedDatesObserver.-Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
				},
				ex =>
				{
					ValvivexContainer.FailException(ex, "calendarControlChangedCurrentDateSubsription", new StackTrace(true), null, null);
				}
				);
			#endregion

            #region Kdy se mění rozměr CalenMatrix nebo se při el. studentské knize ukáže

			// Copies the parent's IsEsPanelOpen into the control's CalMatrixCollapsed flag on the
			// dispatcher whenever the parent raises that property.
			this.calMatrixCollabsedSubscription = Observable.FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
				.Where(x => x.EventArgs.PropertyName=="IsEsPanelOpen")
				.ObserveOn(dispatcher)
				.Subscribe(
				dummy =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrixCollabsedSubscription.+Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
					// While CalMatrixCollapsed is true, the save subscription below does not write
					// count changes back to the parent.
					this.calMatrix.CalMatrixCollapsed = this.parent.IsEsPanelOpen;
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrixCollabsedSubscription.-Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
				},
				ex =>
				{
					ValvivexContainer.FailException(ex, "calendarControlChangedCurrentDateSubsription", new StackTrace(true), null, null);
				}
				);
			#endregion

			#region Kdy se změní data z model (EventLog) do calenmatrix

			// Observable.Return adds the parent's current CalMatrixCount to the change
			// notifications. A stored count is therefore applied as soon as Init runs, not only on
			// a later change.
			this.calMatrixCountSubscription = Observable
                .FromEventPattern<PropertyChangedEventArgs>(this.parent, "PropertyChanged")
				.Where(x => x.EventArgs.PropertyName == "CalMatrixCount")
				.Select(evx => this.parent.CalMatrixCount)
                .Merge(
					Observable.Return(this.parent.CalMatrixCount)
				)
                .ObserveOn(dispatcher)
				.Subscribe(calMatrixCount =>
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrixCountSubscription.+Subscribe|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), calMatrixCount));

						// Jen pokud je property B_EventLog.CalMatrixCount nastavena tak se napni tlacitko na eS knize do CalenMatrix
						if (calMatrixCount.HasValue)
						{
							// A null count leaves the control's own count untouched.
							this.calMatrix.SetCountOfCalendars(calMatrixCount.Value);

							if (this.PropertyChanged != null)
							{
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "CalMatrixHeight", this.ToString(), DateTime.Now.ToString(@"o"), ""));
								// The height depends on the visible calendar count, so bindings
								// are told to re-read it.
								this.PropertyChanged(this, new PropertyChangedEventArgs("CalMatrixHeight"));
							}
						}

						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrixCountSubscription.-Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
					},
				ex =>
				{
					ValvivexContainer.FailException(ex, "calendarControlChangedCurrentDateSubsription", new StackTrace(true), null, null);
				}
				);
			#endregion

			#region Ukládání velikosti MV do propery B_EventLog
			// This subscription has no ObserveOn. It runs on whatever thread the control raises
			// CalMatrixCountObservable.
			this.calMatrixCountSaveSubscription = this.calMatrix.CalMatrixCountObservable
				.Subscribe(
					calMatrixCount =>
						{
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrixCountSaveSubscription.+Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));

							// Counts reported while the matrix is collapsed are not saved, so the
							// parent keeps the last count seen while it was expanded.
							if (!this.calMatrix.CalMatrixCollapsed)
							{
								// Writes only when the parent has no count yet or holds a
								// different one. An unchanged count is never written back.
								if ((this.parent.CalMatrixCount != null && this.parent.CalMatrixCount.Value != calMatrixCount) || this.parent.CalMatrixCount == null)
								{
									Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|saving new calMatrixCount|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString(@"o"), calMatrixCount));
									this.parent.CalMatrixCount = calMatrixCount;
								}
							}
							
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calMatrixCountSaveSubscription.-Subscribe|{1}", ssIntf.DisplayName, DateTime.Now.ToString(@"o")));
						},
					ex =>
					{
						ValvivexContainer.FailException(ex, "calMatrixCountSaveSubscription", new StackTrace(true), null, null);
					}
				);
			#endregion
			// Must stay the last step of Init, after the refresh subscription exists, or the
			// initial workload load is lost.
			initSubject.OnNext(new object());	// Vynutim vygenerování pracovní zátěže
		}

		#region Generovaní vybraneho datum

		/// <summary>
		/// Get list of dates, that has to be synchronized with calenmatrix.
		/// </summary>
		/// <param name="selectedDate">SelectedDate.</param>
		/// <param name="displayRangeTypeEx">Selected DisplayRangeEx.</param>
		/// <param name="firstDisplayedDay">First displayed day in calenmatrix.</param>
		/// <returns>List of dates for synchronization.</returns>
		private static List<DateTime> generateSelectedDates(DateTime selectedDate, DisplayRangeTypeEx displayRangeTypeEx, DateTime firstDisplayedDay)
		{
			// Dates for the range that contains selectedDate. Any range value not handled below
			// returns an empty list.
			List<DateTime> list = new List<DateTime>();
			switch (displayRangeTypeEx)
			{
				case DisplayRangeTypeEx.Day:
					list.Add(selectedDate);
					break;
				case DisplayRangeTypeEx.Month:
					// Month: every day from the 1st up to, but not including, the 1st of the next
					// month. A 30-day month yields 30 dates at midnight.
					DateTime dt01 = new DateTime(selectedDate.Year, selectedDate.Month, 1);
					for (DateTime lastDay = dt01.AddMonths(1); dt01 < lastDay; dt01 = dt01.AddDays(1))
					{
						list.Add(dt01);
					}
					break;
				case DisplayRangeTypeEx.WorkWeek:
				case DisplayRangeTypeEx.Week:
					DateTime mon;
					int daysCount;
					// Moves back to the Monday of the selected date's week, treating Sunday as the
					// week's last day. Example: a Sunday goes back 6 days. The time of day of
					// selectedDate is kept.
					switch (selectedDate.DayOfWeek)
					{
						case DayOfWeek.Monday:
							mon = selectedDate.AddDays(0);
							break;
						case DayOfWeek.Tuesday:
							mon = selectedDate.AddDays(-1);
							break;
						case DayOfWeek.Wednesday:
							mon = selectedDate.AddDays(-2);
							break;
						case DayOfWeek.Thursday:
							mon = selectedDate.AddDays(-3);
							break;
						case DayOfWeek.Friday:
							mon = selectedDate.AddDays(-4);
							break;
						case DayOfWeek.Saturday:
							mon = selectedDate.AddDays(-5);
							break;
						case DayOfWeek.Sunday:
							mon = selectedDate.AddDays(-6);
							break;
						default:
							throw new ArgumentException("DayOfWeek default case");
					}
					if (displayRangeTypeEx == DisplayRangeTypeEx.WorkWeek)
					{
						// Work week has 5 days, Monday to Friday. Week has 7 days, Monday to
						// Sunday.
						daysCount = 5;
					}
					else
					{
						daysCount = 7;
					}
					for (int t = 0; t < daysCount; t++)
					{
						list.Add(mon.AddDays(t));
					}
					break;
				case DisplayRangeTypeEx.TwoWeeks:
					// Od prvni zobrazene agendy unktualizovat CalenMatrix
					for (int days = 14, i = 0; i < days; i++)
					{
						// Two weeks: 14 consecutive days from firstDisplayedDay. selectedDate is
						// not used in this case.
						list.Add(firstDisplayedDay.AddDays(i));
					}
					break;
			}
			return list;
		}
		#endregion

		#region
		/// <summary>
		/// Return all existing dateRef for calendar, that is not contained in saved workloads.
		/// </summary>
		/// <param name="calendarId">Id of Calendar.</param>
		/// <param name="dates">List of dates.</param>
		/// <returns>List of date references.</returns>
		private IEnumerable<DateSegmentRef> getNonReusableDateSegmentRefs(Guid calendarId, IEnumerable<DateTime> dates)
		{
			foreach (var date in dates)
			{
				// If the calendar differs from the loaded one, every date is returned, since the
				// cache belongs to the other calendar. Otherwise only dates missing from the cache
				// are returned. Example: cache holds Monday and Tuesday, and Monday to Friday are
				// visible, so Wednesday to Friday are returned.
				if (calendarId != this.loadedCalendarId || this.loadedWorkLoadSegments.ContainsKey(date) == false)
				{
					yield return new DateSegmentRef(calendarId, date);
				}
			}
		}

		/// <summary>
        /// Get Workloads, that has been previously loaded from database, and can be reused in calenmatrix.
        /// </summary>
        /// <param name="calendarId">Calendar of requested Calenmatrix.</param>
		/// <param name="dates">Dates, displayed in calenmatrix.</param>
		/// <returns>Workloads, that can be reused in calenmatrix.</returns>
		private IEnumerable<WorkLoadSegment> getReusableWorkloads(Guid calendarId, IEnumerable<DateTime> dates)
		{
            // Yields nothing for a calendar other than the loaded one. For the same calendar it
            // yields cached segments for the visible dates, looked up by date part. In the example
            // above that is Monday and Tuesday. The result is complementary to
            // getNonReusableDateSegmentRefs.
            if (calendarId == this.loadedCalendarId)
            {
                foreach (var date in dates)
                {
                    WorkLoadSegment workload;
                    if (this.loadedWorkLoadSegments.TryGetValue(date.Date, out workload))
                    {
                        yield return workload;
                    }
                }
            }
        }
        #endregion
    }
#endregion
}
