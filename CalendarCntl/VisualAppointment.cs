/*
 * Draws one calendar appointment as a WPF element and handles its mouse and keyboard interaction:
 * pointing, selection, moving by keyboard or drag, resizing and editing. The element normally sits
 * in its date segment's appointment container. While it is moved, dragged or resized, BringTop
 * moves it to the shared top layer and BringBack returns it, converting positions through screen
 * coordinates so it does not jump. PrimaryRect maps BeginTime and EndTime to a rectangle using the
 * host's HourCellSize and orientation. The drop, drag and resize paths turn rectangles back into
 * times snapped to units. Host callbacks (UIStartModifyAppointment, UIFinishModifyAppointment,
 * UIFinishNewAppointment) can refuse a change with a null result, which rolls back to the snapshot
 * SaveState took when the interaction began. A non-None UICommand marks an appointment that has
 * not yet been saved; cancelling one removes it instead of restoring it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using System.Diagnostics;
using System.Windows.Media.Effects;
using CxLibrary;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Globalization;
using cz.valvivex.com.EBooking;

namespace CalendarCntl
{
    /// <summary>
    /// Both the visual and the data holder of one appointment. It keeps its own copies of the
    /// IAppointment values, so changes made elsewhere reach it only through RefreshState,
    /// UpdateEventsContent or the UI* methods.
    /// </summary>
    public class VisualAppointment : FrameworkElement, IAppointment, IDocument, IDateSegmentRef
    {
        /// <summary>
        /// Opacity used while the appointment is moved or dragged (StartMove, StartDrag, NewCopy).
        /// Drop and cancel paths set Opacity back to 1.0.
        /// </summary>
        internal static float DragOpacity = 0.75f;

        /// <summary>
        /// Trace switch whose name is the lower-cased type name, with "1" as its default value. In
        /// this class it is read only when ReAttach logs an ArgumentException.
        /// </summary>
        private static BooleanSwitch ssIntf =
            new BooleanSwitch(typeof(VisualAppointment).Name.ToLowerInvariant(),
                "Protokoluje rozhranni " + typeof(VisualAppointment).ToString(), "1");

        internal int Column;
        internal int Deep;
        internal bool ForceDrop;
        /// <summary>
        /// Appointments shown together with this one. Draw reads Group[0] when a selected free
        /// appointment is painted, so the list must hold at least one entry in that state.
        /// </summary>
        internal List<VisualAppointment> Group;
        /// <summary>
        /// False while an edit is open (UIStartEdit, UIReArrange). Set to true when the edit ends
        /// through UICancel, UIDeleted or UISaved.
        /// </summary>
        internal bool IsUIDone;
        internal bool MouseLeaveSkip;

        internal int Row;
        private string[] appLabels;
        /// <summary>
        /// Count of translate animations still running in AnimateMoveToCursor. AnimationCompleted
        /// decrements it, and WaitForAnimationComplete polls it.
        /// </summary>
        private int _animlevel;
        /// <summary>
        /// Snapshot taken by SaveState when a drag, move or edit starts. RestoreState feeds it back
        /// through RefreshState to undo the change.
        /// </summary>
        private Appointment _appstate;
        /// <summary>
        /// Rect.Empty means no explicit layout rectangle has been set, so ArrangeRect falls back to
        /// PrimaryRect.
        /// </summary>
        private Rect _arrangerect = Rect.Empty;
        private Rect _calcrect = Rect.Empty;
        /// <summary>
        /// Offset of the grab point inside the element when a drag starts. MoveDrag and DoDrop
        /// subtract it so the same spot stays under the pointer.
        /// </summary>
        private Point _dragxyo;
        private bool _isdraged;
        private bool _ismoved;
        private bool _ispointed;
        private bool _isresized;
        private bool _isselected;
        /// <summary>
        /// EndTime saved when a resize starts, so CancelResize can put it back.
        /// </summary>
        private TimeSpan _resizeendtime;
        /// <summary>
        /// Base z-order exposed as Level. When the pointer leaves, IsPointed restores Panel.ZIndex
        /// to this value.
        /// </summary>
        private int _zorder;

        private bool isEventEmail;
        private bool isEventNote;
        private bool isEventSms;
        private bool isEventTodoTask;
        private bool isEventFromClickDoc;
        /// <summary>
        /// Backing field for ParticipationBySmsReply. RefreshState does not copy it; only the
        /// constructors and UpdateEventsContent change it.
        /// </summary>
        private ParticipationBySmsReply participationBySmsReply = ParticipationBySmsReply.Unknown;

        /// <summary>
        /// Builds the visual from existing appointment data. Duration is not copied, so it stays 0,
        /// and Time falls back to the working-time unit for free appointments.
        /// </summary>
        internal VisualAppointment(VisualDateSegment ds, IAppointment iapp, string[] AppLabels) : this()
        {
            appLabels = AppLabels;
            VisualDateSegment = ds;
            CalendarId = iapp.CalendarId;
            Id = iapp.Id;
            FreeAppointment = iapp.FreeAppointment;
            Date = iapp.Date;
            BeginTime = iapp.BeginTime;
            EndTime = iapp.EndTime;
            Activity = iapp.Activity;
            Note = iapp.Note;

            Color = iapp.Color;
            Source = iapp.Source;
            PrivateEvent = iapp.PrivateEvent;
            Label = iapp.Label;
            MaxPatientNum = iapp.MaxPatientNum;
            WebSynchronized = iapp.WebSynchronized;
            PreAppointment = iapp.PreAppointment;
            ClickDocNotifyOff = iapp.ClickDocNotifyOff;

            // Patients is copied into a list owned by this instance. When the source has no
            // patients it stays null, and the drawing and text code checks for that.
            if (iapp.Patients != null)
                Patients = iapp.Patients.ToList();

            PresenceState = iapp.PresenceState;
            ParticipationConfirmed = iapp.ParticipationConfirmed;
            participationBySmsReply = iapp.ParticipationBySmsReply;

            isEventEmail = iapp.IsEventEmail;
            isEventSms = iapp.IsEventSms;
            isEventNote = iapp.IsEventNote;
            isEventTodoTask = iapp.IsEventTodoTask;
            isEventFromClickDoc = iapp.IsEventFromClickDoc;
            Email = iapp.Email;
            Phone = iapp.Phone;
        }

        /// <summary>
        /// Creates a brand-new appointment in segment ds. It gets a new Guid, its calendar and date
        /// come from the segment, and it ends at time + duration; for example 9:00 with 0:30 gives
        /// 9:00-9:30. unitt becomes Duration in minutes, which Time uses for free appointments.
        /// </summary>
        internal VisualAppointment(VisualDateSegment ds, bool free, TimeSpan time, TimeSpan duration, string label,
            string activity,
            string notice, int unitt = 0, AppointmentFace cols = AppointmentFace.Default,
            AppointmentSource src = AppointmentSource.ExternalData, IList<IPatient> patients = null,
            bool eventSms = false, bool eventEmail = false, bool eventNote = false, bool eventTodoTask = false, string email = "", string phone = "", string[] appLabels = null, 
            bool eventFromClickDoc = false) : this()
        {
            VisualDateSegment = ds;

            CalendarId = ds.CalendarId;
            Id = Guid.NewGuid();
            FreeAppointment = free;
            Date = ds.Date;
            BeginTime = time;
            EndTime = time + duration;

            Label = label;
            Activity = activity;
            Note = notice;

            Color = cols;
            Source = src;

            PrivateEvent = false;
            Duration = unitt;
            MaxPatientNum = 1;
            WebSynchronized = false;
            PreAppointment = false;
            ClickDocNotifyOff = false;
            Patients = patients;
            PresenceState = PresenceState.Unknown;
            ParticipationConfirmed = false;
            participationBySmsReply = ParticipationBySmsReply.Unknown;

            isEventSms = eventSms;
            isEventEmail = eventEmail;
            isEventNote = eventNote;
            isEventTodoTask = eventTodoTask;
            isEventFromClickDoc = eventFromClickDoc;
            Email = email;
            Phone = phone;
            AppLabels = appLabels;
        }

        /// <summary>
        /// Shared setup for both constructors. Aliased edges keep the one-pixel frame lines crisp.
        /// Focus is off until IsSelected turns it on, so unselected appointments don't take
        /// keyboard input.
        /// </summary>
        private VisualAppointment()
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            FocusVisualStyle = null;
            Focusable = false;

            UICommand = AppointmentUICommand.None;
        }

        public string Activity { get; internal set; }

        public string[] AppLabels
        {
            get { return appLabels; }
            set { appLabels = value; }
        }

        public Guid AppointmentCopySourceId { get; set; }

        public TimeSpan BeginTime { get; internal set; }
        public Guid CalendarId { get; internal set; }
        public AppointmentFace Color { get; internal set; }
        public DateTime Date { get; internal set; }
        public int Duration { get; internal set; }
        public string Email { get; private set; }
        public TimeSpan EndTime { get; internal set; }
        public bool FreeAppointment { get; internal set; }
        public Guid Id { get; set; }

        /// <summary>
        /// True when the element's top-left lies more than 2 pixels before the visible grid along
        /// the time axis. Both rectangles are in screen coordinates: the grid is taken from
        /// LayerAppointments and GridRect, the element from its own origin and ArrangeRect size.
        /// </summary>
        public bool IsAboveView
        {
            get
            {
                var v = new Rect(Base.LayerAppointments.PointToScreen(new Point(0, 0)), Base.GridRect.Size);
                var h = Base.Orientation == CalendarOrientation.Horizontal;
                var a = new Rect(PointToScreen(new Point(0, 0)), ArrangeRect.Size);
                if (h)
                {
                    if (a.Top + 2 < v.Top)
                        return true;
                }
                else
                {
                    if (a.Left + 2 < v.Left)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True while a mouse drag-drop is in progress. The first switch to true snapshots the
        /// appointment for rollback, and any change clears the host's tooltip owner so no tooltip
        /// stays open during or after the drag.
        /// </summary>
        public bool IsDraged
        {
            get { return _isdraged; }
            private set
            {
                if (_isdraged == value)
                    return;

                _isdraged = value;

                if (value)
                    SaveState();

                Base.TooltipAppointment = null;
            }
        }

        public bool IsEventEmail
        {
            get { return isEventEmail; }
        }

        public bool IsEventNote
        {
            get { return isEventNote; }
        }

        public bool IsEventSms
        {
            get { return isEventSms; }
        }

        public bool IsEventTodoTask
        {
            get { return isEventTodoTask; }
        }

        public bool IsEventFromClickDoc
        {
            get { return isEventFromClickDoc; }
        }

        /// <summary>
        /// True during a keyboard or cursor-driven move. It snapshots on start like IsDraged.
        /// BasicState and UpdateMouseCursor treat a moved appointment specially.
        /// </summary>
        public bool IsMoved
        {
            get { return _ismoved; }
            private set
            {
                if (_ismoved == value)
                    return;

                _ismoved = value;

                if (value)
                    SaveState();

                Base.TooltipAppointment = null;
            }
        }

        /// <summary>
        /// Converts the rendered rectangle to screen coordinates and asks
        /// FindVisualAppointmentAsDropTarget whether another appointment occupies the same time
        /// band in the segment under it.
        /// </summary>
        public bool IsOverlapped
        {
            get
            {
                var r = RenderRect;
                r = new Rect(PointToScreen(r.Location), r.Size);

                var va = FindVisualAppointmentAsDropTarget(r);
                if (va == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Setting true adds a frozen drop shadow and starts the tooltip timer; setting false hides
        /// the tooltip, removes the effect and restores the Level z-order. Setting true while
        /// already pointed only restarts the tooltip.
        /// </summary>
        public bool IsPointed
        {
            get { return _ispointed; }
            internal set
            {
                if (value == _ispointed)
                    if (value)
                    {
                        StartTooltip();
                    }

                if (value != _ispointed)
                {
                    _ispointed = value;

                    if (value)
                    {
                        var e = new DropShadowEffect();
                        e.Direction = 320;
                        e.ShadowDepth = 5.0;
                        e.Opacity = 0.5;
                        // A frozen effect cannot be changed afterwards and may be shared by WPF
                        // without change tracking.
                        e.Freeze();

                        Effect = e;
                        InvalidateVisual();

                        StartTooltip();
                    }
                    else
                    {
                        HideTooltip();

                        Effect = null;
                        Panel.SetZIndex(this, Level);
                        InvalidateVisual();
                    }
                }

                // Keeps a pointed appointment above its neighbours. 999 is the z-index also used
                // for the selected appointment in ForceRedraw.
                if (value && Panel.GetZIndex(this) < 999) Panel.SetZIndex(this, 999);
            }
        }

        public bool IsResized
        {
            get { return _isresized; }
            private set { _isresized = value; }
        }

        /// <summary>
        /// Enforces single selection through Base.SelectedAppointment. Selecting this one resets
        /// the previous selection with BasicState(true); deselecting clears the host's reference
        /// only if it still points here.
        /// </summary>
        public bool IsSelected
        {
            get { return _isselected; }
            internal set
            {
                if (_isselected != value)
                {
                    var ua = Base.SelectedAppointment;

                    if (value)
                    {
                        // The host reference is cleared before BasicState runs. The old
                        // appointment's IsSelected setter then finds ua != itself and leaves
                        // Base.SelectedAppointment alone for this one to take.
                        if (ua != null && ua != this)
                        {
                            Base.SelectedAppointment = null;
                            ua.BasicState(true);
                        }

                        IsPointed = true;
                        _isselected = true;
                        Base.SelectedAppointment = this;
                        HideTooltip();

                        // Becoming focusable lets the selected appointment receive the Ctrl+arrow,
                        // Return and Delete keys handled in OnKeyDown.
                        Focusable = true;
                        SetFocus();
                        UpdateMouseCursor();
                    }
                    else
                    {
                        _isselected = false;
                        if (ua == this)
                            Base.SelectedAppointment = null;
                        ReleaseFocus();

                        Focusable = false;
                        UpdateMouseCursor();
                    }

                    if (value && Panel.GetZIndex(this) < 999) Panel.SetZIndex(this, 999);
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Time overlap with any other appointment in the first segment that has the same calendar
        /// and date. Intervals that only touch do not count: 9:00-10:00 and 10:00-11:00 give false,
        /// 9:00-10:00 and 9:30-11:00 give true.
        /// </summary>
        public bool IsTimeOverlapped
        {
            get
            {
                var retVal = false;

                foreach (var vds in Base.VisualDateSegments)
                    if (vds.CalendarId == CalendarId)
                        if (vds.Date == Date)
                        {
                            foreach (var vai in vds.VisualAppointments)
                                if (vai != this)
                                    if (!(vai.EndTime <= BeginTime) && !(vai.BeginTime >= EndTime))
                                    {
                                        retVal = true;
                                        break;
                                    }
                            // Only the first matching segment is scanned, even if no overlap was
                            // found in it.
                            break;
                        }
                return retVal;
            }
        }

        public bool IsUIActive
        {
            get { return Base.UIActiveAppointment == this; }
        }

        public string Label { get; set; }
        public int MaxPatientNum { get; set; }
        public string Note { get; internal set; }
        public IList<IPatient> Patients { get; internal set; }
        public string Phone { get; private set; }
        public bool PreAppointment { get; internal set; }
        public bool ClickDocNotifyOff { get; internal set; }
        public PresenceState PresenceState { get; set; }
        public DateTime PresenceStateDate { get; internal set; }
        public bool ParticipationConfirmed { get; set; }

        public ParticipationBySmsReply ParticipationBySmsReply
        {
            get { return participationBySmsReply; }
        }

        public bool PrivateEvent { get; internal set; }
        public AppointmentSource Source { get; internal set; }

        /// <summary>
        /// Length used to place an appointment while it is moved. Timed appointments return EndTime
        /// - BeginTime. Free appointments use Duration minutes, then the working time's UnitTime,
        /// then 60 / UnitsPerHour with integer division. For example, 4 units per hour gives 15
        /// minutes.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                if (FreeAppointment)
                {
                    var r = Duration;
                    if (r <= 0)
                    {
                        var vwt = Base.FindVisualWorkingTime(this);
                        if (vwt != null)
                            r = vwt.UnitTime;
                    }
                    if (r <= 0)
                        r = 60 / Base.UnitsPerHour;

                    return TimeSpan.FromMinutes(r);
                }
                return EndTime - BeginTime;
            }
        }

        public VisualDateSegment VisualDateSegment { get; private set; }
        /// <summary>
        /// Looked up on the host at every access, not cached.
        /// </summary>
        public VisualWorkingTime VisualWorkingTime => Base.FindVisualWorkingTime(this);
        public bool WebSynchronized { get; internal set; }

        /// <summary>
        /// Layout rectangle in the current parent's coordinates. Setting it calls Arrange directly,
        /// so the element moves at once without a layout pass from the container.
        /// </summary>
        internal Rect ArrangeRect
        {
            get
            {
                if (_arrangerect == Rect.Empty)
                    return PrimaryRect;
                return _arrangerect;
            }
            set
            {
                _arrangerect = value;
                Arrange(value);
            }
        }

        /// <summary>
        /// Rectangle used for layout calculations. In horizontal orientation the stored rectangle
        /// is used with a minimum height of one character height + 4. In vertical orientation left
        /// and width come from PrimaryRect (minimum width one character height + 4) and top and
        /// height come from the stored rectangle. When nothing is stored it returns PrimaryRect.
        /// </summary>
        internal Rect CalcRect
        {
            get
            {
                var r = PrimaryRect;
                if (_calcrect == Rect.Empty) return r;

                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    r = new Rect(_calcrect.Left, _calcrect.Top, _calcrect.Width, _calcrect.Height);
                    if (r.Height < Base.AppointmentXCharSize.Height) r.Height = Base.AppointmentXCharSize.Height + 4;
                    return r;
                }

                if (r.Width < Base.AppointmentXCharSize.Height) r.Width = Base.AppointmentXCharSize.Height + 4;
                r = new Rect(r.Left, _calcrect.Top, r.Width, _calcrect.Height);

                return r;
            }
            set { _calcrect = value; }
        }

        /// <summary>
        /// Cursor shown while moving or dragging on the top layer; otherwise null. Outside any
        /// working time with the WorkingTimeOnly style it shows CursorDropOut. Over another
        /// appointment with the Overlaped or Serial style it shows CursorDropOverlap. In all other
        /// cases it shows CursorDrop.
        /// </summary>
        internal Cursor DropCursor
        {
            get
            {
                if (IsMoved || IsDraged)
                    if (IsOnTop)
                    {
                        // The rendered rectangle is converted to screen coordinates because both
                        // drop-target searches compare screen rectangles.
                        var r = RenderRect;
                        var p = PointToScreen(r.TopLeft);
                        r = new Rect(p.X, p.Y, r.Width, r.Height);

                        var bs = Base.AppointmentDropStyle;
                        var vwt = FindVisualVisualWorkingTimeAsDropTarget(r);

                        if (vwt == null && (bs & AppointmentDropStyle.WorkingTimeOnly) ==
                            AppointmentDropStyle.WorkingTimeOnly)
                            return CalendarCntl.CursorDropOut;

                        var va = FindVisualAppointmentAsDropTarget(r);

                        if (va != null)
                        {
                            if ((bs & AppointmentDropStyle.Overlaped) == AppointmentDropStyle.Overlaped)
                                return CalendarCntl.CursorDropOverlap;

                            if ((bs & AppointmentDropStyle.Serial) == AppointmentDropStyle.Serial)
                                return CalendarCntl.CursorDropOverlap;
                        }

                        return CalendarCntl.CursorDrop;
                    }
                return null;
            }
        }

        /// <summary>
        /// Only the start hour is checked: the appointment counts as in view when ViewHourMin &lt;=
        /// BeginTime.Hours &lt; ViewHourMax, whatever its end.
        /// </summary>
        internal bool IsInHourLockView
        {
            get
            {
                if (BeginTime.Hours < Base.ViewHourMin)
                    return false;
                if (BeginTime.Hours >= Base.ViewHourMax)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// An appointment created by NewCopy, NewDrag or NewResize keeps a non-None UICommand until
        /// UISaved or Detach resets it. Cancel paths detach such an appointment instead of
        /// restoring a snapshot.
        /// </summary>
        internal bool IsNew
        {
            get { return UICommand != AppointmentUICommand.None; }
        }

        internal bool IsOnTop
        {
            get { return Base.LayerTop.Children.Contains(this); }
        }

        /// <summary>
        /// True when the top-layer element uses the host's scroll offset transform, which makes it
        /// follow the scrolled grid. Setting it also switches clipping on the top layer so the
        /// element does not paint outside the grid. Both get and set do nothing unless the element
        /// is on the top layer.
        /// </summary>
        internal bool IsOnTopScrolled
        {
            get
            {
                if (!IsOnTop) return false;
                var t = Base.ScrollTransformOffest;
                return RenderTransform == t;
            }
            set
            {
                if (!IsOnTop) return;

                if (value)
                {
                    var t = Base.ScrollTransformOffest;
                    if (t != RenderTransform)
                    {
                        RenderTransform = t;
                        Base.LayerTop.ClipToBounds = true;
                    }
                }
                else
                {
                    RenderTransform = null;
                    Base.LayerTop.ClipToBounds = false;
                }
            }
        }

        /// <summary>
        /// Only timed appointments can be resized; free appointments have a fixed slot length.
        /// </summary>
        internal bool IsReSizable
        {
            get
            {
                var retVal = false;
                if (!FreeAppointment)
                    retVal = true;
                return retVal;
            }
        }

        /// <summary>
        /// True when the element's top-left lies at or beyond 5 pixels before the far edge of the
        /// visible grid along the time axis, with the same 2-pixel tolerance and screen coordinates
        /// as IsAboveView.
        /// </summary>
        internal bool IsUnderView
        {
            get
            {
                var v = new Rect(Base.LayerAppointments.PointToScreen(new Point(0, 0)), Base.GridRect.Size);
                var h = Base.Orientation == CalendarOrientation.Horizontal;
                var a = new Rect(PointToScreen(new Point(0, 0)), ArrangeRect.Size);
                if (h)
                {
                    if (a.Top + 2 >= v.Bottom - 5)
                        return true;
                }
                else
                {
                    if (a.Left + 2 >= v.Right - 5)
                        return true;
                }
                return false;
            }
        }

        internal int Level
        {
            get { return _zorder; }
            set { _zorder = value; }
        }

        /// <summary>
        /// Maps times to pixels along the time axis inside the date segment. Horizontal example:
        /// HourCellSize.Height 40, BeginTime 9:30 and one hour long gives y = 9.5 * 40 = 380 and h
        /// = 40. After the one-pixel adjustments the rectangle is (segment left + 1, 379, segment
        /// width - 1, 39).
        /// </summary>
        internal Rect PrimaryRect
        {
            get
            {
                var cz = Base.HourCellSize;
                var dr = VisualDateSegment.RenderRect;
                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    var x = dr.Left;
                    var y = BeginTime.TotalHours*cz.Height;
                    var w = dr.Width;
                    var h = (EndTime - BeginTime).TotalHours*cz.Height;
                    if (h < 0) h = 0;

                    var offset = 1;
                    // The one-pixel inset and the shift back by one pixel leave a visible gap
                    // between adjacent appointments and segment borders. A negative length is
                    // clamped to zero height first.
                    var s = new Rect(x + offset, (y - 1), w > offset ? w - offset : 0, h);
                    if (s.Height > 1) s.Height -= 1;

                    return s;
                }
                else
                {
                    var y = dr.Top;
                    var x = BeginTime.TotalHours*cz.Width;
                    var h = dr.Height;
                    var w = (EndTime - BeginTime).TotalHours*cz.Width;
                    if (w < 0) w = 0;

                    var offset = 1;
                    var r = new Rect(x - 1, y + offset, w, h > offset ? h - offset : 0);
                    if (r.Width > 1) r.Width -= 1;

                    return r;
                }
            }
        }

        /// <summary>
        /// ArrangeRect moved to the origin, i.e. the element's own drawing coordinates.
        /// </summary>
        internal Rect RenderRect
        {
            get
            {
                var r = ArrangeRect;
                return new Rect(0, 0, r.Width, r.Height);
            }
        }

        internal AppointmentUICommand UICommand { get; set; }

        /// <summary>
        /// Position on the top layer during keyboard moves and resizes. Setting it re-arranges and
        /// redraws immediately.
        /// </summary>
        internal Rect ViewTopRect
        {
            get { return ArrangeRect; }
            set
            {
                var r = value;
                ArrangeRect = r;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Host control, reached through the current date segment. VisualDateSegment must be set
        /// before any member that uses Base runs.
        /// </summary>
        private CalendarCntl Base
        {
            get { return VisualDateSegment.Base; }
        }

        /// <summary>
        /// Fill brush chosen by Color used as an index into the host palette, clamped into range:
        /// with 5 brushes, index 7 becomes 4 and -1 becomes 0. Timetable entries ignore the palette
        /// and use fixed grey.
        /// </summary>
        private Brush Brush
        {
            get
            {
                int idx = (int) Color;
                int len = Base.AppointmentBrush.Count();
                if (idx < 0) idx = 0;
                if (idx >= len) idx = len - 1;

                Brush retVal;
                if (Source == AppointmentSource.Timetable)
                    retVal = Brushes.LightGray;
                else
                    retVal = Base.AppointmentBrush[idx];

                return retVal;
            }
        }

        /// <summary>
        /// Follows VisualDateSegment, so after ReAttach changes the segment this refers to the new
        /// segment's container.
        /// </summary>
        private VisualAppointmentSegment Container => VisualDateSegment.AppointmentContainer;

        /// <summary>
        /// Frame brush, using the same clamped palette index as Brush; Timetable entries use fixed
        /// grey.
        /// </summary>
        private Brush FrameBrush
        {
            get
            {
                int idx = (int) Color;
                int len = Base.AppointmentFrameBrush.Count();
                if (idx < 0) idx = 0;
                if (idx >= len) idx = len - 1;

                Brush retVal;
                if (Source == AppointmentSource.Timetable)
                    retVal = Brushes.Gray;
                else
                    retVal = Base.AppointmentFrameBrush[idx];

                return retVal;
            }
        }

        /// <summary>
        /// Palette brush for free appointments, with the same index clamping and Timetable grey.
        /// </summary>
        private Brush FreeBrush
        {
            get
            {
                int idx = (int) Color;
                int len = Base.AppointmentFreeBrush.Count();
                if (idx < 0) idx = 0;
                if (idx >= len) idx = len - 1;

                Brush retVal;
                if (Source == AppointmentSource.Timetable)
                    retVal = Brushes.LightGray;
                else
                    retVal = Base.AppointmentFreeBrush[idx];

                return retVal;
            }
        }

        private bool IsCtrlKey
        {
            get { return Base.IsCtrlKey; }
        }

        /// <summary>
        /// True when the current cursor is one of the four resize cursors. Mouse handlers use it to
        /// tell resize gestures from move gestures.
        /// </summary>
        private bool IsResizeCursor
        {
            get
            {
                var c = Cursor;
                return c == CalendarCntl.CursorVerticalResize || c == CalendarCntl.CursorVerticalResizeOverlap || c == CalendarCntl.CursorHorizontalResize ||
                       c == CalendarCntl.CursorHorizontalResizeOverlap;
            }
        }

        private LayerTop LayerTop
        {
            get { return Base.LayerTop; }
        }

        /// <summary>
        /// Resize cursor only for a selected, resizable appointment while Ctrl is held. The overlap
        /// variant appears when another appointment shares the time band. Horizontal orientation
        /// uses the vertical resize cursor because time runs down the grid there.
        /// </summary>
        private Cursor ResizeCursor
        {
            get
            {
                Cursor c = null;
                if (IsSelected)
                    if (IsCtrlKey)
                        if (IsReSizable)
                        {
                            var r = RenderRect;
                            r = new Rect(PointToScreen(r.TopLeft), r.Size);
                            var va = FindVisualAppointmentAsDropTarget(r);
                            if (va == null)
                            {
                                if (Base.Orientation == CalendarOrientation.Horizontal)
                                    c = CalendarCntl.CursorVerticalResize;
                                else
                                    c = CalendarCntl.CursorHorizontalResize;
                            }
                            else if (Base.Orientation == CalendarOrientation.Horizontal)
                                c = CalendarCntl.CursorVerticalResizeOverlap;
                            else
                                c = CalendarCntl.CursorHorizontalResizeOverlap;
                        }

                return c;
            }
        }

        /// <summary>
        /// Grab zone for resizing: an 8-pixel band centred on the end edge along the time axis. In
        /// horizontal orientation it runs from 4 pixels above the bottom to 4 pixels below it.
        /// </summary>
        private Rect ResizeHandleRect
        {
            get
            {
                var r = RenderRect;
                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    var dy = 8;
                    r = new Rect(r.Left, r.Top + r.Height - dy/2, r.Width, dy);
                }
                else
                {
                    var dx = 8;
                    r = new Rect(r.Left + r.Width - dx/2, r.Top, dx, r.Height);
                }
                return r;
            }
        }

        private Brush SurroundBrush
        {
            get { return Base.AppointmentSurroundBrush; }
        }

        /// <summary>
        /// Text and duration-stripe brush, indexed like Brush; Timetable entries use black.
        /// </summary>
        private Brush TextBrush
        {
            get
            {
                int idx = (int) Color;
                int len = Base.AppointmentTextBrush.Count();
                if (idx < 0) idx = 0;
                if (idx >= len) idx = len - 1;

                Brush retVal;
                if (Source == AppointmentSource.Timetable)
                    retVal = Brushes.Black;
                else
                    retVal = Base.AppointmentTextBrush[idx];

                return retVal;
            }
        }

        /// <summary>
        /// Full value comparison with another appointment, including event flags and presence data.
        /// Patients, Email and Phone are not compared. RefreshState uses this to skip updates.
        /// </summary>
        public bool IsContentEqual(IAppointment iapp)
        {
            if (iapp == null) return false;
            if (this == iapp) return true;

            if (CalendarId == iapp.CalendarId &&
                Id == iapp.Id &&
                FreeAppointment == iapp.FreeAppointment &&
                Date == iapp.Date &&
                BeginTime == iapp.BeginTime &&
                EndTime == iapp.EndTime &&
                Activity == iapp.Activity &&
                Note == iapp.Note &&
                Color == iapp.Color &&
                Source == iapp.Source &&
                PrivateEvent == iapp.PrivateEvent &&
                Label == iapp.Label &&
                MaxPatientNum == iapp.MaxPatientNum &&
                WebSynchronized == iapp.WebSynchronized &&
                PreAppointment == iapp.PreAppointment &&
                ClickDocNotifyOff == iapp.ClickDocNotifyOff &&
                IsEventEmail == iapp.IsEventEmail &&
                IsEventTodoTask == iapp.IsEventTodoTask &&
                IsEventFromClickDoc == iapp.IsEventFromClickDoc &&
                IsEventNote == iapp.IsEventNote &&
                IsEventSms == iapp.IsEventSms &&
                PresenceState == iapp.PresenceState &&
                ParticipationConfirmed == iapp.ParticipationConfirmed &&
                ParticipationBySmsReply == iapp.ParticipationBySmsReply) return true;

            return false;
        }

        /// <summary>
        /// Identity plus placement comparison: id, calendar, free flag, date, both times,
        /// PreAppointment and presence state. Text, colour and event flags are ignored.
        /// </summary>
        public bool IsEqual(IAppointment iapp)
        {
            if (iapp == null) return false;
            if (this == iapp) return true;

            if (iapp.Id == Id &&
                iapp.CalendarId == CalendarId &&
                iapp.FreeAppointment == FreeAppointment &&
                iapp.Date == Date &&
                iapp.BeginTime == BeginTime &&
                iapp.EndTime == EndTime &&
                iapp.PreAppointment == PreAppointment &&
                iapp.PresenceState == PresenceState) return true;
            return false;
        }

        /// <summary>
        /// Compares only Id, not CalendarId.
        /// </summary>
        public bool IsEqualId(IAppointment iapp)
        {
            if (iapp == null) return false;
            if (iapp.Id == Id) return true;
            return false;
        }

        /// <summary>
        /// Compares only the event marker flags and the SMS reply state. These are the values
        /// UpdateEventsContent copies.
        /// </summary>
        public bool IsEventsContentEqual(IAppointment iapp)
        {
            if (iapp == null) return false;
            if (this == iapp) return true;

            if (IsEventEmail == iapp.IsEventEmail &&
                IsEventTodoTask == iapp.IsEventTodoTask &&
                IsEventFromClickDoc == iapp.IsEventFromClickDoc &&
                IsEventNote == iapp.IsEventNote &&
                IsEventSms == iapp.IsEventSms &&
                ParticipationBySmsReply == iapp.ParticipationBySmsReply) return true;

            return false;
        }

        /// <summary>
        /// Short text such as "09:00 - 09:30 name". The name is Label, else the first patient's
        /// name, else Activity.
        /// </summary>
        public string ToShortInfo()
        {
            Date.ToString("dd.MM.yyyy");
            var r = BeginTime.ToString("hh\\:mm") + " - " + EndTime.ToString("hh\\:mm");
            var s = Label;
            if (s == null || s == "")
                s = Patients?.Select(p => p.Name).FirstOrDefault();
            if (s == null) s = "";
            var t = Activity;
            if (t == null) t = "";
            if (s == "") s = t;

            return r + " " + s;
        }

        /// <summary>
        /// Date, times, label or first patient name, then the Id. Unlike ToShortInfo it does not
        /// fall back to Activity.
        /// </summary>
        public override string ToString()
        {
            var d = Date;
            var r = d.ToString("dd.MM.yyyy");
            r += " " + BeginTime.ToString("hh\\:mm") + " - " + EndTime.ToString("hh\\:mm");
            var s = Label;
            if (s == null) s = "";
            if (s == "")
                s = Patients?.Select(p => p.Name).FirstOrDefault();
            r += " " + s;

            var i = Id;
            r += " " + i;

            return r;
        }

        /// <summary>
        /// Ends an open edit without saving. If this is the active appointment, a new one is
        /// removed and an existing one is restored from its snapshot, including moving it to the
        /// right segment. The cursor is then placed on it. Deselection runs in every case.
        /// </summary>
        public void UICancel()
        {
            IsUIDone = true;
            if (Base.UIActiveAppointment == this)
            {
                Base.UIActiveAppointment = null;
                if (IsNew)
                    Detach();
                else
                    RestoreState(true);
                Base.MoveCursorToAppointment(this);
            }
            UIUnselect();
        }

        /// <summary>
        /// Removes the element after the host has deleted the appointment and clears the
        /// active-edit reference.
        /// </summary>
        public void UIDeleted()
        {
            IsUIDone = true;
            Base.UIActiveAppointment = null;
            Detach();
            SrollViewAndMoveCursorToAppointment();
            ForceRedraw();
        }

        /// <summary>
        /// Applies saved data from the host and reselects the element. It returns false when the
        /// element is no longer in a presentation source (for example after navigation detached
        /// it), otherwise whether it now overlaps another appointment.
        /// </summary>
        public bool UIReArrange(IAppointment iapp)
        {
            IsUIDone = false;
            IsSelected = true;
            RefreshState(iapp, true);
            if (PresentationSource.FromVisual(this) == null)
                return false;

            SrollViewAndMoveCursorToAppointment();
            return IsOverlapped;
        }

        /// <summary>
        /// Closes a successful edit. Optional data from the host is applied first. Clearing
        /// UICommand makes a new appointment count as existing, so later cancels restore it instead
        /// of removing it.
        /// </summary>
        public void UISaved(IAppointment iapp = null)
        {
            IsUIDone = true;

            if (iapp != null)
                UIReArrange(iapp);

            UICommand = AppointmentUICommand.None;
            Base.UIActiveAppointment = null;
            SrollViewAndMoveCursorToAppointment();
            UIUnselect();
        }

        public void UIStartCopy()
        {
            Base.UICopyAppointment(this);
        }

        /// <summary>
        /// Takes the snapshot that UICancel restores, then marks this as the host's active
        /// appointment. It does nothing if an edit on it is already open.
        /// </summary>
        public void UIStartEdit()
        {
            if (!IsUIActive)
            {
                IsUIDone = false;
                SaveState();
                Base.UIActiveAppointment = this;
                SrollViewAndMoveCursorToAppointment();
            }
        }

        public void UIStartMove()
        {
            StartMove();
        }

        /// <summary>
        /// Copies only the event marker flags and SMS reply state. A null argument changes nothing.
        /// </summary>
        public void UpdateEventsContent(IAppointment iapp)
        {
            if (iapp != null)
            {
                isEventEmail = iapp.IsEventEmail;
                isEventTodoTask = iapp.IsEventTodoTask;
                isEventFromClickDoc = iapp.IsEventFromClickDoc;
                isEventNote = iapp.IsEventNote;
                isEventSms = iapp.IsEventSms;
                participationBySmsReply = iapp.ParticipationBySmsReply;
            }
        }

        /// <summary>
        /// Animates the element from point xy into its current slot over DropAnimationTime
        /// milliseconds, then returns it to its container. The call blocks until both animations
        /// finish or the time runs out.
        /// </summary>
        internal void AnimateMoveToCursor(Point xy)
        {
            // xy is taken to screen coordinates before BringTop changes the parent, then mapped
            // back into the new parent, so the start point stays on the same spot on screen.
            xy = PointToScreen(xy);

            IsMoved = true;
            BringTop(ArrangeRect);
            xy = PointFromScreen(xy);

            var cur = Base.CursorRef;
            Base.ViewVisualDateSegments.Where(x => x.IsEqual(cur)).FirstOrDefault();

            // The transform starts at -xy and both axes animate to 0, so the element slides from
            // the offset into its arranged position.
            var w = new TranslateTransform(-xy.X, -xy.Y);
            RenderTransform = w;
            Visibility = Visibility.Visible;

            var tim = new Duration(TimeSpan.FromMilliseconds(Base.DropAnimationTime));
            var animx = new DoubleAnimation(xy.X, 0, tim);
            var animy = new DoubleAnimation(xy.Y, 0, tim);
            animx.Completed += AnimationCompleted;
            animy.Completed += AnimationCompleted;

            // Two animations are started, so the counter reaches 2. Each Completed handler
            // subtracts one, and the wait loop ends at 0.
            _animlevel = 0;
            _animlevel++;
            w.BeginAnimation(TranslateTransform.XProperty, animx);
            _animlevel++;
            w.BeginAnimation(TranslateTransform.YProperty, animy);

            WaitForAnimationComplete(tim);

            BringBack(ArrangeRect);

            IsMoved = false;
            ForceRedraw();
        }

        /// <summary>
        /// Adds the element to its segment's container once and schedules a re-layout of that
        /// segment. If it is already present, nothing happens.
        /// </summary>
        internal void Attach()
        {
            if (!Container.Children.Contains(this))
            {
                Container.Children.Add(this);
                VisualDateSegment.InvalidateReArrange();
            }
        }

        /// <summary>
        /// Resets all interaction state. It returns at once if nothing is active. Without force, a
        /// moved appointment only keeps its selected flag and stays in move mode, so pointer
        /// changes do not end a keyboard move.
        /// </summary>
        internal void BasicState(bool force = false)
        {
            if (!IsPointed && !IsSelected && !IsResized && !IsDraged && !IsMoved) return;

            if (!force && IsMoved)
            {
                _isselected = true;
                return;
            }

            if (IsUIActive)
                UICancel();

            if (IsMouseCaptured)
                ReleaseMouseCapture();

            BringBack(ArrangeRect);
            Opacity = 1.0;

            // The move and drag flags are cleared before IsSelected and IsPointed. The later
            // setters then release focus and the tooltip from a neutral state.
            IsMoved = false;
            IsDraged = false;
            IsResized = false;
            IsSelected = false;
            IsPointed = false;

            ForceRedraw();
        }

        /// <summary>
        /// Aborts a drag or move. A new appointment is removed and focus returns to the host. An
        /// existing one is reported as cancelled, restored from its snapshot if it was moving,
        /// returned to its container and scrolled into view.
        /// </summary>
        internal void CancelDrag()
        {
            if (IsNew)
            {
                Detach();
                Base.Focus();
            }
            else
            {
                Base.UICancelModifyAppointment(this);
                IsOnTopScrolled = false;
                Opacity = 1.0;
                if (IsDraged || IsMoved)
                    RestoreState();
                IsDraged = false;
                IsMoved = false;
                BringBack(ArrangeRect);
                Base.ScroolToAppointment(this);
                UIUnselect();
            }
        }

        /// <summary>
        /// Makes the cursor layers visible again, then performs the drag cancel.
        /// </summary>
        internal void CancelMove()
        {
            Base.LayerCursor.Visibility = Visibility.Visible;
            Base.LayerFrontCursor.Visibility = Visibility.Visible;
            CancelDrag();
        }

        /// <summary>
        /// Reports the cancel to the host and restores the EndTime saved when the resize started.
        /// It also leaves the top layer and releases mouse capture.
        /// </summary>
        internal void CancelResize()
        {
            Base.UICancelModifyAppointment(this);
            BringBack(ArrangeRect);
            EndTime = _resizeendtime;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            IsResized = false;
            Panel.SetZIndex(this, 999);
            ForceRedraw();
            UpdateMouseCursor();
            UIUnselect();
        }

        /// <summary>
        /// Removes the element from whichever parent holds it. UICommand is cleared first: UICancel
        /// would otherwise see IsNew and call Detach again.
        /// </summary>
        internal void Detach()
        {
            UICommand = AppointmentUICommand.None;

            if (Base.SelectedAppointment == this)
                Base.UnselectAppointment();

            if (IsUIActive)
                UICancel();

            if (Container.Children.Contains(this))
                Container.Children.Remove(this);

            if (LayerTop.Children.Contains(this))
                LayerTop.Children.Remove(this);
        }

        /// <summary>
        /// Drops at a pointer position, or with no position at the current top-layer rectangle
        /// shifted by GridRect. The probe point (middle of the top edge in horizontal layout,
        /// middle of the left edge in vertical) is converted to a time snapped to whole units and
        /// to a date segment.
        /// </summary>
        internal void DoDrop(Point? pos = null)
        {
            Rect r;
            Point p;

            if (!pos.HasValue)
            {
                p = ViewTopRect.Location;
                p = new Point(p.X + Base.GridRect.X, p.Y + Base.GridRect.Y);
                r = new Rect(p, ArrangeRect.Size);
            }
            else
            {
                p = pos.Value;
                r = new Rect(new Point(p.X - _dragxyo.X, p.Y - _dragxyo.Y), ArrangeRect.Size);
            }

            VisualDateSegment nds;
            TimeSpan nts;
            // Unit length in seconds. With 4 units per hour q = 900, so a probe at 9:08 (32880 s)
            // gives 36.53 units, which rounds to 37, i.e. 9:15.
            var q = 3600/Base.UnitsPerHour;
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                p = new Point((r.Left + r.Right)/2, r.Top);
                nts = Base.PointToTime(p);
                nts = TimeSpan.FromSeconds(Math.Round(nts.TotalSeconds/q)*q);
                nds = Base.PointToDateSegment(p, false);
            }
            else
            {
                p = new Point(r.Left, (r.Top + r.Bottom)/2);
                nts = Base.PointToTime(p);
                nts = TimeSpan.FromSeconds(Math.Round(nts.TotalSeconds/q)*q);
                nds = Base.PointToDateSegment(p, false);
            }

            // A point outside every date segment cancels the drag.
            if (nds == null)
            {
                CancelDrag();
                return;
            }


            // Keeps the appointment inside the lock hours. With LockHourMin 7, LockHourMax 18 and
            // a 2-hour appointment dropped at 17:00, the end would be 19:00, so the start becomes
            // 16:00. Anything longer than 11 hours is cut to 7:00-18:00.
            var l = EndTime - BeginTime;
            if (nts.TotalHours < Base.LockHourMin)
                nts = TimeSpan.FromHours(Base.LockHourMin);
            if (nts.Add(l).TotalHours > Base.LockHourMax)
                nts = TimeSpan.FromHours(Base.LockHourMax - l.TotalHours);

            if (l.TotalHours > Base.LockHourMax - Base.LockHourMin)
            {
                nts = TimeSpan.FromHours(Base.LockHourMin);
                l = TimeSpan.FromHours(Base.LockHourMax - Base.LockHourMin);
            }

            BeginTime = nts;
            EndTime = BeginTime + l;
            DoDrop(nds, nts);
        }

        /// <summary>
        /// Commits a drop into segment vds at time. The duration is kept, the date and calendar
        /// come from the target segment, and the host must confirm changes to existing
        /// appointments. A refusal restores every changed value and cancels.
        /// </summary>
        internal void DoDrop(VisualDateSegment vds, TimeSpan time)
        {
            if (vds == null)
            {
                CancelDrag();
                return;
            }

            // A DropCursor of CursorDropX cancels the drop.
            if (DropCursor == CalendarCntl.CursorDropX)
            {
                CancelDrag();
                return;
            }

            if (VisualDateSegment != null)
                VisualDateSegment.InvalidateReArrange();

            // Values saved so a refused change can be rolled back exactly.
            var csid = CalendarId;
            var fapp = FreeAppointment;
            var cdat = Date;
            var cfrom = BeginTime;
            var cuntil = EndTime;

            Date = vds.Date;
            CalendarId = vds.CalendarId;
            // The duration is taken before BeginTime changes; computing it afterwards would mix
            // the new start with the old end.
            var tim = EndTime - BeginTime;
            BeginTime = time;
            EndTime = BeginTime + tim;

            if (!IsNew)
                if (Base.UIFinishModifyAppointment(this) == null)
                {
                    CalendarId = csid;
                    FreeAppointment = fapp;
                    Date = cdat;
                    BeginTime = cfrom;
                    EndTime = cuntil;
                    CancelDrag();
                    return;
                }

            // The element leaves the top layer and goes back into its old container first, so
            // ReAttach below can move it between containers.
            DetachFromTop();
            Opacity = 1.0;

            IsDraged = false;
            IsMoved = false;

            ReAttach(vds);
            // Puts the dropped appointment above all others until the next re-layout.
            Panel.SetZIndex(this, 9999);
            ForceRedraw();

            // New appointments are confirmed only after they are placed. A null result from the
            // host removes the element.
            if (IsNew)
                if (Base.UIFinishNewAppointment(this, UICommand) == null)
                    Detach();
            UIUnselect();
        }

        /// <summary>
        /// Finds another appointment in the time band covered by R (screen coordinates). The probe
        /// point selects a date segment. Each appointment in it is widened to the full segment
        /// width (height in vertical layout), so its column position among overlapping appointments
        /// does not matter. The first intersection wins.
        /// </summary>
        internal VisualAppointment FindVisualAppointmentAsDropTarget(Rect R)
        {
            Point i;
            if (Base.Orientation == CalendarOrientation.Horizontal)
                i = new Point((R.Left + R.Right)/2, R.Top);
            else
                i = new Point(R.Left, (R.Top + R.Bottom)/2);

            foreach (var vds in Base.VisualDateSegments)
            {
                var r = vds.RenderRect;
                var p = vds.PointToScreen(r.TopLeft);
                r = new Rect(p.X, p.Y, r.Width, r.Height);
                var segrect = new Rect(p.X, p.Y, r.Width, r.Height);
                if (r.IntersectsWith(new Rect(i.X, i.Y, 1, 1)))
                {
                    foreach (var vai in vds.VisualAppointments)
                        if (vai != this)
                        {
                            r = vai.RenderRect;
                            p = vai.PointToScreen(r.TopLeft);
                            if (Base.Orientation == CalendarOrientation.Horizontal)
                                r = new Rect(segrect.X, p.Y, segrect.Width, r.Height);
                            else
                                r = new Rect(p.X, segrect.Y, r.Width, segrect.Height);

                            if (r.IntersectsWith(R))
                                return vai;
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// Same probe as FindVisualAppointmentAsDropTarget, but it returns the first working time
        /// in the segment whose band contains the probe point itself rather than one intersecting
        /// R.
        /// </summary>
        internal VisualWorkingTime FindVisualVisualWorkingTimeAsDropTarget(Rect R)
        {
            Point i;
            if (Base.Orientation == CalendarOrientation.Horizontal)
                i = new Point((R.Left + R.Right)/2, R.Top);
            else
                i = new Point(R.Left, (R.Top + R.Bottom)/2);

            foreach (var vds in Base.VisualDateSegments)
            {
                var r = vds.RenderRect;
                var p = vds.PointToScreen(r.TopLeft);
                r = new Rect(p.X, p.Y, r.Width, r.Height);
                var segrect = new Rect(p.X, p.Y, r.Width, r.Height);
                if (r.IntersectsWith(new Rect(i.X, i.Y, 1, 1)))
                {
                    foreach (var vwt in vds.VisualWorkingTimes)
                    {
                        r = vwt.RenderRect;
                        p = vwt.PointToScreen(r.TopLeft);
                        if (Base.Orientation == CalendarOrientation.Horizontal)
                            r = new Rect(segrect.X, p.Y, segrect.Width, r.Height);
                        else
                            r = new Rect(p.X, segrect.Y, r.Width, segrect.Height);

                        if (r.Contains(i))
                            return vwt;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Re-lays out the segment, keeps the selected appointment on z-index 999 or above, and
        /// forces synchronous layout of the container and the element so the change is visible
        /// immediately.
        /// </summary>
        internal void ForceRedraw()
        {
            VisualDateSegment.ReArrange();
            var a = Base.SelectedAppointment;
            if (a != null)
                if (Panel.GetZIndex(a) < 999) Panel.SetZIndex(a, 999);
            Container.InvalidateVisual();
            Container.UpdateLayout();
            InvalidateVisual();
            UpdateLayout();
        }

        /// <summary>
        /// Collapses and drops any tooltip, and releases the host's tooltip owner if it is this
        /// element.
        /// </summary>
        internal void HideTooltip()
        {
            if (ToolTip != null)
            {
                if (ToolTip is ToolTip)
                    ((ToolTip) ToolTip).Visibility = Visibility.Collapsed;
                ToolTip = null;
            }

            if (Base.TooltipAppointment == this) Base.TooltipAppointment = null;
        }

        /// <summary>
        /// Follows the pointer during a drag. The element is placed in grid-relative coordinates by
        /// removing GridRect's offset. The time is computed from the unshifted point, as in DoDrop,
        /// and snapped to whole units.
        /// </summary>
        internal void MoveDrag(Point xy)
        {
            var w = xy;
            xy = new Point(xy.X - Base.GridRect.X, xy.Y - Base.GridRect.Y);
            ArrangeRect = new Rect(new Point(xy.X - _dragxyo.X, xy.Y - _dragxyo.Y), ArrangeRect.Size);
            xy = w;

            var r = new Rect(new Point(xy.X - _dragxyo.X, xy.Y - _dragxyo.Y), ArrangeRect.Size);
            var q = 3600/Base.UnitsPerHour;
            TimeSpan nts;
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                xy = new Point((r.Left + r.Right)/2, r.Top);
                nts = Base.PointToTime(xy);
                nts = TimeSpan.FromSeconds(Math.Round(nts.TotalSeconds/q)*q);
            }
            else
            {
                xy = new Point(r.Left, (r.Top + r.Bottom)/2);
                nts = Base.PointToTime(xy);
                nts = TimeSpan.FromSeconds(Math.Round(nts.TotalSeconds/q)*q);
            }

            // EndTime is set first because Time is EndTime - BeginTime for timed appointments;
            // updating BeginTime first would change the length read here.
            EndTime = nts + Time;
            BeginTime = nts;
            InvalidateVisual();
        }

        internal void MoveDropTo(Point? pos = null)
        {
            DoDrop(pos);
        }

        /// <summary>
        /// Drops at the host's keyboard cursor: its date segment among the visible ones and its
        /// time. A cursor outside the visible segments yields null, which cancels.
        /// </summary>
        internal void MoveDropToCursor()
        {
            var cur = Base.CursorRef;
            var vds = Base.ViewVisualDateSegments.Where(x => x.IsEqual(cur)).FirstOrDefault();
            DoDrop(vds, cur.Time);
        }

        /// <summary>
        /// Moves the element to the keyboard cursor. The first call selects it, starts the move,
        /// puts the cursor on the appointment's start and attaches the scroll transform. Later
        /// calls only reposition it at the cursor rectangle, minus the view offset.
        /// </summary>
        internal void MoveToCursor()
        {
            if (!IsMoved)
            {
                IsSelected = true;
                StartMove();
            }

            if (!IsOnTopScrolled)
            {
                var nr = new DateTimeSegmentRef(CalendarId, Date + BeginTime);
                Base.CursorRef = nr;
                IsOnTopScrolled = true;
            }
            Rect r;

            r = ViewTopRect;

            var p = Base.RectFromCursorRef(Base.CursorRef).Location;
            var o = Base.ViewOffsetXY;
            p = new Point(p.X - o.X, p.Y - o.Y);
            r = new Rect(p.X, p.Y, r.Width, r.Height);

            ViewTopRect = r;
            InvalidateVisual();
        }

        /// <summary>
        /// Starts a keyboard move of a copy. UICommand NewCopy marks it as unsaved, so a cancel
        /// removes it.
        /// </summary>
        internal void NewCopy()
        {
            UICommand = AppointmentUICommand.NewCopy;
            IsSelected = true;
            IsMoved = true;
            BringTop(ArrangeRect);
            Opacity = DragOpacity;
            InvalidateVisual();
            UpdateMouseCursor();
        }

        /// <summary>
        /// Starts a mouse drag of an appointment not yet saved and returns the result of the
        /// drag-drop start.
        /// </summary>
        internal bool NewDrag(Point xy, FrameworkElement exsrc)
        {
            UICommand = AppointmentUICommand.New;
            return StartDrag(xy, exsrc);
        }

        /// <summary>
        /// Starts resizing a new appointment right away with mouse capture. No host permission is
        /// requested, unlike StartResize.
        /// </summary>
        internal void NewResize()
        {
            UICommand = AppointmentUICommand.NewResized;
            SetFocus();
            IsPointed = true;
            IsSelected = true;
            if (Base.Orientation == CalendarOrientation.Horizontal)
                Cursor = CalendarCntl.CursorHorizontalResize;
            else
                Cursor = CalendarCntl.CursorVerticalResize;
            // Saved so CancelResize can restore the end time.
            _resizeendtime = EndTime;
            IsResized = true;
            BringTop(ArrangeRect);
            CaptureMouse();
            InvalidateVisual();
        }

        /// <summary>
        /// Moves the element to segment vds. A null vds detaches it unless it is being dragged or
        /// moved. While it is on the top layer nothing happens, because BringBack will add it to
        /// the container later.
        /// </summary>
        internal void ReAttach(VisualDateSegment vds = null)
        {
            if (vds == null)
                if (IsDraged || IsMoved)
                    return;

            var bvds = VisualDateSegment;
            if (bvds == null && vds == null)
                return;

            if (vds == null)
            {
                Detach();
                return;
            }

            if (bvds != null)
                if (IsOnTop)
                    return;

            if (vds != bvds)
            {
                // Removal uses the old segment's container; after VisualDateSegment is changed,
                // Container refers to the new one.
                Container.Children.Remove(this);
                try
                {
                    VisualDateSegment = vds;
                    Container.Children.Add(this);
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException from adding the child is logged when the trace switch
                    // is on, and the new segment is re-laid out anyway.
                    Trace.WriteLineIf(ssIntf.Enabled,
                        string.Format("[{0}]|ReAttach-Exception|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), vds.ToString(),
                            ex.ToString()));
                }
                vds.InvalidateReArrange();
            }
        }

        internal void SetFocus()
        {
            Focus();
        }

        /// <summary>
        /// Lets the host fill the info tooltip through OnAppointmentInfo, then opens it right of
        /// the element immediately, without the service delays.
        /// </summary>
        internal void ShowTooltip()
        {
            Base.TooltipAppointment = this;
            var ea = new InfoToolTipEventArgs(new InfoAppointment(this), this);
            Base.OnAppointmentInfo(ea);

            var t = new InfoToolTip(ea.ToolTip);
            ToolTip = t;
            t.PlacementTarget = this;
            t.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            t.IsOpen = true;
        }

        internal void SrollViewAndMoveCursorToAppointment()
        {
            Base.MoveCursorToAppointment(this);
        }

        internal bool StartDrag(Point xy)
        {
            return StartDrag(xy, null);
        }

        /// <summary>
        /// Switches to keyboard move on the top layer. For existing appointments the host must
        /// first accept the modification; a null result leaves the state unchanged.
        /// </summary>
        internal void StartMove()
        {
            if (!IsNew)
                if (Base.UIStartModifyAppointment(this) == null)
                    return;

            IsMoved = true;
            BringTop(ArrangeRect);
            Opacity = DragOpacity;
            InvalidateVisual();
            UpdateMouseCursor();
        }

        /// <summary>
        /// Turns a keyboard move into a drag-drop. The grab offset is stored, the move flag is
        /// replaced by the drag flag and the scroll transform is removed before the host starts
        /// drag-drop.
        /// </summary>
        internal void StartMoveDrag(Point xy)
        {
            _dragxyo = xy;
            IsMoved = false;
            IsDraged = true;
            IsOnTopScrolled = false;
            Base.StartDragDrop(this, null);
        }

        /// <summary>
        /// Sets an 800 ms initial delay, no delay between tooltips and a 30 s show time. It also
        /// sets ToolTip to a string, so the tooltip service has content and raises ToolTipOpening,
        /// where OnToolTipOpening builds the real tooltip.
        /// </summary>
        internal void StartTooltip()
        {
            Base.TooltipAppointment = this;
            ToolTipService.SetShowDuration(this, 30000);
            ToolTipService.SetBetweenShowDelay(this, 0);
            ToolTipService.SetInitialShowDelay(this, 800);
            ToolTip = @"";
        }


        /// <summary>
        /// Ends a resize. EndTime is computed from the current size and snapped to
        /// AppointmentMinSecs, then the host confirms. A refusal runs CancelResize. New
        /// appointments are confirmed afterwards and removed if the host returns null.
        /// </summary>
        internal void StopResize()
        {
            UpdateResize();
            RoundEndTime();
            if (!IsNew)
                if (Base.UIFinishModifyAppointment(this) == null)
                {
                    CancelResize();
                    return;
                }
            BringBack(ArrangeRect);
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            IsResized = false;
            Panel.SetZIndex(this, 999);
            ForceRedraw();

            if (IsNew)
                if (Base.UIFinishNewAppointment(this, AppointmentUICommand.NewResized) == null)
                    Detach();
            UpdateMouseCursor();
            UIUnselect();
        }

        /// <summary>
        /// Deselects and redraws, but not while the element is on the top layer; then it returns
        /// false and keeps the selection for the running interaction.
        /// </summary>
        internal bool UIUnselect()
        {
            if (IsOnTop) return false;

            IsSelected = false;
            if (IsMouseCaptured) ReleaseMouseCapture();
            ForceRedraw();
            return true;
        }

        #region Mouse & keyboad

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Keyboard handling for the focused (selected) appointment. Ctrl+arrow resizes by one unit
        /// cell, Return opens the editor and Delete deletes a pointed appointment. While a resize
        /// is running, other keys are swallowed.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (IsMouseOver)
                UpdateMouseCursor();
            // Escape is left unhandled here so it can reach other handlers.
            if (e.Key == Key.Escape)
                return;

            if (IsCtrlKey && !IsMoved)
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                    if (Base.Orientation == CalendarOrientation.Horizontal)
                    {
                        if (!IsResized)
                            StartResize();

                        var r = ViewTopRect;
                        var d = Base.UnitCellSize.Height;
                        if (e.Key == Key.Down) d = d;
                        if (e.Key == Key.Up) d = -d;
                        // The new length is the current top-layer length plus or minus one unit
                        // cell. OnResize snaps it to whole cells with a minimum of one cell.
                        OnResize(new Point(0, r.Height + d));
                        e.Handled = true;
                        return;
                    }
                if (e.Key == Key.Left || e.Key == Key.Right)
                    if (Base.Orientation == CalendarOrientation.Horizontal)
                    {
                        if (!IsResized)
                            StartResize();

                        var r = ViewTopRect;
                        var d = Base.UnitCellSize.Width;
                        if (e.Key == Key.Right) d = d;
                        if (e.Key == Key.Left) d = -d;
                        OnResize(new Point(r.Width + d, 0));
                        e.Handled = true;
                        return;
                    }
            }

            if (IsResized)
            {
                e.Handled = true;
                return;
            }

            switch (e.Key)
            {
                case Key.Return:
                    Base.UIEditAppointment(this);
                    e.Handled = true;
                    break;
                case Key.Delete:
                    if (IsPointed)
                    {
                        Base.UIDeleteAppointment(this);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Releasing either Ctrl key commits a running resize, because resizing is a Ctrl gesture.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (IsMouseOver)
                UpdateMouseCursor();

            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                if (IsResized)
                    StopResize();
        }

        /// <summary>
        /// Right button selects a pointed appointment and opens the host's appointment menu. A left
        /// double-click opens the editor.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            SetFocus();

            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (IsPointed)
                    IsSelected = true;
                Base.UIMenuAppointment(this);
                e.Handled = true;
                return;
            }

            if (e.ClickCount == 2 && e.LeftButton == MouseButtonState.Pressed)
            {
                Base.UIEditAppointment(this);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Entering marks the appointment as pointed, which adds the shadow and starts the tooltip.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            IsPointed = true;

            if (IsSelected)
                IsSelected = true;
            e.Handled = true;
        }

        /// <summary>
        /// An unselected appointment returns to its basic look when the pointer leaves; a selected
        /// one keeps its state.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (!IsSelected)
                BasicState(true);
            e.Handled = true;
        }

        /// <summary>
        /// Any left press selects the appointment. During a resize, a click with a resize cursor
        /// applies the size at the click point, and any other click cancels the resize. With Ctrl
        /// held over the resize handle, a press starts resizing.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var xy = e.GetPosition(this);

            UpdateMouseCursor();

            if (IsPointed)
                IsSelected = true;

            if (!IsSelected)
                IsSelected = true;

            if (IsResized)
            {
                if (IsResizeCursor)
                    OnResize(xy);
                else
                    CancelResize();
                e.Handled = true;
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
                if (IsResizeCursor)
                    if (!IsResized)
                        if (IsCtrlKey)
                            StartResize();
            UpdateMouseCursor();

            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var xy = e.GetPosition(this);

            if (IsResized)
                StopResize();

            e.Handled = true;
        }

        /// <summary>
        /// With the left button down over the resize handle: Ctrl starts a resize if needed, then
        /// each move updates the size, and without a running resize the gesture ends via
        /// StopResize. With the active (move) cursor, a drag starts when a keyboard move is running
        /// or when Ctrl is held.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var xy = e.GetPosition(this);

            UpdateMouseCursor();

            if (e.LeftButton == MouseButtonState.Pressed && IsResizeCursor)
            {
                if (!IsResized)
                    if (IsCtrlKey)
                        StartResize();

                if (IsResized)
                    OnResize(xy);
                else
                    StopResize();
            }
            else
            {
                if (e.LeftButton == MouseButtonState.Pressed && Cursor == CalendarCntl.CursorActive)
                {
                    if (IsMoved)
                        StartDrag(xy);
                    else if (!IsDraged)
                        if (IsCtrlKey)
                            StartDrag(xy);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles the right click only if nothing earlier marked it handled. It passes the
        /// position inside the element to the host's right-click menu event.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);

            if (!e.Handled)
            {
                if (IsPointed)
                    IsSelected = true;
                var xy = e.GetPosition(this);
                Base.TriggerRightClickMenuEvent(this, new RightClickMenuEventArgs(xy));
                e.Handled = true;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Draw(dc);
        }

        /// <summary>
        /// Suppresses the tooltip while any cursor is set (moving, resizing, active), while Ctrl is
        /// held or while a mouse button is pressed.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);
            if (Cursor != null)
            {
                e.Handled = true;
                return;
            }

            if (IsCtrlKey)
            {
                e.Handled = true;
                return;
            }

            if (Mouse.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            // The info tooltip is built once and then reused. An InvalidOperationException while
            // building it is only logged.
            if (!(ToolTip is InfoToolTip))
                try
                {
                    var ea = new InfoToolTipEventArgs(new InfoAppointment(this), this);
                    Base.OnAppointmentInfo(ea);

                    var t = new InfoToolTip(ea.ToolTip);
                    ToolTip = t;
                }
                catch (InvalidOperationException ex)
                {
                    Trace.WriteLine(ex.ToString(), "error");
                }
        }

        /// <summary>
        /// Called once by each of the two animations in AnimateMoveToCursor.
        /// </summary>
        private void AnimationCompleted(object sender, EventArgs e)
        {
            _animlevel--;
        }

        /// <summary>
        /// Moves the element from the top layer back into its container at rectangle r. The scroll
        /// transform is removed first, and the segment is re-laid out. It does nothing if the
        /// element is not on the top layer.
        /// </summary>
        private void BringBack(Rect r)
        {
            if (LayerTop.Children.Contains(this))
            {
                IsOnTopScrolled = false;
                LayerTop.Children.Remove(this);
                Container.Children.Add(this);
                ArrangeRect = r;
                VisualDateSegment.ReArrange();
            }
        }

        /// <summary>
        /// Moves the element from its container to the top layer without a visual jump. r's
        /// location is converted parent → screen → top layer before the element changes parent.
        /// Nothing happens if it has no parent or is already on top.
        /// </summary>
        private void BringTop(Rect r)
        {
            if (!LayerTop.Children.Contains(this))
            {
                var p = (FrameworkElement) VisualTreeHelper.GetParent(this);

                if (p != null)
                {
                    var xy = r.Location;
                    xy = p.PointToScreen(xy);
                    xy = Base.LayerTop.PointFromScreen(xy);

                    r.X = xy.X;
                    r.Y = xy.Y;

                    Container.Children.Remove(this);
                    LayerTop.Children.Add(this);
                    IsOnTopScrolled = false;
                    ArrangeRect = r;
                }
            }
        }

        /// <summary>
        /// Removes the element from the top layer and resets the layer clipping. It then makes sure
        /// the element is in its container again.
        /// </summary>
        private void DetachFromTop()
        {
            if (LayerTop.Children.Contains(this))
            {
                LayerTop.Children.Remove(this);
                Base.LayerTop.ClipToBounds = false;
            }

            if (!Container.Children.Contains(this))
                Attach();
        }

        /// <summary>
        /// Paints the appointment in layers: state frame, fill, source and presence bars, event
        /// icons, participation marks, duration stripe, then text. Each stage stops early when the
        /// rectangle is too small for what follows. Opacity for pre-appointments is set here, on
        /// every render.
        /// </summary>
        private void Draw(DrawingContext dc)
        {
            if (PreAppointment)
                Opacity = 0.6;

            var horizortal = Base.Orientation == CalendarOrientation.Horizontal;

            // The duration stripe later is drawn only when this is false. A running resize enables
            // it, while dragging and free appointments always disable it.
            var resizable = IsResized;
            if (IsDraged) 
                resizable = false;
            if (FreeAppointment) 
                resizable = false;

            var r = RenderRect;
            var r0 = RenderRect;
            // Below 4 pixels in either direction only a plain filled block is drawn.
            if (r0.Width < 4 || r0.Height < 4)
            {
                dc.DrawRectangle(Brush, null, r0);
                return;
            }

            double eRad = 0;

            if (FreeAppointment)
            {
                eRad = 0;
                // A selected free appointment, when not moving, also gets an orange outline at the
                // position of the group's first member. That position is translated into this
                // element's coordinates and sized by PrimaryRect.
                if (FreeAppointment && IsSelected && !IsDraged && !IsMoved)
                {
                    var fr = Group[0].ArrangeRect;
                    var p = fr.TopLeft;
                    var ar = ArrangeRect;
                    p = new Point(p.X - ar.Left, p.Y - ar.Top);
                    var rr = PrimaryRect;
                    rr = new Rect(p.X - 1, p.Y - 1, rr.Width, rr.Height + 1);
                    var pen = new Pen(Brushes.Orange, 2);
                    dc.DrawRoundedRectangle(null, pen, Rect.Inflate(rr, 0, 0), eRad, eRad);
                }

                // Frame colour by state priority: red for active edit, drag, move or resize,
                // orange when selected and white when pointed. Free appointments get no frame in
                // the idle state.
                if (IsUIActive)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsDraged)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsMoved)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsResized)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsSelected)
                    dc.DrawRoundedRectangle(Brushes.Orange, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsPointed)
                    dc.DrawRoundedRectangle(Brushes.White, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
            }
            else
            {
                eRad = 2;
                if (IsUIActive)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsDraged)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsMoved)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsResized)
                    dc.DrawRoundedRectangle(Brushes.Red, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsSelected)
                    dc.DrawRoundedRectangle(Brushes.Orange, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                else if (IsPointed)
                {
                    dc.DrawRoundedRectangle(Brushes.White, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                    dc.DrawRoundedRectangle(FrameBrush, null, r0, eRad, eRad);
                }
                else
                {
                    dc.DrawRoundedRectangle(SurroundBrush, null, Rect.Inflate(r0, 1, 1), eRad, eRad);
                    dc.DrawRoundedRectangle(FrameBrush, null, r0, eRad, eRad);
                }
            }

            // Below 10 pixels only the frame is drawn. Otherwise the fill is inset by one pixel so
            // the frame stays visible.
            if (r0.Width < 10 || r0.Height < 10) return;

            r0.Inflate(-1, -1);
            dc.DrawRoundedRectangle(Brush, null, r0, eRad, eRad);
            double cbrw;
            // White side bars 5 pixels wide on both edges mark these two sources.
            if (Source == AppointmentSource.ClickDoc || Source == AppointmentSource.Mobile)
            {
                cbrw = 5;
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(r0.Left, r0.Top, cbrw, r0.Height), 0, 0);
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(r0.Right - cbrw, r0.Top, cbrw, r0.Height), 0, 0);
            }

            // Presence marker: a 5-pixel coloured bar (red when presented, dark orange when
            // waiting) with a black line at offset 4. The remaining area then shrinks by 2 pixels
            // on each side so text clears it.
            if (PresenceState == PresenceState.Presented)
            {
                cbrw = 5;
                dc.DrawRoundedRectangle(Brushes.Red, null, new Rect(r0.Left, r0.Top, cbrw, r0.Height), 0, 0);
                dc.DrawRoundedRectangle(Brushes.Black, null, new Rect(r0.Left + 4, r0.Top, 2, r0.Height), 0, 0);
                r0.Inflate(-2, 0);
            }
            else if (PresenceState == PresenceState.Waiting)
            {
                cbrw = 5;
                dc.DrawRoundedRectangle(Brushes.DarkOrange, null, new Rect(r0.Left, r0.Top, cbrw, r0.Height), 0, 0);
                dc.DrawRoundedRectangle(Brushes.Black, null, new Rect(r0.Left + 4, r0.Top, 2, r0.Height), 0, 0);
                r0.Inflate(-2, 0);
            }

            // Icons are queued in a fixed order. The first queued is drawn rightmost.
            var q = new Queue<ImageSource>();

            Rect replyIconRect = Rect.Empty;
            var replyIconAdded = -1;

            if (IsEventFromClickDoc)
            {
                q.Enqueue(DrawingEx.IconFromEmbededRes("Images.eventFromClickDocIcon.png"));
            }

            if (IsEventTodoTask)
            {
                q.Enqueue(DrawingEx.IconFromEmbededRes("Images.eventTodoTaskIcon.png"));
            }

            if (IsEventEmail)
            {
                q.Enqueue(DrawingEx.IconFromEmbededRes("Images.eventEmailIcon.png"));
            }

            if (IsEventSms)
            {
                // The SMS icon's position in the queue is remembered so the SMS reply mark can be
                // drawn on top of it.
                replyIconAdded = q.Count;

                q.Enqueue(DrawingEx.IconFromEmbededRes("Images.eventSmsIcon.png"));
            }
            if (IsEventNote)
            {
                q.Enqueue(DrawingEx.IconFromEmbededRes("Images.eventNoteIcon.png"));
            }

            #region twin appointment icons

            if (q.Count > 0)
            {
                var arr = q.ToArray();

                for (var k = 0; k < arr.Length; k++)
                {
                    var img = arr[k];
                    // Embedded icon images are drawn at 1 / 2.533 of their size.
                    var w = img.Width / 2.533;
                    var h = img.Height / 2.533;

                    // Icons run right to left along the bottom edge, 20 pixels apart. With three
                    // icons their right edges lie 1, 21 and 41 pixels left of the right border.
                    var p = new Rect(r0.Right - w - 1 - k * 20, r0.Bottom - h - 1, w, h);

                    dc.DrawImage(img, p);

                    if (k == replyIconAdded)
                        replyIconRect = p;
                }
            }

            // The overlap icon is drawn at full size in the bottom-right corner, over the first
            // event icon.
            if (IsPointed)
                if (IsTimeOverlapped)
                {
                    var img = DrawingEx.IconFromEmbededRes("Images.overlapped-app.png");
                    var p = new Rect(r0.Right - img.Width - 1, r0.Bottom - img.Height - 1, img.Width, img.Height);
                    dc.DrawImage(img, p);
                }

            #endregion

            // participationConfirmed icon
            var x = r0.Right;
            // Bold check mark in the top-right corner. x moves left by its width so an SMS reply
            // mark without an SMS icon lands beside it.
            if (ParticipationConfirmed)
            {
                var formattedText = new FormattedText("✓", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Segoe UI Symbol"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 14, 
                    Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                x -= formattedText.Width;
                dc.DrawText(formattedText, new Point(r0.Right - formattedText.Width, r0.Top - 2));
            }

            // SMS reply mark: red cross for declined, green check for confirmed and orange
            // question mark for other non-Unknown states.
            if (participationBySmsReply != ParticipationBySmsReply.Unknown)
            {
                string participationBySmsReplyCode;
                Brush participationBySmsReplyBrush;

                switch (participationBySmsReply)
                {
                    case ParticipationBySmsReply.Declined:
                        participationBySmsReplyCode = "✗";
                        participationBySmsReplyBrush = Brushes.Red;
                        break;
                    case ParticipationBySmsReply.Confirmed:
                        participationBySmsReplyCode = "✓";
                        participationBySmsReplyBrush = Brushes.Green;
                        break;
                    default:
                        participationBySmsReplyCode = "?";
                        participationBySmsReplyBrush = Brushes.DarkOrange;
                        break;
                }

                var formattedText = new FormattedText(participationBySmsReplyCode, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Segoe UI Symbol"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 14,
                    participationBySmsReplyBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                // With an SMS icon the mark sits on that icon's bottom-right corner; otherwise it
                // goes to the top edge left of the confirmation check.
                if (replyIconRect != Rect.Empty)
                {
                    dc.DrawText(formattedText,
                        new Point(replyIconRect.Right - formattedText.Width, replyIconRect.Bottom - formattedText.Height));
                }
                else
                {
                    x -= formattedText.Width;
                    dc.DrawText(formattedText, new Point(x, r0.Top - 2));
                }
            }

            // Text needs at least 20 pixels across in horizontal layout or 15 pixels in vertical
            // layout.
            if (horizortal && r0.Width < 20) return;
            if (!horizortal && r0.Height < 15) return;

            if (!resizable)
            {
                if (horizortal)
                {
                    if (!resizable)
                    {
                        
                        // When the arranged box is larger than the time-based PrimaryRect, a
                        // 3-pixel stripe as long as the real duration is drawn along the start
                        // edge. The text area then shifts past the stripe.
                        if (PrimaryRect.Height+1 < r0.Height)
                        {
                            var dxStart = 1d;
                            var dxWidth = 3d;
                            var w = PrimaryRect.Height - 2;
                            if (w > 0)
                                dc.DrawRoundedRectangle(TextBrush, null, new Rect(r0.Left + dxStart, r0.Top, dxWidth, w), 1, 1);
                            r0.X = r0.Left + dxStart + dxWidth;
                            r0.Width = r0.Width - dxStart - dxWidth;
                        }
                   }
                }
                else
                {
                    if (!resizable)
                    {
                        if (PrimaryRect.Width+1 < r0.Width)
                        {
                            var dyStart = 1d;
                            var dyHeight = 3d;
                            var w = PrimaryRect.Width - 2;
                            if (w < 0) w = 0;
                            dc.DrawRoundedRectangle(
                                TextBrush, null, new Rect(r0.Left, r0.Top + dyStart, w, dyHeight), 1, 1);
                            r0.Y = r0.Top + dyStart + dyHeight;
                            r0.Height = r0.Height - dyStart - dyHeight;
                        }
                    }
                }
            }

            var @as = Base.AppointmentXCharSize;

            // Text runs horizontally when the box is wider than tall or wider than seven character
            // widths; otherwise it is rotated to run along the box.
            var dtext = r0.Width > r0.Height;
            if (r0.Width > @as.Width*7)
                dtext = true;

            var t = string.Format("{0} - {1}", BeginTime.ToString("hh\\:mm"), EndTime.ToString("hh\\:mm"));
            var label = Label ?? "";
            var inscode = String.Empty;
            if (Patients != null)
                inscode = Patients.Select(p => p.Rc).FirstOrDefault();
            // Long numbers without a slash get one after the sixth character: "1234567890" becomes
            // "123456/7890".
            if (!string.IsNullOrEmpty(inscode) && inscode.Length > 7 && !inscode.Contains('/'))
                inscode = inscode.Substring(0,6) + "/" + inscode.Substring(6);

            var zpcode = String.Empty;
            if (Patients != null)
                zpcode = Patients.Select(p => p.ZP).FirstOrDefault();
            var phone = String.Empty;
            phone = Phone;

            // The name falls back to the first patient's name. If it is still empty, activity
            // takes its place further down and is cleared so it is not printed twice.
            if (label == "" && Patients != null) label = Patients.Select(p => p.Name).FirstOrDefault();
            var act = Activity ?? "";
            // Activity text is hidden for the external timetable sources.
            if (Source == AppointmentSource.TimetableExternal ||
                Source == AppointmentSource.TimetableExternalPublic ||
                Source == AppointmentSource.TimetableExternalHolidays) 
                act = "";

            var not = Note ?? "";
            not = not.Replace("\n", "");

            // i is the number of text lines that fit across the box, measured with the character
            // height.
            var i = 0;
            if (dtext)
            {
                r0 = new Rect(r0.Left + 6, r0.Top + 1, r0.Width - 6, r0.Height - 2);
                i = (int) (r0.Height/@as.Height);
            }
            else
            {
                r0 = new Rect(r0.Left + 1, r0.Top + 2, r0.Width - 2, r0.Height - 6);
                i = (int) (r0.Width/@as.Height);
            }
            if (label == null) label = "";
            if (label == "")
            {
                label = act;
                act = "";
            }
            var s = string.Empty;

            if (appLabels == null || appLabels.Length == 0)
            {
                s = string.Format("{0}", label);

                // Without configured labels, lines are filled by available space. One line holds
                // name, activity and note. Two lines put the times first. Three lines use a
                // separate activity line. More lines add the full note, or "..." while i is at
                // most 2 plus the note's line count: with i = 4 and a three-line note, 4 <= 5
                // gives "...".
                if (label == "" && act == "")
                    s = t;
                else if (i <= 1)
                {
                    s = label;
                    if (act != "")
                        s += " " + act;
                    if (not != "")
                        s += " (" + not.Replace("\r", " ") + ")";
                }
                else if (i <= 2)
                {
                    s = t + "\r" + label;
                    if (act != "")
                        s += " " + act;
                    if (not != "")
                        s += " (" + not.Replace("\r", " ") + ")";
                }
                else if (i <= 3)
                {
                    s = t + "\r" + label + "\r" + act;
                    if (not != "")
                        s += " (" + not.Replace("\r", " ") + ")";
                }
                else if (i <= 2 + not.Split('\r').Count())
                    s = t + "\r" + label + "\r" + act + "\r" + "...";
                else
                    s = t + "\r" + label + "\r" + act + "\r" + not;
            }
            else
            {
                // Digit groups matching this pattern are removed from the name before it is shown.
                Regex regex = new Regex(@"[0-9]{6}[\/ ]?[0-9]{3,4}");
                label = regex.Replace(label, "");

                int appLabelsCounter= 0;
                string oldS = s;
                foreach (string appLabel in appLabels)
                {
                    if (!string.IsNullOrEmpty(appLabel))
                    {
                        // Fields are appended in the configured order. Empty values add nothing,
                        // "allDisabled" adds nothing and an unknown key throws
                        // NotImplementedException.
                        switch (appLabel)
                        {
                            case "patientName":
                                s = s + " " + label;
                                break;
                            case "insuranceNumber":
                                if (!string.IsNullOrEmpty(inscode))
                                    s = s + " " + inscode;
                                break;
                            case "activity":
                                if (!string.IsNullOrEmpty(act))
                                    s = s + " " + act;
                                break;
                            case "note":
                                if (!string.IsNullOrEmpty(not))
                                    s = s + " (" + not.Replace("\r", " ") + ")";
                                break;
                            case "time":
                                s = s + " " + t;
                                break;
                            case "phoneNumber":
                                if(!string.IsNullOrEmpty(phone))
                                    s = s + " tel. " + phone;
                                break;
                            case "insuranceCode":
                                if (!string.IsNullOrEmpty(zpcode))
                                    s = s + " ZP: " + zpcode;
                                break;
                            default:
                                throw new NotImplementedException("Neznamy parametr: " + appLabel);
                            case "allDisabled":
                                break;
                        }

                        // Only fields that added text count as used lines.
                        if (s != oldS)
                        {
                            appLabelsCounter++;
                        }

                        s = s.Trim();
                        // A line break follows each field that added text while fewer than i lines
                        // are used. Once the box is full, remaining fields run on in the last
                        // line, where ellipsis trimming cuts them.
                        if (i > appLabelsCounter && s != oldS) s += "\r";
                        oldS = s;
                    }
                }
            }

            // Each line is trimmed with an ellipsis to one line of the box width and placed one
            // character height below the previous one.
            if (dtext)
            {
                var pos = new Point(r0.Left, r0.Top);
                foreach (var ss in s.Split('\r'))
                {
                    var formattedText = new FormattedText(ss, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        Base.AppointmentFont.Typeface, Base.AppointmentFont.Size, TextBrush, null, Base.TextFormattingMode);
                    formattedText.MaxTextWidth = r0.Width;
                    formattedText.MaxLineCount = 1;
                    formattedText.Trimming = TextTrimming.CharacterEllipsis;
                    dc.DrawText(formattedText, pos);
                    pos.Y += @as.Height;
                }
            }
            else
            {
                var o = r0.BottomLeft;

                // Text is rotated -90 degrees around the bottom-left corner so it reads upward
                // along the box. The box height becomes the line width, and successive lines step
                // across the box.
                dc.PushTransform(new RotateTransform(-90, o.X, o.Y));
                foreach (var ss in s.Split('\r'))
                {
                    var formattedText = new FormattedText(ss, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        Base.AppointmentFont.Typeface, Base.AppointmentFont.Size, TextBrush, null, Base.TextFormattingMode);
                    formattedText.MaxTextWidth = r0.Height;
                    formattedText.MaxLineCount = 1;
                    formattedText.Trimming = TextTrimming.CharacterEllipsis;
                    dc.DrawText(formattedText, o);
                    o.Y += @as.Height;
                }

                dc.Pop();
            }
        }

        /// <summary>
        /// Snaps the top-layer size to whole unit cells and updates EndTime. The size is rounded
        /// down to full cells and then up when the point is past half a cell: with d = 20, xy.Y =
        /// 55 gives 40, then 55 &gt; 50 gives 60; xy.Y = 45 stays 40. The result is never below one
        /// cell.
        /// </summary>
        private void OnResize(Point xy)
        {
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                var r = ViewTopRect;
                var cz = Base.UnitCellSize;
                var d = cz.Height;
                if (xy.Y > 0)
                    r.Height = (int) (xy.Y/d)*d;
                else
                    r.Height = 0;
                var dely = r.Height + d/2;
                if (xy.Y > dely) r.Height = r.Height + d;
                if (r.Height < d) r.Height = d;
                ViewTopRect = r;
                UpdateResize();
            }
            else
            {
                var r = ViewTopRect;
                var cz = Base.UnitCellSize;
                var d = cz.Width;
                if (xy.X > 0)
                    r.Width = (int) (xy.X/d)*d;
                else
                    r.Width = 0;
                var delx = r.Width + d/2;
                if (xy.X > delx) r.Width = r.Width + d;
                if (r.Width < d) r.Width = d;
                ViewTopRect = r;
                UpdateResize();
            }
        }

        /// <summary>
        /// Copies appointment data from iapp unless the content is already equal. With visual set
        /// it also moves the element: to another visible segment through ReAttach, or, when the
        /// target segment is not in view, by navigating one page toward the appointment's date.
        /// </summary>
        private void RefreshState(IAppointment iapp = null, bool visual = false)
        {
            // Patients, Phone and Email changes alone are not applied, because IsContentEqual does
            // not compare them.
            if (IsContentEqual(iapp)) return;

            if (iapp != null)
            {
                CalendarId = iapp.CalendarId;
                Id = iapp.Id;
                FreeAppointment = iapp.FreeAppointment;
                Date = iapp.Date;
                BeginTime = iapp.BeginTime;
                EndTime = iapp.EndTime;
                Activity = iapp.Activity;
                Note = iapp.Note;

                Color = iapp.Color;
                Source = iapp.Source;
                PrivateEvent = iapp.PrivateEvent;
                Label = iapp.Label;
                MaxPatientNum = iapp.MaxPatientNum;
                WebSynchronized = iapp.WebSynchronized;
                PreAppointment = iapp.PreAppointment;
                ClickDocNotifyOff = iapp.ClickDocNotifyOff;

                PresenceState = iapp.PresenceState;
                ParticipationConfirmed = iapp.ParticipationConfirmed;

                if (iapp.Patients != null)
                    Patients = iapp.Patients.ToList();

                Phone = iapp.Phone;
                Email = iapp.Email;
            }

            if (visual)
            {
                var nds = Base.FindVisualDateSegment(iapp);
                if (nds == null)
                {
                    var fds = Base.ViewFirstVisualSegment;
                    var cnc = NavigationCommand.Previous;
                    // Navigates forward when the date is on or after the first visible segment,
                    // otherwise backward.
                    if (iapp.Date >= fds.Date)
                        cnc = NavigationCommand.Next;
                    Base.Navigation(cnc, this);
                }
                else if (!nds.IsEqual(VisualDateSegment))
                    ReAttach(nds);

                if (VisualDateSegment != null)
                {
                    VisualDateSegment.InvalidateReArrange();
                    ForceRedraw();
                }
            }
        }

        /// <summary>
        /// Clears the cursor and returns keyboard focus to the host control.
        /// </summary>
        private void ReleaseFocus()
        {
            Cursor = null;
            Base.Focus();
        }

        /// <summary>
        /// Undoes changes using the snapshot from SaveState.
        /// </summary>
        private void RestoreState(bool visual = false)
        {
            RefreshState(_appstate, visual);
        }

        /// <summary>
        /// Rounds EndTime to the nearest multiple of secs (default AppointmentMinSecs) with a
        /// minimum length of one step. With secs 300, an end at 10:02 rounds to 10:00; if the start
        /// is 9:58 that is shorter than 300 s, so the end becomes 10:03.
        /// </summary>
        private void RoundEndTime(double secs = 0)
        {
            if (secs <= 0) secs = Base.AppointmentMinSecs;

            var rbt = BeginTime;
            var ret = EndTime;

            ret = TimeSpan.FromSeconds(Math.Round(ret.TotalSeconds/secs)*secs);
            if (ret.TotalSeconds - rbt.TotalSeconds < secs)
                ret = rbt.Add(TimeSpan.FromSeconds(secs));

            EndTime = ret;
        }

        /// <summary>
        /// Rounds BeginTime to the nearest multiple of secs. The end is pushed out only if the
        /// length drops below one step.
        /// </summary>
        private void RoundStartTime(double secs = 0)
        {
            if (secs <= 0) secs = Base.AppointmentMinSecs;

            var rbt = BeginTime;
            var ret = EndTime;

            rbt = TimeSpan.FromSeconds(Math.Round(rbt.TotalSeconds/secs)*secs);
            if (ret.TotalSeconds - rbt.TotalSeconds < secs)
                ret = rbt.Add(TimeSpan.FromSeconds(secs));

            BeginTime = rbt;
            EndTime = ret;
        }

        /// <summary>
        /// The snapshot is a separate Appointment built from this instance, so later edits here
        /// leave it unchanged.
        /// </summary>
        private void SaveState()
        {
            _appstate = new Appointment(this);
        }

        /// <summary>
        /// Starts a mouse drag after the host accepts it (new appointments skip that check). The
        /// grab offset is stored and the element is lifted to the top layer, semi-transparent. The
        /// result of the host's drag-drop start is returned.
        /// </summary>
        private bool StartDrag(Point xy, FrameworkElement exsrc)
        {
            if (!IsNew)
                if (Base.UIStartModifyAppointment(this) == null)
                    return false;

            _dragxyo = xy;
            IsDraged = true;
            BringTop(ArrangeRect);
            InvalidateVisual();
            Opacity = DragOpacity;
            return Base.StartDragDrop(this, exsrc);
        }

        /// <summary>
        /// Asks the host for permission, saves EndTime for cancelling, lifts the element to the top
        /// layer and captures the mouse. Capture makes moves outside the element still reach
        /// OnMouseMove.
        /// </summary>
        private void StartResize()
        {
            if (Base.UIStartModifyAppointment(this) == null)
                return;

            _resizeendtime = EndTime;
            IsResized = true;
            BringTop(ArrangeRect);
            CaptureMouse();
            InvalidateVisual();
        }

        /// <summary>
        /// Picks the cursor from the interaction state. Moving shows the active cursor over the
        /// element. Resizing shows the resize cursor within a widened zone. A selected element
        /// shows the resize cursor over the handle with Ctrl, and the active cursor elsewhere with
        /// Ctrl. All other cases get no cursor. Only real changes trigger a redraw.
        /// </summary>
        private void UpdateMouseCursor()
        {
            Cursor nc = null;
            if (IsMoved)
            {
                if (IsMouseOver)
                    nc = CalendarCntl.CursorActive;
                else
                    nc = null;
            }
            else if (IsResized)
            {
                var p = DrawingEx.MousePosition(this);
                var r = RenderRect;
                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    // While resizing, the zone along the time axis is widened by three quarters of
                    // a unit cell, at least 20 pixels. This keeps the resize cursor, and so the
                    // gesture, when the pointer runs slightly past the edge.
                    var i = Base.UnitCellSize.Height*0.75;
                    if (i < 20) i = 20;
                    r.Inflate(0, i);
                }
                else
                {
                    var x = Base.UnitCellSize.Width*0.75;
                    if (x < 20) x = 20;
                    r.Inflate(x, 0);
                }
                if (r.Contains(p))
                    nc = ResizeCursor;
                else
                    nc = null;
            }
            else if (IsSelected)
            {
                var p = Mouse.GetPosition(this);
                if (IsCtrlKey && IsReSizable && ResizeHandleRect.Contains(p))
                    nc = ResizeCursor;
                else if (IsCtrlKey && IsMouseOver)
                    nc = CalendarCntl.CursorActive;
                else if (IsMouseOver)
                    nc = null;
                else
                    nc = null;
            }
            else if (IsPointed)
                nc = null;

            if (Cursor != nc)
            {
                InvalidateVisual();
                Cursor = nc;
            }
        }

        /// <summary>
        /// Converts the current arranged length back to time: length / hour-cell size * 60 minutes.
        /// A height of 60 with a 80-pixel hour cell gives 45 minutes after BeginTime.
        /// </summary>
        private void UpdateResize()
        {
            var r = ArrangeRect;
            var cz = Base.HourCellSize;
            if (Base.Orientation == CalendarOrientation.Horizontal)
                EndTime = BeginTime + TimeSpan.FromMinutes(r.Height/cz.Height*60);
            else
                EndTime = BeginTime + TimeSpan.FromMinutes(r.Width/cz.Width*60);
        }

        /// <summary>
        /// Pumps the dispatcher at idle priority in 20 ms steps so the animations can run on this
        /// thread. It stops when both have completed, when the animation duration has elapsed or
        /// when the dispatcher shuts down.
        /// </summary>
        private void WaitForAnimationComplete(Duration tim)
        {
            var p = TimeSpan.FromMilliseconds(0);

            do
            {
                if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished) break;
                if (_animlevel <= 0) break;

                // The empty delegate at ApplicationIdle priority makes Invoke return only after
                // pending rendering and animation work has been processed.
                Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(delegate { }));
                p = p.Add(TimeSpan.FromMilliseconds(20));
                System.Threading.Thread.Sleep(20);
            } while (!(p.TotalMilliseconds > tim.TimeSpan.TotalMilliseconds));
        }

        #endregion
    }
}
