/*
 * The main window of eBooking. One instance is kept and reused for the next opening by the host
 * (MainWindowFactory). The window passes its size, handle, keys and closing to MainWindowModel,
 * shows the embedded forms of the model and opens the working-hours editor.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using CxControls;
using cz.valvivex.com.EBooking;
using EBooking.Forms;
using EBooking.FormsEmbeded;
using EBooking.WorkingHours;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace EBooking
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The switch is named after the lowercased type name and defaults to "1", so it is on
        /// unless the application configuration turns it off; it guards the traces of failed loads
        /// and of closing.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(MainWindow).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(MainWindow).ToString(), "1");

        /// <summary>
        /// The current DataContext, if it is a MainWindowModel; otherwise null, which is why every
        /// handler checks it first.
        /// </summary>
        private MainWindowModel model;
        /// <summary>
        /// Set only by Model_CloseNeeded just before Close, so Window_Closing can tell a host close
        /// from a user close, and RecycleMainWindow stops offering the window for reuse.
        /// </summary>
        private bool hostClosing;
        /// <summary>
        /// Assigning a new Disposable disposes the previous one, so a second InitModel (a new
        /// DataContext after load) drops the old model's subscriptions instead of stacking them.
        /// </summary>
        private readonly SerialDisposable modelSubscriptions = new SerialDisposable();
        /// <summary>
        /// The snapshot of the last applied command; null forces the next command to lay the days
        /// out again, which is why InitModel resets it.
        /// </summary>
        private CalendarControlSnapshot lastSnapshot;
        /// <summary>
        /// Time segments of every calendar-day loaded so far; each load replaces only the requested
        /// calendar-days and keeps the rest.
        /// </summary>
        private List<TimeSegmentWrapper> visibleTimeSegments = new List<TimeSegmentWrapper>();
        /// <summary>
        /// Appointments of every calendar-day loaded so far, merged the same way;
        /// CalendarControl_AppointmentUI looks up the stored original of an edited appointment here
        /// by Id.
        /// </summary>
        private List<AppointmentCli> visibleAppointments = new List<AppointmentCli>();

        public MainWindow()
        {
            InitializeComponent();
            // The newest window always becomes Instance, so RecycleMainWindow judges this one and
            // not an older one.
            Instance = this;
            DataContextChanged += MainWindow_DataContextChanged;
            calendarControl.NavigationCommandEvent += CalendarControl_NavigationCommandEvent;
            calendarControl.RequestLoadDateSegmentEntriesEvent += CalendarControl_RequestLoadDateSegmentEntriesEvent;
            // Cursor moves and selection changes go straight to the model; without a model they
            // are dropped.
            calendarControl.CursorChangedEvent += (s, e) => { if (model != null) model.CurrentCursorRef = e.CursorRef; };
            calendarControl.SelectedAppointmentChanged += (s, e) => { if (model != null) model.SelectedAppointment = e.SelectedAppointment; };
            calendarControl.AppointmentUI += CalendarControl_AppointmentUI;
        }

        /// <summary>The window last created; it is reused while it is open (see RecycleMainWindow).</summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>True when the last window can be shown again instead of creating a new one.</summary>
        public static bool RecycleMainWindow()
        {
            // After Window_Closed, Instance is null, and during a host close hostClosing is set,
            // so in both cases the host must create a new window.
            return Instance != null && Instance.IsLoaded && !Instance.hostClosing;
        }

        private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old model is unhooked first, so a replaced model can no longer activate, close
            // or resize this window.
            if (model != null)
            {
                model.ActivateNeeded -= Model_ActivateNeeded;
                model.CloseNeeded -= Model_CloseNeeded;
                model.MainWindowSizeChangeNeeded -= Model_MainWindowSizeChangeNeeded;
            }
            model = DataContext as MainWindowModel;
            if (model != null)
            {
                model.ActivateNeeded += Model_ActivateNeeded;
                model.CloseNeeded += Model_CloseNeeded;
                model.MainWindowSizeChangeNeeded += Model_MainWindowSizeChangeNeeded;
                // Messages of the model are shown as boxes owned by this window.
                model.MessageService = (text, caption) => MessageBox.Show(this, text, caption);
                // The current size is pushed at once, so the model can pick its layout before the
                // first SizeChanged arrives.
                model.MainWindowSize = new Size(ActualWidth, ActualHeight);
                // If the DataContext comes after Loaded, Window_Loaded has already run, so the
                // model is initialised here; before load, Window_Loaded does it. This way each
                // model is initialised once the window has a native handle.
                if (IsLoaded)
                {
                    InitModel();
                }
            }
        }

        private void InitModel()
        {
            // The handle is taken after load; WindowInteropHelper gives a zero handle before the
            // window's native source exists.
            model.WindowHandle = new WindowInteropHelper(this).Handle;
            model.SavingWindowPositionIsOn = true;
            model.Init(Dispatcher);
            // Cleared so the first command of this model always calls Navigate(Init), even if it
            // equals the previous model's last snapshot.
            lastSnapshot = null;
            // Both streams are moved to the UI thread with ObserveOn(Dispatcher) because they
            // touch the calendar control; the values of the focus stream are ignored, and each
            // value just focuses the calendar.
            modelSubscriptions.Disposable = new CompositeDisposable(
                model.CalendarControlCommand.ObserveOn(Dispatcher).Subscribe(ApplyCalendarControlCommand),
                model.FocusCalendarObserver.ObserveOn(Dispatcher).Subscribe(dummy => calendarControl.Focus()));
        }

        #region calendar control

        /// <summary>Applies a command of the model (settings, view, cursor, refresh) to the calendar control.</summary>
        private void ApplyCalendarControlCommand(CalendarControlCommand cmd)
        {
            // The shared extension applies the command first; orientation and grouping are then
            // set from the snapshot, so they always follow the command's snapshot.
            CalendarCntlExtensions.ApplycalendarControlCommand(calendarControl, cmd);
            CalendarControlSnapshot snapshot = cmd.CalendarControlSnapshot;
            calendarControl.Orientation = snapshot.CalendarControlOrientation == OrientationSwitchItemType.Horizontal
                ? CalendarCntl.CalendarOrientation.Horizontal : CalendarCntl.CalendarOrientation.Vertical;
            calendarControl.Grouping = snapshot.GroupByCalen ? CalendarCntl.DateSegmentGrouping.ByGroup : CalendarCntl.DateSegmentGrouping.ByDate;

            // Computed before the branches below, so either kind of move forces a new layout
            // further down.
            bool moveCursor = cmd.Cursor != null || cmd.Date != null;
            if (cmd.Cursor != null)
            {
                calendarControl.CursorRef = new DateTimeSegmentRef(cmd.Cursor.CalendarId, cmd.Cursor.DateTime);
            }
            else if (cmd.Date != null)
            {
                // A command with only a date keeps the calendar of the current cursor, or uses
                // Guid.Empty when there is no cursor.
                Guid calendarId = calendarControl.CursorRef != null ? calendarControl.CursorRef.CalendarId : Guid.Empty;
                calendarControl.CursorRef = new DateTimeSegmentRef(calendarId, cmd.Date.Value);
            }
            // a changed view (range, calendars, orientation...) or a moved cursor lays the days out again
            if (moveCursor || lastSnapshot == null || !lastSnapshot.Equals(snapshot))
            {
                calendarControl.Navigate(NavigationCommand.Init);
            }
            lastSnapshot = snapshot;

            if (cmd.RefreshCalenControlDates != null)
            {
                // Refresh and selection come after any re-layout, so they act on the days now
                // shown.
                calendarControl.RefreshDateSegments(cmd.RefreshCalenControlDates.Cast<IDateSegmentRef>().ToList());
            }
            if (cmd.Appointment != null)
            {
                calendarControl.SelectAppointment(cmd.Appointment);
            }
        }

        private void CalendarControl_NavigationCommandEvent(object sender, NavigationCommandEventArgs e)
        {
            model?.CalendarNavigation(e);
        }

        /// <summary>The control asks for the appointments and working hours of the shown days.</summary>
        private void CalendarControl_RequestLoadDateSegmentEntriesEvent(object sender, RequestLoadDateSegmentEntriesEventArgs e)
        {
            // Without a model the request is not answered at all.
            if (model == null)
            {
                return;
            }
            model.CreateCalendarDataToLoadRequest(new EventPattern<RequestLoadDateSegmentEntriesEventArgs>(sender, e), Dispatcher)
                .Subscribe(
                    request =>
                    {
                        // Materialised once because the predicate below scans it for every stored
                        // entry.
                        var requested = request.RequestedCalenSegments.ToList();
                        // Matches on calendar and calendar day, ignoring the time: for requested
                        // (A, day D), an appointment of calendar A at 14:00 on day D counts as
                        // requested.
                        Func<Guid, DateTime, bool> isRequested = (calendarId, date) => requested.Any(r => r.CalendarId == calendarId && r.Date.Date == date.Date);
                        // Missing arrays are treated as empty, so a day with no entries still
                        // clears what was stored for it.
                        var timeSegments = (request.TimeSegments ?? new TimeSegment[0]).Select(ts => new TimeSegmentWrapper(model, ts)).ToList();
                        var appointments = request.Appointments ?? new AppointmentCli[0];

                        // With days D1 and D2 stored and D2 requested, D1 entries are kept and D2
                        // entries are replaced by the new ones, so reloading a day never
                        // duplicates entries.
                        visibleTimeSegments = visibleTimeSegments.Where(ts => !isRequested(ts.CalendarId, ts.Date)).Concat(timeSegments).ToList();
                        visibleAppointments = visibleAppointments.Where(a => !isRequested(a.CalendarId, a.Date)).Concat(appointments).ToList();
                        model.VisibleTimeSegments = visibleTimeSegments;
                        model.VisibleAppointments = visibleAppointments.ToArray();

                        // The control gets only the new entries, matched to its request by
                        // RequestID; the model hears of the response after the control is filled.
                        calendarControl.LoadDateSegmentEntries(request.RequestID, requested, appointments, timeSegments);
                        model.ResponseLoadCalenSegmentEntries(request);
                    },
                    ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|RequestLoadDateSegmentEntries FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        /// <summary>New, edited, moved, resized and deleted appointments of the calendar control.</summary>
        private void CalendarControl_AppointmentUI(object sender, CalendarCntl.AppointmentUIEventArgs e)
        {
            // Commands without a model or without a visual appointment are ignored.
            if (model == null || e.Appointment == null)
            {
                return;
            }
            CalendarCntl.VisualAppointment va = e.Appointment;
            // The appointment as last loaded, found by Id; null for a new appointment or one
            // outside the loaded days.
            AppointmentCli original = visibleAppointments.FirstOrDefault(a => a.Id == va.Id);
            switch (e.Command)
            {
                case AppointmentUICommand.New:
                case AppointmentUICommand.NewResized:
                case AppointmentUICommand.NewCopy:
                    // AppBubbleForm is compared with true, so a null setting means the full form;
                    // a copied appointment always opens the full form.
                    if (model.AppBubbleForm == true && e.Command != AppointmentUICommand.NewCopy)
                    {
                        ShowNewAppointmentBubble(va, e.Command);
                    }
                    else
                    {
                        model.OpenEmbededAppointmentForm(new AppointmentCli(va, model.AppointmentConfig), new CalenCntlStub(calendarControl), e.Command, new VisualAppointmentStub(va));
                    }
                    break;
                case AppointmentUICommand.Edit:
                case AppointmentUICommand.EditNewPatient:
                    // An edit prefers the loaded original, and falls back to an appointment built
                    // from the visual one when the original is not in the cache.
                    model.OpenEmbededAppointmentForm(original ?? new AppointmentCli(va, model.AppointmentConfig), new CalenCntlStub(calendarControl), e.Command, new VisualAppointmentStub(va));
                    break;
                case AppointmentUICommand.ModifyEnd:
                    // moved or resized by the mouse or keyboard: saved with the new place and time
                    model.SetAppointment(va, original);
                    break;
                case AppointmentUICommand.Delete:
                    // Deleting an appointment missing from the loaded cache does nothing.
                    if (original != null)
                    {
                        model.CancelAppointment(original);
                    }
                    break;
            }
        }

        /// <summary>
        /// The quick bubble for a new appointment with its buttons: save stores what the user chose there,
        /// edit and new patient carry it on to the new-appointment form; closing it stores nothing.
        /// </summary>
        private void ShowNewAppointmentBubble(CalendarCntl.VisualAppointment va, AppointmentUICommand cmd)
        {
            var app = new AppointmentCli(va, model.AppointmentConfig);
            // A new appointment with an empty Id gets a fresh Guid before the bubble model and the
            // save see it.
            if (app.Id == Guid.Empty)
            {
                app.Id = Guid.NewGuid();
            }
            var bubbleModel = new NewAppointmentBubble2Model(model, app);
            // Without a visual day segment, the bubble gets an empty segment list.
            var bubble = new NewAppointmentBubble2(CalendarBrushes.GetCalendarBrushes(), cmd, bubbleModel, model.AnimationTime,
                va.VisualDateSegment != null ? new IDateSegment[] { va.VisualDateSegment } : new IDateSegment[0], new VisualAppointmentStub(va));
            // Modal; Escape or a click outside closes it without a button, and then the cast gives
            // null.
            var clicked = new CxMessageBox { Body = bubble, Buttons = bubble.Buttons }
                ._ShowAsDialogBub(calendarControl, ParkingMode.None, QuitMode.Escape | QuitMode.ClickOut) as CxButton;
            // Disposed before the result is used, so the bubble model is released on every path,
            // including cancel.
            bubbleModel.Dispose();
            if (clicked == null)
            {
                return;
            }
            // Equals is called on the string literal, so a button with a null Tag simply falls
            // through to saving.
            if ("editBt".Equals(clicked.Tag) || "newPacEditBt".Equals(clicked.Tag))
            {
                // still a new appointment: the form saves it without an original
                model.OpenEmbededAppointmentForm(app, new CalenCntlStub(calendarControl), AppointmentUICommand.New, new VisualAppointmentStub(va));
            }
            else
            {
                // Any other button saves the appointment as new, with no original.
                model.SetAppointment(app, null);
            }
        }

        private void CalendarControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The window's PreviewKeyDown tunnels before this one, so a key the model already took
            // there arrives here handled and is not passed on twice.
            if (model != null && !e.Handled)
            {
                e.Handled = model.CalendarControlPreviewKeyDown(e.Key, e.SystemKey);
            }
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Covers a DataContext set before load; a later DataContext is initialised in
            // MainWindow_DataContextChanged.
            if (model != null)
            {
                InitModel();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (model != null)
            {
                // The corners are sent from Left/Top and the actual size: Left 100 and width 800
                // give WindowX2 900. Moves without a resize are not reported here.
                model.MainWindowSize = e.NewSize;
                model.WindowX1 = Left;
                model.WindowY1 = Top;
                model.WindowX2 = Left + ActualWidth;
                model.WindowY2 = Top + ActualHeight;
            }
        }

        private void LeftPanel_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (model != null)
            {
                // The model learns whether the left panel's vertical scroll bar is currently
                // shown.
                model.LeftInfoPannelScrollVisible = ((ScrollViewer)sender).ComputedVerticalScrollBarVisibility == Visibility.Visible;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (model != null)
            {
                // Unlike the calendar handler, this overwrites Handled even when it was already
                // set.
                e.Handled = model.MainWindowPreviewKeyDown(e.Key, e.SystemKey);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (model != null)
            {
                // A close without hostClosing came from the user.
                if (!hostClosing)
                {
                    model.UserRequestedCloseWindow = true;
                }
                // The window bounds are saved on every close; the close itself is never cancelled
                // here.
                model.SaveConfiguration(new Rect(Left, Top, ActualWidth, ActualHeight));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Disposed first, so no command reaches the control after the window has closed.
            modelSubscriptions.Dispose();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Closed|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            if (model != null)
            {
                model.MainWindowClosed();
            }
            // Cleared only while Instance is still this window, so a newer window stays
            // registered.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Model_ActivateNeeded()
        {
            // A minimized window is restored first, since activating it alone would leave it
            // minimized.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        private void Model_CloseNeeded()
        {
            // Set before Close, so Window_Closing sees a host close and does not flag a user
            // close.
            hostClosing = true;
            Close();
        }

        private void Model_MainWindowSizeChangeNeeded(Size size, double left, double top, WindowState state)
        {
            // The state is set first, and the position and size after it.
            WindowState = state;
            Left = left;
            Top = top;
            Width = size.Width;
            Height = size.Height;
        }

        /// <summary>
        /// Each summary button only asks the model to open its embedded form, and does nothing
        /// without a model.
        /// </summary>
        private void PatientSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededPatientSummary();

        private void UnknownPatientSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededUnknownPatientSummary();

        private void AppointmentsSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededAppointmentsSummary();

        private void ClickDocAppForApprovalSum_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededClickDocAppForApprovalSum();

        private void EsSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededEsSummary();

        /// <summary>Opens or closes the e-services panel.</summary>
        private void EsButton_Click(object sender, RoutedEventArgs e) => model?.EsButtonClick();

        /// <summary>The range chosen in the switch (days shown: 1, 5, 7, 14, 31).</summary>
        private void RangeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only ComboBoxItem selections pass, and their Tag must be a string, since it is cast
            // before being given to the switch model.
            var item = (sender as ComboBox)?.SelectedItem as ComboBoxItem;
            if (model != null && item != null)
            {
                model.SelectorSwitchModel.SetSelectedValue((string)item.Tag);
            }
        }

        private void ToDoTaskSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededToDoTaskSummary();

        #region patient picker

        /// <summary>The picker's plus button: a new appointment of the active patient and activity at the cursor, or dragged from the button.</summary>
        private void ActivePatient_PlusButtonClick(object sender, MouseEventArgs e) => NewActivePatientAppointment(null);

        /// <summary>
        /// A drag passes the button as the drag source; a plain click passes null.
        /// </summary>
        private void ActivePatient_PlusButtonDrag(object sender, MouseEventArgs e) => NewActivePatientAppointment(sender as FrameworkElement);

        private void NewActivePatientAppointment(FrameworkElement dragSource)
        {
            // the model takes the calendar from the cursor
            if (model == null || model.CurrentCursorRef == null)
            {
                return;
            }
            AppointmentCli app = model.ActivePatientPlusButtonAction();
            // The model may give null, and then no appointment is started.
            if (app != null)
            {
                calendarControl.NewAppointment(app, dragSource);
            }
        }

        private void ActivePatient_PatientSummary(object sender, MouseEventArgs e) => model?.OpenEmbededPatientSummary();

        private void ActivePatient_PatientNoteButtonClick(object sender, MouseEventArgs e)
        {
            // as Alt+W: the note belongs to the active patient
            if (model != null && model.ActivePatient != null)
            {
                model.EditPatientNote();
            }
        }

        #endregion

        #region forms opened from the main window

        /// <summary>
        /// Every dialog opens 120 by 60 units right and down from the window's top-left corner,
        /// converted to screen coordinates.
        /// </summary>
        private Point FormPosition => PointToScreen(new Point(120, 60));

        private void GoToDate_Click(object sender, RoutedEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            // The dialog starts on the cursor's day, or today when there is no cursor.
            var form = new GoToDate(model.CurrentCursorRef != null ? model.CurrentCursorRef.Date : DateTime.Today);
            object date = this._ShowAsDialogWnd(form, FormPosition);
            // Only a returned DateTime moves the cursor; any other result, such as a cancel, is
            // ignored.
            if (date is DateTime)
            {
                model.CalendarControlMoveCursorDate((DateTime)date);
            }
        }

        private void DayNote_Click(object sender, RoutedEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            // The note form opens for the cursor's day, or today without a cursor.
            var form = new DayNoteForm { DataContext = new DayNoteFormModel(model, model.CurrentCursorRef != null ? model.CurrentCursorRef.Date : DateTime.Today) };
            this._ShowAsDialogWnd(form, FormPosition);
        }

        private void CalendarsManagement_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
            {
                this._ShowAsDialogWnd(new CalendarsManagement(model), FormPosition);
                // The calendar is refreshed after the dialog whatever it returned.
                model.RefreshCalendar();
            }
        }

        private void CalendarsGroups_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
            {
                this._ShowAsDialogWnd(new CalendarsGroupsManagement(model), FormPosition);
            }
        }

        private void CategoryTypes_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
            {
                this._ShowAsDialogWnd(new CategoryTypesForm(model.DataManager, CalendarBrushes.GetCalendarBrushes()), FormPosition);
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededPrint();

        private void Implementation_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
            {
                // Refreshes only when the dialog returns a boxed true.
                if (true.Equals(this._ShowAsDialogWnd(new ImplementationForm(new ImplementationFormModel(model)), FormPosition)))
                {
                    model.RefreshCalendar();
                }
            }
        }

        private void WorkingHoursExceptions_Click(object sender, RoutedEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            var form = new WorkingHoursExceptionsForm { DataContext = new WHExceptionsModel(model.DataManager, model, null) };
            // Refreshes only when the dialog returns exactly this string.
            if ("WorkingHoursExceptions".Equals(this._ShowAsDialogWnd(form, FormPosition)))
            {
                model.RefreshCalendar();
            }
        }

        #endregion

        /// <summary>Opens the rule-based working-hours editor for the logged user.</summary>
        private void WorkingHours_Click(object sender, RoutedEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            // The logged user's id is passed as a string.
            var whModel = new WorkingHoursMainModel(model.WHDataManager, model.LoginInfo.AisUserId.ToString(), model);
            // the editor's form initialises the model when it gets it as DataContext
            var window = new WorkingHoursWindow() { Owner = this, DataContext = whModel };
            window.ShowDialog();
            // Disposed after the modal editor closes, whatever the result.
            whModel.Dispose();
        }
    }
}
