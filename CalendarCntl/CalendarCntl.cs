/*
 * The calendar control. It owns the layers (grid, working times, cursor, appointments, current-time
 * indicator, headers, top and scroll buttons), arranges them from its size, and keeps the day
 * segments (VisualDateSegment) of the view in the grid layer. The host answers its events: the
 * navigation event returns the day segments of the next view, the load request is answered through
 * LoadDateSegmentEntries, and the AppointmentUI event answers the start/finish/cancel handshake of
 * moving, resizing, copying and creating appointments that VisualAppointment drives (a null Result
 * refuses the step). Points of the control map to times and day segments, and the view scrolls
 * along the time axis within the 24 hours and along the date axis by navigation.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace CalendarCntl
{
    /// <summary>
    /// Dotaz na hostitele pri praci se schuzkou; Result == null znamena odmitnuti
    /// </summary>
    public class AppointmentUIEventArgs : EventArgs
    {
        /// <summary>
        /// Result starts as the appointment itself. When no handler is attached, or a handler
        /// leaves Result alone, the step goes ahead; only a handler that sets Result to null
        /// refuses it.
        /// </summary>
        public AppointmentUIEventArgs(VisualAppointment app, AppointmentUICommand cmd)
        {
            Appointment = app;
            Command = cmd;
            Result = app;
        }

        public VisualAppointment Appointment { get; private set; }

        public AppointmentUICommand Command { get; private set; }

        /// <summary>
        /// Any non-null value counts as consent where callers test the answer, as NewAppointment
        /// does against null. All handlers share one args object, so the last one to write wins.
        /// </summary>
        public object Result { get; set; }
    }

    /// <summary>
    /// Pismo z retezce vzhledu "rodina;velikost;styl;tloustka", napr. "Calibri;11;;Bold"
    /// </summary>
    public class FaceFont
    {
        /// <summary>
        /// Worked through "Calibri;11;;Bold": family Calibri, size 11, the empty third field keeps
        /// Normal style, and the weight is Bold. Each missing part falls back on its own: a null or
        /// blank spec or a blank family gives Calibri, and a size that is missing, not a number,
        /// zero or negative gives 12. Style and weight names go through the WPF converters as
        /// invariant strings, such as "Italic" or "SemiBold".
        /// </summary>
        public FaceFont(string spec)
        {
            // A null spec becomes "", which splits into one empty part, so every value takes its
            // default.
            string[] p = (spec ?? "").Split(';');
            string family = p.Length > 0 && p[0].Trim() != "" ? p[0].Trim() : "Calibri";
            double size;
            // The size is read with the invariant culture and without thousands separators, so
            // "10.5" gives 10.5, while "10,5" fails to parse and yields 12.
            if (p.Length < 2 || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out size) || size <= 0)
                size = 12;
            FontStyle style = FontStyles.Normal;
            if (p.Length > 2 && p[2].Trim() != "")
                style = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(p[2].Trim());
            FontWeight weight = FontWeights.Normal;
            if (p.Length > 3 && p[3].Trim() != "")
                weight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(p[3].Trim());
            Size = size;
            Typeface = new Typeface(new FontFamily(family), style, weight, FontStretches.Normal);
        }

        public double Size { get; private set; }

        public Typeface Typeface { get; private set; }
    }

    /// <summary>
    /// Vrstva s obsahem mrizky (dny, pracovni doby, schuzky), orezana na plochu mrizky
    /// </summary>
    internal class LayerContent : Layer
    {
        /// <summary>
        /// Anything the layer's children draw beyond its bounds is cut off. Arrange sets those
        /// bounds to the grid rectangle, so nothing reaches the headers or scroll buttons around
        /// it.
        /// </summary>
        public LayerContent(CalendarCntl cntl) : base(cntl)
        {
            ClipToBounds = true;
        }

        /// <summary>
        /// Places the layer on GridRect, which depends on the control size, orientation, grouping
        /// and fonts. ArrangeOverride calls it on every pass, so the layer follows those changes.
        /// </summary>
        internal void Arrange()
        {
            base.Arrange(Base.GridRect);
        }
    }

    public class CalendarCntl : FrameworkElement
    {
        /// <summary>
        /// Holds the ten layers as visual children in the order they are added. Later layers are
        /// drawn over earlier ones, so the grid is at the bottom and the scroll buttons are on top.
        /// </summary>
        private readonly VisualCollection _layers;
        /// <summary>
        /// Load requests still waiting for an answer, keyed by the id given to the host.
        /// LoadDateSegmentEntries accepts only ids found here and removes each one it answers.
        /// CancelRequests cancels the tokens and empties the map, so late answers are dropped.
        /// </summary>
        private readonly Dictionary<Guid, CancellationTokenSource> _requests = new Dictionary<Guid, CancellationTokenSource>();
        /// <summary>
        /// Redraws the current-time indicator once a minute. It is started on Loaded and stopped on
        /// Unloaded.
        /// </summary>
        private readonly DispatcherTimer _cttimer;
        private CalendarFace _face;
        /// <summary>
        /// Final size from the last ArrangeOverride; GridRect and RenderRect are derived from it.
        /// Before the first arrange it is empty, and GridRect then falls back to a width and height
        /// of 1.
        /// </summary>
        private Size _size;
        /// <summary>
        /// Number of day segments in the last loaded view. HourCellSize divides the date axis by it
        /// and ViewLastIndex counts with it; both treat 0 as 1.
        /// </summary>
        private int _viewCount;
        /// <summary>
        /// First visible time, 7:00 at start. ClampTopTime keeps it between 0 and 24 - HoursPerView
        /// hours.
        /// </summary>
        private TimeSpan _viewTopTime = TimeSpan.FromHours(7);
        private int _hoursPerView = 10;
        private int _unitsPerHour = 4;
        private int _viewHourMin;
        private int _viewHourMax = 24;
        private CalendarOrientation _orientation = CalendarOrientation.Horizontal;
        private DateSegmentGrouping _grouping = DateSegmentGrouping.DateOnly;
        /// <summary>
        /// Never null after construction, because the CursorRef setter ignores null.
        /// </summary>
        private DateTimeSegmentRef _cursorRef;
        private VisualAppointment _selected;
        /// <summary>
        /// Appointment in an edit the host is tracking. It is set only through UIActiveAppointment,
        /// which also updates the top layer and each day's arrows.
        /// </summary>
        private VisualAppointment _uiactive;
        private bool _dontViewCurrentTime;
        private string[] _appLabels;

        #region Cursors

        internal static readonly Cursor CursorActive = Cursors.SizeAll;
        internal static readonly Cursor CursorDrop = Cursors.Arrow;
        internal static readonly Cursor CursorDropOverlap = Cursors.Cross;
        /// <summary>
        /// OnDragOver turns this cursor into DragDropEffects.None. CursorDropOut is the same
        /// object, so it counts as a refused drop too.
        /// </summary>
        internal static readonly Cursor CursorDropX = Cursors.No;
        internal static readonly Cursor CursorDropOut = CursorDropX;
        internal static readonly Cursor CursorVerticalResize = Cursors.SizeNS;
        internal static readonly Cursor CursorVerticalResizeOverlap = Cursors.ScrollNS;
        internal static readonly Cursor CursorHorizontalResize = Cursors.SizeWE;
        internal static readonly Cursor CursorHorizontalResizeOverlap = Cursors.ScrollWE;

        #endregion

        public CalendarCntl()
        {
            Focusable = true;
            FocusVisualStyle = null;
            AllowDrop = true;
            ClipToBounds = true;

            ScrollTransformXY = new TranslateTransform();
            ScrollTransformX = new TranslateTransform();
            ScrollTransformY = new TranslateTransform();
            ScrollTransformOffest = new TranslateTransform();
            ScrollDownVisibility = ScrollLeftVisibility = ScrollRightVisibility = ScrollTodayVisibility = ScrollUpVisibility = Visibility.Visible;
            TextFormattingMode = TextFormattingMode.Display;
            AppointmentDropStyle = AppointmentDropStyle.ByMouseWithOverlap;
            ScrollAnimationTime = 200;
            DropAnimationTime = 200;
            // Set while LayerGrid is still null, so the InvalidateSegments call in the setter
            // returns at once. The fonts and brushes it builds are ready before any layer is
            // created.
            Face = new CalendarFace();
            var now = DateTime.Now;
            // For example, at 14:35 the cursor starts at today 14:00 with an empty calendar id.
            _cursorRef = new DateTimeSegmentRef(Guid.Empty, now.Date + TimeSpan.FromHours(now.Hour));

            // The VisualCollection parents each layer to this control, and index order is drawing
            // order.
            _layers = new VisualCollection(this);
            LayerGrid = new LayerContent(this);
            LayerWorkingTime = new LayerContent(this);
            LayerCursor = new LayerCursor(this);
            LayerAppointments = new LayerContent(this);
            LayerCTIndicator = new LayerCTIndicator(this);
            LayerFrontCursor = new LayerFrontCursor(this);
            LayerHdrHours = new LayerHeaderHours(this);
            LayerHdrDates = new LayerHeaderDates(this);
            LayerTop = new LayerTop(this);
            LayerScroll = new LayerScroll(this);
            // BeginInit/EndInit: vrstvy si v OnInitialized vytvori sve prvky az po pripojeni k ovladaci
            foreach (var layer in new Layer[] { LayerGrid, LayerWorkingTime, LayerCursor, LayerAppointments, LayerCTIndicator,
                                                LayerFrontCursor, LayerHdrHours, LayerHdrDates, LayerTop, LayerScroll })
            {
                layer.BeginInit();
                _layers.Add(layer);
                layer.EndInit();
            }

            // Background priority lets the ticks wait behind input and layout work.
            _cttimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMinutes(1) };
            _cttimer.Tick += (s, e) => LayerCTIndicator.ReDraw();
            // Loaded may fire more than once, for example after the control is moved in the tree.
            // The Init request is sent only while the grid has no day segments. Without a
            // NavigationCommandEvent handler, nothing is loaded.
            Loaded += (s, e) =>
            {
                _cttimer.Start();
                if (!VisualDateSegments.Any())
                    Navigation(NavigationCommand.Init, null);
            };
            Unloaded += (s, e) => _cttimer.Stop();
        }

        #region Events

        /// <summary>zmena polohy kurzoru</summary>
        public event CursorChangedHandler CursorChangedEvent;

        /// <summary>dny pohledu dostaly schuzky a pracovni doby</summary>
        public event CalenSegmentsLoadedEventHandler CalenSegmentsLoadedEvent;

        /// <summary>hostitel vraci v ReturnDateSegments dny noveho pohledu</summary>
        public event NavigationCommandEventHandler NavigationCommandEvent;

        /// <summary>hostitel nacte obsah dnu a preda ho do LoadDateSegmentEntries</summary>
        public event RequestLoadDateSegmentEntriesEventHandler RequestLoadDateSegmentEntriesEvent;

        /// <summary>
        /// Raised at the end of every LoadDateSegments with the descriptions just loaded, including
        /// reloads done by Rebuild.
        /// </summary>
        public event EventHandler<ViewChangedEventArgs> ViewChanged;

        /// <summary>
        /// Raised only when SelectedAppointment changes to a different object.
        /// </summary>
        public event EventHandler<SelectedAppointmentChangedEventArgs> SelectedAppointmentChanged;

        /// <summary>zacatek, konec a zruseni upravy, nova schuzka, editace, smazani, menu</summary>
        public event EventHandler<AppointmentUIEventArgs> AppointmentUI;

        public event EventHandler<InfoToolTipEventArgs> AppointmentInfo;

        public event EventHandler<InfoToolTipEventArgs> DateSegmentInfo;

        public event EventHandler<InfoToolTipEventArgs> SegmentArrowInfo;

        /// <summary>
        /// TriggerRightClickMenuEvent passes the original sender through instead of this control.
        /// </summary>
        public event EventHandler<RightClickMenuEventArgs> RightClickMenu;

        #endregion

        #region Layers

        internal LayerContent LayerGrid { get; private set; }
        internal LayerContent LayerWorkingTime { get; private set; }
        internal LayerCursor LayerCursor { get; private set; }
        internal LayerContent LayerAppointments { get; private set; }
        internal LayerCTIndicator LayerCTIndicator { get; private set; }
        internal LayerFrontCursor LayerFrontCursor { get; private set; }
        internal LayerHeaderHours LayerHdrHours { get; private set; }
        internal LayerHeaderDates LayerHdrDates { get; private set; }
        internal LayerTop LayerTop { get; private set; }
        internal LayerScroll LayerScroll { get; private set; }

        /// <summary>
        /// Exposes the layers to WPF so they render and take part in hit testing. GetVisualChild
        /// takes indices 0 to VisualChildrenCount - 1.
        /// </summary>
        protected override int VisualChildrenCount => _layers.Count;

        protected override Visual GetVisualChild(int index)
        {
            return _layers[index];
        }

        #endregion

        #region Settings

        public CalendarOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                // A new orientation swaps the time and date axes, so Rebuild recreates every day
                // segment and the hour header. Setting the same value does nothing.
                if (_orientation == value) return;
                _orientation = value;
                Rebuild();
            }
        }

        public DateSegmentGrouping Grouping
        {
            get { return _grouping; }
            set
            {
                // Works like Orientation: any new grouping rebuilds all day segments, since group
                // headers and separators change the layout.
                if (_grouping == value) return;
                _grouping = value;
                Rebuild();
            }
        }

        public ViewDateStyle ViewDateStyle
        {
            get
            {
                // Counts distinct dates over every day segment in the grid, so several calendars
                // on one date count once. Example: 3 calendars over 5 dates make 15 segments but
                // only 5 dates, which gives Week. One date or an empty grid gives Day, and 15 or
                // more dates give Month.
                int days = VisualDateSegments.Select(x => x.Date).Distinct().Count();
                if (days <= 1) return ViewDateStyle.Day;
                if (days <= 14) return ViewDateStyle.Week;
                return ViewDateStyle.Month;
            }
        }

        public AppointmentDropStyle AppointmentDropStyle { get; set; }

        /// <summary>ms</summary>
        public double DropAnimationTime { get; set; }

        /// <summary>ms</summary>
        public double ScrollAnimationTime { get; set; }

        /// <summary>
        /// False makes ScroolToAppointment center the appointment's time span. True scrolls only as
        /// far as needed to show it.
        /// </summary>
        public bool DontViewAppInCalendarCenter { get; set; }

        public bool DontViewCurrentTime
        {
            get { return _dontViewCurrentTime; }
            set
            {
                // The layer is only hidden; the minute timer keeps running and keeps redrawing it.
                _dontViewCurrentTime = value;
                LayerCTIndicator.Visibility = value ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public int UnitsPerHour
        {
            get { return _unitsPerHour; }
            set
            {
                // At least 1. For example, 4 gives 15-minute units, so AppointmentMinSecs is 900
                // and clicks snap to quarter hours. Only arrangement is invalidated, and
                // ViewTopTime keeps its value.
                _unitsPerHour = Math.Max(1, value);
                InvalidateArrange();
            }
        }

        public int HoursPerView
        {
            get { return _hoursPerView; }
            set
            {
                // Clamped to 1..24. The top time is clamped again in the next ArrangeOverride:
                // with the top at 20:00 and a new value of 10, the top becomes 14:00.
                _hoursPerView = Math.Min(24, Math.Max(1, value));
                InvalidateArrange();
            }
        }

        /// <summary>prvni zobrazena hodina</summary>
        public TimeSpan ViewTopTime
        {
            get { return _viewTopTime; }
            set
            {
                // Clamped first: with 10 hours per view, 18:00 becomes 14:00 and -2:00 becomes
                // 0:00. The scroll transforms then animate to the new offset.
                _viewTopTime = ClampTopTime(value);
                SetViewOffset(true);
            }
        }

        /// <summary>hodiny pred ViewHourMin a od ViewHourMax jsou mimo provoz; schuzky se do nich nepousti</summary>
        public int ViewHourMin
        {
            get { return _viewHourMin; }
            set
            {
                // Clamped to 0..24, with no order enforced against ViewHourMax. LockHourMin and
                // LockHourMax sort the pair, so 18 and 8 give the same 8 to 18 range as 8 and 18.
                _viewHourMin = Math.Min(24, Math.Max(0, value));
                InvalidateSegments();
            }
        }

        public int ViewHourMax
        {
            get { return _viewHourMax; }
            set
            {
                // Clamped to 0..24 the same way. Both setters repaint all day segments and hour
                // headers through InvalidateSegments.
                _viewHourMax = Math.Min(24, Math.Max(0, value));
                InvalidateSegments();
            }
        }

        /// <summary>
        /// OnMouseLeftButtonDown starts a Ctrl-click appointment only when LockHourMin &lt;= hour
        /// &lt; LockHourMax. With 8 and 18, 7:45 and 18:00 are refused and 17:45 is allowed.
        /// </summary>
        internal double LockHourMin => Math.Min(ViewHourMin, ViewHourMax);

        internal double LockHourMax => Math.Max(ViewHourMin, ViewHourMax);

        /// <summary>nejkratsi delka schuzky = jedna jednotka</summary>
        internal double AppointmentMinSecs => 3600.0 / UnitsPerHour;

        /// <summary>polozky popisku schuzek (AppointmentLabels), null = vychozi text</summary>
        public string[] AppLabels
        {
            get { return _appLabels; }
            set
            {
                _appLabels = value;
                // Pushes the new label set to each appointment of each day segment in the grid and
                // repaints it. Appointments created later get the stored value from the code that
                // creates them.
                foreach (var vds in VisualDateSegments)
                    foreach (var va in vds.VisualAppointments)
                    {
                        va.AppLabels = value;
                        va.InvalidateVisual();
                    }
            }
        }

        /// <summary>
        /// Used when ApplyFace and VerticalHourWidth measure text; Display by default.
        /// </summary>
        public TextFormattingMode TextFormattingMode { get; set; }

        /// <summary>
        /// All five start Visible in the constructor; this class only stores them.
        /// </summary>
        public Visibility ScrollTodayVisibility { get; set; }
        public Visibility ScrollLeftVisibility { get; set; }
        public Visibility ScrollRightVisibility { get; set; }
        public Visibility ScrollUpVisibility { get; set; }
        public Visibility ScrollDownVisibility { get; set; }

        #endregion

        #region Look

        public CalendarFace Face
        {
            get { return _face; }
            set
            {
                // A null value is replaced by a default CalendarFace, so _face is never null after
                // construction.
                _face = value ?? new CalendarFace();
                // ApplyFace rebuilds the fonts and brushes first. The layout and every day segment
                // are then invalidated so the new look takes effect.
                ApplyFace();
                InvalidateArrange();
                InvalidateSegments();
            }
        }

        internal FaceFont AppointmentFont { get; private set; }
        internal FaceFont HeaderFont { get; private set; }
        internal FaceFont SubHeaderFont { get; private set; }
        internal FaceFont TimeSegmentFont { get; private set; }
        /// <summary>
        /// Width and height of "X" in the appointment font, measured once per Face.
        /// </summary>
        internal Size AppointmentXCharSize { get; private set; }

        /// <summary>
        /// Each indexed brush array comes from FaceColors and has 31 entries: indices 0 to 29, and
        /// index 30 for the _99 color.
        /// </summary>
        internal Brush[] AppointmentBrush { get; private set; }
        internal Brush[] AppointmentFrameBrush { get; private set; }
        internal Brush[] AppointmentFreeBrush { get; private set; }
        internal Brush[] AppointmentTextBrush { get; private set; }
        internal Brush AppointmentSurroundBrush { get; private set; }
        internal Brush[] TimeSegmentBrush { get; private set; }
        internal Brush[] TimeSegmentFrameBrush { get; private set; }
        internal Brush[] TimeSegmentTextBrush { get; private set; }
        internal Pen[] TimeSegmentUnitDividerPen { get; private set; }
        internal Pen BackPen { get; private set; }
        internal Brush FreeDaysBrush { get; private set; }
        internal Brush FreeDaysTextBrush { get; private set; }
        internal Brush GridBrush { get; private set; }
        internal Brush GridBrushNot { get; private set; }
        internal Brush HeaderBrush { get; private set; }
        internal Brush HeaderTextBrush { get; private set; }
        internal Brush WeekEndBrush { get; private set; }
        internal Brush WeekEndTextBrush { get; private set; }
        internal Brush ViewArrowBrush { get; private set; }
        internal Brush ViewArrowBrush_notview { get; private set; }
        internal Brush ViewArrowBrush_pointed { get; private set; }
        internal Brush ViewArrowBrush_pressed { get; private set; }

        // barvy vzhledu _0.._29 a _99 (na poslednim miste, kam padaji vyssi indexy)
        private string[] FaceColors(string name)
        {
            // Indices 0..29 followed by 99, so the array has 31 items and item 30 holds the _99
            // value. For example, "AppointmentColor" reads AppointmentColor_0 through
            // AppointmentColor_29, then AppointmentColor_99.
            var idx = Enumerable.Range(0, 30).Concat(new[] { 99 });
            // Reads public fields of CalendarFace by name through reflection. Each of the 31 names
            // must exist as a public field, because GetField returns null otherwise and GetValue
            // then throws.
            return idx.Select(i => (string)typeof(CalendarFace).GetField(name + "_" + i).GetValue(_face)).ToArray();
        }

        /// <summary>
        /// Rebuilds every derived look value from _face. The fonts come first because the X size is
        /// measured with the new AppointmentFont and the current TextFormattingMode.
        /// </summary>
        private void ApplyFace()
        {
            var f = _face;
            AppointmentFont = new FaceFont(f.AppointmentFont);
            HeaderFont = new FaceFont(f.HeaderFont);
            SubHeaderFont = new FaceFont(f.SubHeaderFont);
            TimeSegmentFont = new FaceFont(f.TimeSegmentFont);
            var x = new FormattedText("X", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, AppointmentFont.Typeface,
                AppointmentFont.Size, Brushes.Black, null, TextFormattingMode);
            AppointmentXCharSize = new Size(x.Width, x.Height);

            AppointmentBrush = FaceColors("AppointmentColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            AppointmentFrameBrush = FaceColors("AppointmentFrameColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            AppointmentFreeBrush = FaceColors("AppointmentFreeColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            AppointmentTextBrush = FaceColors("AppointmentTextColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            TimeSegmentBrush = FaceColors("TimeSegmentColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            TimeSegmentFrameBrush = FaceColors("TimeSegmentFrameColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            TimeSegmentTextBrush = FaceColors("TimeSegmentTextColor").Select(c => (Brush)DrawingEx.ToSolidBrush(c)).ToArray();
            TimeSegmentUnitDividerPen = FaceColors("TimeSegmentUnitDividerColor").Select(c => NewPen(c)).ToArray();
            AppointmentSurroundBrush = DrawingEx.ToSolidBrush(f.AppointmentSurroundColor);
            BackPen = NewPen(f.BackColor);
            FreeDaysBrush = DrawingEx.ToSolidBrush(f.FreeDaysColor);
            FreeDaysTextBrush = DrawingEx.ToSolidBrush(f.FreeDaysTextColor);
            GridBrush = DrawingEx.ToSolidBrush(f.GridColor);
            GridBrushNot = DrawingEx.ToSolidBrush(f.GridColorNot);
            HeaderBrush = DrawingEx.ToSolidBrush(f.HeaderColor);
            HeaderTextBrush = DrawingEx.ToSolidBrush(f.HeaderTextColor);
            WeekEndBrush = DrawingEx.ToSolidBrush(f.WeekEndColor);
            WeekEndTextBrush = DrawingEx.ToSolidBrush(f.WeekEndTextColor);
            ViewArrowBrush = DrawingEx.ToSolidBrush(f.ViewArrowColor);
            ViewArrowBrush_notview = DrawingEx.ToSolidBrush(f.ViewArrowColor_notview);
            ViewArrowBrush_pointed = DrawingEx.ToSolidBrush(f.ViewArrowColor_pointed);
            ViewArrowBrush_pressed = DrawingEx.ToSolidBrush(f.ViewArrowColor_pressed);
        }

        /// <summary>
        /// A 1-unit pen, frozen so it cannot change afterwards and can be shared by every drawing
        /// that uses it.
        /// </summary>
        private static Pen NewPen(string color)
        {
            var pen = new Pen(DrawingEx.ToSolidBrush(color), 1);
            pen.Freeze();
            return pen;
        }

        #endregion

        #region Geometry

        /// <summary>
        /// The whole control from its origin, sized by the last arrange.
        /// </summary>
        internal Rect RenderRect => new Rect(_size);

        internal double ScrollButtonSize => 16;

        internal double ScrollButtonOffset => 2;

        internal double SideCursorSize => 6;

        /// <summary>
        /// The current-time indicator strip has the same width as the cursor strip.
        /// </summary>
        internal double SideCTIndicatorSize => SideCursorSize;

        internal double GroupSeparatorDim => 4;

        /// <summary>
        /// Group headers and group separators take space only when grouping is not DateOnly.
        /// </summary>
        internal bool IsGroupHeaderVisible => Grouping != DateSegmentGrouping.DateOnly;

        /// <summary>
        /// Font size times the family's line spacing, rounded up. For example, size 12 with line
        /// spacing 1.22 gives 14.64, so 15.
        /// </summary>
        private double HeaderLineHeight => Math.Ceiling(HeaderFont.Size * HeaderFont.Typeface.FontFamily.LineSpacing);

        /// <summary>vyska hlavicky dne (vodorovne)</summary>
        internal double HeaderSize => 2 * Math.Ceiling(SubHeaderFont.Size * SubHeaderFont.Typeface.FontFamily.LineSpacing) + 6;

        /// <summary>vyska hlavicky skupiny (vodorovne)</summary>
        internal double HeaderGroupSize => HeaderLineHeight + 6;

        /// <summary>radek hlavicky skupiny nad prvnim dnem skupiny (svisle)</summary>
        internal double GroupRowHeaderDim => HeaderLineHeight + 6;

        /// <summary>vyska hlavicky hodin (svisle)</summary>
        internal double HorizontalHourHeight => HeaderLineHeight + 8;

        /// <summary>sirka hlavicky hodin (vodorovne)</summary>
        internal double VerticalHourWidth
        {
            get
            {
                // Measures the text "00 " in the header font on every read, then rounds up and
                // adds 16 of padding. For example, a width of 19.3 gives 36.
                var ft = new FormattedText("00 ", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, HeaderFont.Typeface,
                    HeaderFont.Size, Brushes.Black, null, TextFormattingMode);
                return Math.Ceiling(ft.Width) + 16;
            }
        }

        /// <summary>sirka sloupce hlavicek dnu (svisle)</summary>
        private double DateHeaderWidth => 120;

        /// <summary>
        /// The area left for the day grid after the headers, the side strips and a ScrollButtonSize
        /// border on every edge. Horizontal example with VerticalHourWidth 36, no groups,
        /// HeaderSize 36 and a size of 800 by 600: left = 16+36+6+1 = 59, top = 16+36+6+1 = 59,
        /// width = 800-16-59 = 725, height = 600-16-59 = 525.
        /// </summary>
        internal Rect GridRect
        {
            get
            {
                double b = ScrollButtonSize;
                double left, top;
                if (Orientation == CalendarOrientation.Horizontal)
                {
                    left = b + VerticalHourWidth + SideCursorSize + 1;
                    top = b + (IsGroupHeaderVisible ? HeaderGroupSize : 0) + HeaderSize + SideCursorSize + 1;
                }
                else
                {
                    left = b + DateHeaderWidth + SideCursorSize + 1;
                    top = b + HorizontalHourHeight + SideCursorSize + 1;
                }
                // aspon 1 bod: vrstvy si od rozmeru odecitaji okrajovy bod
                return new Rect(left, top, Math.Max(_size.Width - b - left, 1), Math.Max(_size.Height - b - top, 1));
            }
        }

        /// <summary>
        /// The hour header sits beside the grid along the time axis, as long as the grid. The side
        /// cursor strip and a 1-point gap separate them. It is left of the grid in the horizontal
        /// layout and above it in the vertical one.
        /// </summary>
        internal Rect HdrHoursRect
        {
            get
            {
                var g = GridRect;
                if (Orientation == CalendarOrientation.Horizontal)
                    return new Rect(g.Left - SideCursorSize - 1 - VerticalHourWidth, g.Top, VerticalHourWidth, g.Height);
                return new Rect(g.Left, g.Top - SideCursorSize - 1 - HorizontalHourHeight, g.Width, HorizontalHourHeight);
            }
        }

        /// <summary>
        /// The date header lies across the date axis. Horizontally it sits above the grid, as tall
        /// as the optional group header plus the day header. Vertically it is a 120-wide column
        /// left of the grid.
        /// </summary>
        internal Rect HdrDatesRect
        {
            get
            {
                var g = GridRect;
                if (Orientation == CalendarOrientation.Horizontal)
                {
                    double h = (IsGroupHeaderVisible ? HeaderGroupSize : 0) + HeaderSize;
                    return new Rect(g.Left, g.Top - SideCursorSize - 1 - h, g.Width, h);
                }
                return new Rect(g.Left - SideCursorSize - 1 - DateHeaderWidth, g.Top, DateHeaderWidth, g.Height);
            }
        }

        /// <summary>
        /// Bunka hodiny: vodorovne sirka sloupce dne x vyska hodiny, svisle sirka hodiny x vyska radku dne.
        /// Hodina = plocha mrizky / HoursPerView, den = (plocha mrizky - mezery skupin) / pocet dnu pohledu.
        /// </summary>
        internal Size HourCellSize
        {
            get
            {
                var g = GridRect;
                var view = ViewVisualDateSegments.ToList();
                // This is the number of days loaded, not the days counted here. Before the first
                // load it is 0, which is treated as 1.
                int count = Math.Max(_viewCount, 1);
                double extra = 0;
                if (IsGroupHeaderVisible)
                {
                    // Each group end reserves a separator. In the vertical layout, each group
                    // start also reserves a header row.
                    extra += view.Count(x => x.IsLastInGroup) * GroupSeparatorDim;
                    if (Orientation == CalendarOrientation.Vertical)
                        extra += view.Count(x => x.IsFirstInGroup) * GroupRowHeaderDim;
                }
                // Horizontal example with a 725 by 525 grid, 5 days, 10 hours per view and no
                // groups: 145 by 52.5. With groups and two days ending a group, 8 is taken off
                // first: (725 - 8) / 5 = 143.4. Each side is at least 10, so with many days the
                // cells can run past the grid.
                if (Orientation == CalendarOrientation.Horizontal)
                    return new Size(Math.Max((g.Width - extra) / count, 10), Math.Max(g.Height / HoursPerView, 10));
                return new Size(Math.Max(g.Width / HoursPerView, 10), Math.Max((g.Height - extra) / count, 10));
            }
        }

        internal Size UnitCellSize
        {
            get
            {
                // One hour cell cut along the time axis by UnitsPerHour. With the example above
                // and 4 units, this gives 145 by 13.125.
                var s = HourCellSize;
                if (Orientation == CalendarOrientation.Horizontal)
                    return new Size(s.Width, s.Height / UnitsPerHour);
                return new Size(s.Width / UnitsPerHour, s.Height);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Takes all the space offered. On an infinite axis, as inside a StackPanel or
            // ScrollViewer, it asks for 0 on that axis.
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Stored first, because every rectangle arranged below is computed from it.
            _size = finalSize;
            LayerGrid.Arrange();
            LayerWorkingTime.Arrange();
            LayerAppointments.Arrange();
            LayerHdrHours.Arrange();
            // Each day segment is arranged between the hour header and the date header, over a
            // copy of the list.
            foreach (var vds in VisualDateSegments.ToList())
                vds.Arrange();
            LayerHdrDates.Arrange();
            LayerCursor.Arrange();
            LayerFrontCursor.Arrange();
            LayerCTIndicator.Arrange();
            LayerTop.Arrange();
            LayerScroll.InvalidateArrange();
            LayerScroll.Arrange();
            // Clamped again here, since HoursPerView or the size may have changed; the offset is
            // then set without animation.
            _viewTopTime = ClampTopTime(_viewTopTime);
            SetViewOffset(false);
            return finalSize;
        }

        #endregion

        #region Segments and view

        /// <summary>dny v mrizce v poradi retezu</summary>
        internal IEnumerable<VisualDateSegment> VisualDateSegments => LayerGrid.Children.OfType<VisualDateSegment>();

        /// <summary>
        /// Index into LayerGrid's children of the first day shown. LoadDateSegments resets it to 0,
        /// because only the new view remains in the grid.
        /// </summary>
        internal int ViewFirstIndex { get; set; }

        /// <summary>
        /// Examples: a first index of 0 with 5 loaded days and 7 children gives 4; with 3 children
        /// it gives 2; an empty grid gives -1.
        /// </summary>
        internal int ViewLastIndex => Math.Min(ViewFirstIndex + Math.Max(_viewCount, 1), LayerGrid.Children.Count) - 1;

        /// <summary>
        /// Take is given at least 0, so an empty grid yields no days.
        /// </summary>
        internal IEnumerable<VisualDateSegment> ViewVisualDateSegments =>
            VisualDateSegments.Skip(ViewFirstIndex).Take(Math.Max(ViewLastIndex - ViewFirstIndex + 1, 0));

        /// <summary>
        /// Null when the grid has no day at ViewFirstIndex.
        /// </summary>
        internal VisualDateSegment ViewFirstVisualSegment => GetVisualDateSegment(ViewFirstIndex);

        /// <summary>dny aktualniho pohledu</summary>
        public IEnumerable<IDateSegment> ViewDateSegments => ViewVisualDateSegments.Cast<IDateSegment>().ToList();

        internal VisualDateSegment GetVisualDateSegment(int index)
        {
            // An index out of range, or a child that is not a VisualDateSegment, gives null.
            if (index < 0 || index >= LayerGrid.Children.Count)
                return null;
            return LayerGrid.Children[index] as VisualDateSegment;
        }

        internal int ViewFirstColumn => ViewFirstIndex;

        /// <summary>
        /// The top time in units, rounded. With 4 units, 7:00 is row 28, and 7:12 is 28.8, so row
        /// 29.
        /// </summary>
        internal int ViewTopRow => (int)Math.Round(ViewTopTime.TotalHours * UnitsPerHour);

        /// <summary>posun obsahu mrizky: levy horni roh pohledu v souradnicich dnu</summary>
        internal Point ViewOffsetXY
        {
            get
            {
                var first = ViewFirstVisualSegment;
                // The date coordinate is the Offest of the first view day, or 0 when there is
                // none. The time coordinate is hours times the hour cell length; for example, 7:00
                // at 52.5 per hour gives 367.5.
                double date = first == null ? 0 : first.Offest;
                if (Orientation == CalendarOrientation.Horizontal)
                    return new Point(date, ViewTopTime.TotalHours * HourCellSize.Height);
                return new Point(ViewTopTime.TotalHours * HourCellSize.Width, date);
            }
        }

        /// <summary>
        /// SetViewOffset moves all three to the negated view offset. XY moves on both axes; X and Y
        /// move on one axis each, for layers that scroll along one direction only.
        /// </summary>
        internal TranslateTransform ScrollTransformXY { get; private set; }
        internal TranslateTransform ScrollTransformX { get; private set; }
        internal TranslateTransform ScrollTransformY { get; private set; }

        /// <summary>transformace schuzky v horni vrstve, umistene uz v souradnicich pohledu (MoveToCursor)</summary>
        internal TranslateTransform ScrollTransformOffest { get; private set; }

        private TimeSpan ClampTopTime(TimeSpan top)
        {
            // Keeps the top between 0 and 24 - HoursPerView hours. With 10 hours per view, 16:00
            // becomes 14:00; with 24 hours per view, the top is always 0:00.
            double max = Math.Max(24 - HoursPerView, 0);
            double h = Math.Min(Math.Max(top.TotalHours, 0), max);
            return TimeSpan.FromHours(h);
        }

        private void SetViewOffset(bool animate)
        {
            // After the transforms move, every day is told it scrolled and both cursor layers
            // redraw. A selected appointment being moved on the top layer in view coordinates is
            // put back at the cursor.
            var o = ViewOffsetXY;
            Animate(ScrollTransformXY, TranslateTransform.XProperty, -o.X, animate);
            Animate(ScrollTransformXY, TranslateTransform.YProperty, -o.Y, animate);
            Animate(ScrollTransformX, TranslateTransform.XProperty, -o.X, animate);
            Animate(ScrollTransformY, TranslateTransform.YProperty, -o.Y, animate);
            foreach (var vds in VisualDateSegments)
                vds.OnScrolled();
            LayerCursor.ReDraw();
            LayerFrontCursor.ReDraw();
            var va = SelectedAppointment;
            if (va != null && va.IsMoved && va.IsOnTopScrolled)
                va.MoveToCursor();
        }

        // animuje z aktualni polohy; beziciho animovani se nedotkne, nemeni-li se cil
        private void Animate(TranslateTransform t, DependencyProperty p, double to, bool animate)
        {
            // ReadLocalValue gives the base value without any animation. If it already equals the
            // target, a running animation toward that target is left alone instead of restarting.
            object local = t.ReadLocalValue(p);
            if (local is double && (double)local == to)
                return;
            // GetValue includes any running animation, so the new animation starts from where the
            // view is drawn now.
            double from = (double)t.GetValue(p);
            // The base value is set to the target at once. With FillBehavior.Stop, the property
            // falls back to it when the animation ends, so the final position holds with no
            // animation left attached.
            t.SetValue(p, to);
            if (animate && ScrollAnimationTime > 0)
            {
                // sipky dnu se kontroluji znovu az v cilove poloze
                var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(ScrollAnimationTime)) { FillBehavior = FillBehavior.Stop };
                // Days are notified once more when the animation reaches its end position.
                anim.Completed += (s, e) =>
                {
                    foreach (var vds in VisualDateSegments)
                        vds.OnScrolled();
                };
                t.BeginAnimation(p, anim);
            }
            else
                t.BeginAnimation(p, null);
        }

        /// <summary>posun pohledu o hodiny</summary>
        internal void ScrollTime(double hours)
        {
            // Goes through the ViewTopTime setter, so the result is clamped and animated. For
            // example, a top of 14:00 with 10 hours per view plus 1 hour clamps back to 14:00, and
            // nothing moves.
            ViewTopTime = ViewTopTime + TimeSpan.FromHours(hours);
        }

        /// <summary>zajisti, ze cas je v pohledu; center = vystredit</summary>
        private void ScrollTimeIntoView(TimeSpan from, TimeSpan to, bool center)
        {
            // Example with 10 hours per view: centering 9:00-10:00 sets the top to 9:30 - 5:00 =
            // 4:30. Without centering, a range starting above the top moves the top to its start,
            // a range ending past the bottom aligns the bottom to its end, and a visible range
            // leaves the view alone. The setter then clamps.
            var top = ViewTopTime;
            var bottom = top + TimeSpan.FromHours(HoursPerView);
            if (center)
                ViewTopTime = TimeSpan.FromTicks((from + to).Ticks / 2) - TimeSpan.FromHours(HoursPerView / 2.0);
            else if (from < top)
                ViewTopTime = from;
            else if (to > bottom)
                ViewTopTime = to - TimeSpan.FromHours(HoursPerView);
        }

        internal void ScrollButtonClicked(VisualScrollBtn.Type type)
        {
            // Time buttons scroll by one hour and date buttons navigate; which arrows do which
            // depends on the orientation. Today sends Init without the cursor, so the host picks
            // the position.
            bool horz = Orientation == CalendarOrientation.Horizontal;
            switch (type)
            {
                case VisualScrollBtn.Type.Today:
                    Navigation(NavigationCommand.Init, null, true);
                    break;
                case VisualScrollBtn.Type.Up:
                    if (horz) ScrollTime(-1); else Navigation(NavigationCommand.Previous, null);
                    break;
                case VisualScrollBtn.Type.Down:
                    if (horz) ScrollTime(1); else Navigation(NavigationCommand.Next, null);
                    break;
                case VisualScrollBtn.Type.Left:
                    if (horz) Navigation(NavigationCommand.Previous, null); else ScrollTime(-1);
                    break;
                case VisualScrollBtn.Type.Right:
                    if (horz) Navigation(NavigationCommand.Next, null); else ScrollTime(1);
                    break;
            }
        }

        /// <summary>
        /// Prechod na jiny pohled: hostitel vrati dny noveho pohledu, nove dny se pripoji na konec (vpred)
        /// nebo na zacatek (vzad), dny mimo pohled se odpoji. Schuzka va se po prechodu prepoji do sveho dne.
        /// </summary>
        internal void Navigation(NavigationCommand cmd, VisualAppointment va)
        {
            Navigation(cmd, va, false);
        }

        /// <summary>
        /// Public entry for the host; no appointment is carried along.
        /// </summary>
        public void Navigate(NavigationCommand cmd)
        {
            Navigation(cmd, null, false);
        }

        private void Navigation(NavigationCommand cmd, VisualAppointment va, bool today)
        {
            var handler = NavigationCommandEvent;
            // Does nothing without a NavigationCommandEvent handler.
            if (handler == null)
                return;
            IDateSegmentRef navseg = ViewFirstVisualSegment;
            // Backward and Init commands take the first view day as reference, and forward
            // commands take the last. The host thus computes the next view from the edge in that
            // direction.
            if (cmd == NavigationCommand.Next || cmd == NavigationCommand.NextPage || cmd == NavigationCommand.JumpNext)
                navseg = GetVisualDateSegment(ViewLastIndex);
            var e = new NavigationCommandEventArgs(cmd, navseg);
            // When an appointment travels with the view change, its start becomes the cursor hint.
            // For Today, no hint is sent.
            if (va != null)
                e.CursorRef = new DateTimeSegmentRef(va.CalendarId, va.Date + va.BeginTime);
            else if (!today)
                e.CursorRef = CursorRef;
            handler(this, e);
            // A host that leaves ReturnDateSegments null keeps the current view.
            if (e.ReturnDateSegments == null)
                return;
            LoadDateSegments(e.ReturnDateSegments.ToList());
            // kurzor na vraceny den; neni-li jeho kalendar v pohledu, na stejny den jineho kalendare
            var cur = e.CursorRef ?? CursorRef;
            // The host may change e.CursorRef. The cursor's day is looked up by calendar and date,
            // then by date alone, and finally the first view day is used.
            var cds = VisualDateSegments.FirstOrDefault(x => x.IsEqual(cur)) ?? VisualDateSegments.FirstOrDefault(x => x.Date == cur.Date) ?? ViewFirstVisualSegment;
            if (cds != null)
            {
                // Keeps the cursor's time on the found day and scrolls only far enough to show one
                // unit from it.
                CursorRef = new DateTimeSegmentRef(cds, cur.Time);
                ScrollTimeIntoView(cur.Time, cur.Time + TimeSpan.FromHours(1.0 / UnitsPerHour), false);
            }
            if (va != null)
            {
                // The appointment is reattached to its day in the new view. When no view day
                // matches, it stays where it is.
                var nds = FindVisualDateSegment(va);
                if (nds != null)
                    va.ReAttach(nds);
            }
        }

        private static bool SameSegment(VisualDateSegment vds, IDateSegmentDescription d)
        {
            // Besides identity, both group edge flags must match. A day whose first-in-group or
            // last-in-group flag changed counts as different and is recreated.
            return vds.IsEqual(d) && vds.IsFirstInGroup == d.IsFirstInGroup && vds.IsLastInGroup == d.IsLastInGroup;
        }

        /// <summary>nastavi dny pohledu; dny, ktere uz v mrizce jsou, zustanou i se svym obsahem</summary>
        public void LoadDateSegments(IList<IDateSegmentDescription> descs)
        {
            var old = VisualDateSegments.ToList();
            // Decides whether the new list is the old one shifted: the shared days must form one
            // unbroken run in both lists, in the same order and of the same length. Example: old
            // Mon..Fri and new Tue..Sat share Tue..Fri, starting at new index 0 and old index 1.
            // Only Sat is attached at the end and Mon is detached, while Tue..Fri keep their
            // content. Loading the same list again attaches nothing.
            var common = descs.Where(d => old.Any(v => SameSegment(v, d))).ToList();
            var kept = old.Where(v => descs.Any(d => SameSegment(v, d))).ToList();
            int first = common.Count > 0 ? descs.IndexOf(common[0]) : -1;
            bool shifted = common.Count > 0 && kept.Count == common.Count
                && descs.Skip(first).Take(common.Count).SequenceEqual(common)
                && old.Skip(old.IndexOf(kept[0])).Take(kept.Count).SequenceEqual(kept)
                && kept.Select((v, i) => SameSegment(v, common[i])).All(x => x);
            var added = new List<VisualDateSegment>();

            // Set before arranging, since HourCellSize and ViewLastIndex read it.
            _viewCount = descs.Count;
            if (!shifted)
            {
                // A full reload cancels pending loads, so answers for removed days are dropped.
                // The shifted path keeps them, since its kept days still match.
                CancelRequests();
                foreach (var v in old)
                    DetachSegment(v);
                // On a full reload, every day is attached with a scroll argument of 0. The shifted
                // path uses -1 for days before the shared run and 1 for days after it.
                foreach (var d in descs)
                    added.Add(AttachSegment(d, 0));
            }
            else
            {
                // nove dny pred spolecnym useckem se vkladaji na zacatek (od posledniho), za nim na konec
                foreach (var d in descs.Take(first).Reverse())
                    added.Add(AttachSegment(d, -1));
                // Days after the shared run are attached at the end, in list order.
                foreach (var d in descs.Skip(first + common.Count))
                    added.Add(AttachSegment(d, 1));
                // Old days outside the shared run are detached after the new ones are in place.
                foreach (var v in old.Except(kept))
                    DetachSegment(v);
            }
            // v mrizce zustal prave novy pohled
            ViewFirstIndex = 0;
            // Only a shift animates; a full reload jumps straight to the new offset.
            SetViewOffset(shifted);
            InvalidateArrange();
            // Entries are requested only for newly attached days; kept days keep their
            // appointments and working times.
            if (added.Count > 0)
                RequestEntries(added);
            ViewChanged?.Invoke(this, new ViewChangedEventArgs(descs));
        }

        private VisualDateSegment AttachSegment(IDateSegmentDescription d, int scroll)
        {
            // Creates the visual day from its description and hands the scroll direction to
            // Attach.
            var vds = new VisualDateSegment(this, d);
            vds.Attach(scroll);
            return vds;
        }

        // schuzky, se kterymi se prave pracuje, zustanou (pri pusteni se prepoji do noveho dne)
        private void DetachSegment(VisualDateSegment vds)
        {
            // Busy appointments, as IsBusy reports them, are not detached with their day. ToList
            // takes a snapshot before Detach runs.
            foreach (var va in vds.VisualAppointments.Where(x => !IsBusy(x)).ToList())
                va.Detach();
            vds.Detach();
        }

        /// <summary>znovu vytvori dny pohledu (zmena orientace nebo seskupeni)</summary>
        private void Rebuild()
        {
            // Returns early while the layers do not exist yet.
            if (LayerGrid == null)
                return;
            // Keeps the current descriptions, so the same view is rebuilt in the new layout.
            var descs = VisualDateSegments.Select(v => v.dateSegmentDescription).ToList();
            // With every old day detached, LoadDateSegments finds nothing in common, so it
            // attaches all days anew and requests their entries again.
            CancelRequests();
            foreach (var v in VisualDateSegments.ToList())
                DetachSegment(v);
            // The hour header is recreated for the current orientation.
            LayerHdrHours.Children.Clear();
            LayerHdrHours.Children.Add(new VisualHeaderTime(this));
            // With no days, only the arrangement is refreshed.
            if (descs.Count > 0)
                LoadDateSegments(descs);
            else
                InvalidateArrange();
        }

        private void InvalidateSegments()
        {
            // Returns early during construction, when the Face setter runs before the layers
            // exist.
            if (LayerGrid == null)
                return;
            // Repaints each day, its header, its appointments and its working times, and asks the
            // day to re-arrange. The hour headers are repainted afterwards.
            foreach (var vds in VisualDateSegments)
            {
                vds.InvalidateVisual();
                vds.Header.InvalidateVisual();
                foreach (var va in vds.VisualAppointments)
                    va.InvalidateVisual();
                foreach (var vwt in vds.VisualWorkingTimes)
                    vwt.InvalidateVisual();
                vds.InvalidateReArrange();
            }
            foreach (var h in LayerHdrHours.Children.OfType<UIElement>())
                h.InvalidateVisual();
        }

        #endregion

        #region Loading

        private void CancelRequests()
        {
            // Cancels every token given to the host. Clearing the map makes any later answer
            // unknown to LoadDateSegmentEntries.
            foreach (var cts in _requests.Values)
                cts.Cancel();
            _requests.Clear();
        }

        private void RequestEntries(IEnumerable<VisualDateSegment> segs)
        {
            var handler = RequestLoadDateSegmentEntriesEvent;
            // Without a handler, no request is recorded.
            if (handler == null)
                return;
            // Each request gets a new id and token, and the host answers through
            // LoadDateSegmentEntries with the same id. Each day is sent as its calendar id and
            // date.
            var id = Guid.NewGuid();
            var cts = new CancellationTokenSource();
            _requests[id] = cts;
            handler(this, new RequestLoadDateSegmentEntriesEventArgs(id, cts.Token, segs.Select(x => (IDateSegmentRef)new DateTimeSegmentRef(x.CalendarId, x.Date)).ToList()));
        }

        /// <summary>pozadavek na nove nacteni obsahu dnu (pouze dny v mrizce)</summary>
        public void RefreshDateSegments(IEnumerable<IDateSegmentRef> refs)
        {
            // Null refs select every day in the grid. Refs that match no day produce no request.
            var segs = VisualDateSegments.Where(v => refs == null || refs.Any(r => v.IsEqual(r))).ToList();
            if (segs.Count > 0)
                RequestEntries(segs);
        }

        /// <summary>
        /// Odpoved hostitele na RequestLoadDateSegmentEntriesEvent: schuzky a pracovni doby pozadovanych dnu.
        /// Odpoved na zruseny nebo neznamy pozadavek se zahodi. Schuzky, se kterymi se prave pracuje, zustanou.
        /// </summary>
        public void LoadDateSegmentEntries(Guid requestId, IEnumerable<IDateSegmentRef> requested, IEnumerable<IAppointment> appointments, IEnumerable<ITimeSegment> timeSegments)
        {
            CancellationTokenSource cts;
            // An unknown id is ignored, including one already answered or cancelled by
            // CancelRequests.
            if (!_requests.TryGetValue(requestId, out cts))
                return;
            _requests.Remove(requestId);
            if (cts.IsCancellationRequested)
                return;
            // Null lists count as empty, so every requested day loses its working times and its
            // non-busy appointments.
            var apps = (appointments ?? Enumerable.Empty<IAppointment>()).ToList();
            var tss = (timeSegments ?? Enumerable.Empty<ITimeSegment>()).ToList();
            // Only requested days still in the grid are updated; requested must not be null.
            foreach (var vds in VisualDateSegments.Where(v => requested.Any(r => v.IsEqual(r))).ToList())
            {
                var segtss = tss.Where(t => vds.IsEqual(t)).ToList();
                // Working times are matched through Compare == 0. Those missing from the answer
                // are detached, new ones are attached, and equal ones are kept.
                foreach (var vwt in vds.VisualWorkingTimes.ToList())
                    if (!segtss.Any(t => vwt.Compare(t) == 0))
                        vwt.Detach();
                foreach (var ts in segtss)
                    if (!vds.VisualWorkingTimes.Any(w => w.Compare(ts) == 0))
                        new VisualWorkingTime(vds, ts).Attach();

                var segapps = apps.Where(a => vds.IsEqual(a)).ToList();
                // Busy appointments are skipped. Any other appointment is detached when the answer
                // lacks its Id or its content differs.
                foreach (var va in vds.VisualAppointments.ToList())
                {
                    if (IsBusy(va))
                        continue;
                    var iapp = segapps.FirstOrDefault(a => a.Id == va.Id);
                    if (iapp == null || !va.IsContentEqual(iapp))
                        va.Detach();
                }
                // An appointment is created only when no appointment with its Id exists in any day
                // or on the top layer. Appointments kept above or still being edited are therefore
                // not duplicated, while changed ones detached above are recreated here.
                foreach (var iapp in segapps)
                    if (!VisualDateSegments.SelectMany(v => v.VisualAppointments).Concat(LayerTop.Children.OfType<VisualAppointment>()).Any(a => a.Id == iapp.Id))
                        new VisualAppointment(vds, iapp, AppLabels).Attach();

                // Counts the answer's non-free appointments for this day.
                vds.Header.NumberOfOrders = segapps.Count(a => !a.FreeAppointment);
                vds.InvalidateReArrange();
            }
            // Raised once per accepted answer, even when no requested day is still in the grid.
            CalenSegmentsLoadedEvent?.Invoke(this, new CalenSegmentsLoadEventArgs());
        }

        private bool IsBusy(VisualAppointment va)
        {
            // An appointment that is UI-active, new, moved, dragged, resized or on the top layer
            // is protected from reloads and from being detached with its day.
            return va.IsUIActive || va.IsNew || va.IsMoved || va.IsDraged || va.IsResized || va.IsOnTop;
        }

        #endregion

        #region Cursor and mapping

        public DateTimeSegmentRef CursorRef
        {
            get { return _cursorRef; }
            set
            {
                // Null is ignored, and an equal reference changes nothing. Otherwise both cursor
                // layers redraw, and CursorChangedEvent gets a fresh reference with the same
                // calendar and date-time.
                if (value == null || DateTimeSegmentRef.IsEqual(_cursorRef, value))
                    return;
                _cursorRef = value;
                LayerCursor.ReDraw();
                LayerFrontCursor.ReDraw();
                CursorChangedEvent?.Invoke(this, new CursorChangedEventArgs(new DateTimeSegmentRef(value.CalendarId, value.DateTime)));
            }
        }

        /// <summary>jednotka (radek) kurzoru na casove ose</summary>
        internal int CursorTimeAxis => (int)(CursorRef.Time.TotalHours * UnitsPerHour);

        /// <summary>den (sloupec) kurzoru</summary>
        internal int CursorDateAxis => VisualDateSegments.ToList().FindIndex(x => x.IsEqual(CursorRef));

        /// <summary>obdelnik jednotky kurzoru v souradnicich dnu</summary>
        internal Rect RectFromCursorRef(DateTimeSegmentRef cur)
        {
            // A null reference, or one that matches no day in the grid, gives an empty rectangle.
            var vds = cur == null ? null : VisualDateSegments.FirstOrDefault(x => x.IsEqual(cur));
            if (vds == null)
                return new Rect(0, 0, 0, 0);
            var r = vds.VisualRect;
            var u = UnitCellSize;
            // Snaps down to the unit. With 4 units, 9:20 is 37.33 units, floored to 37, so 9:15.
            // Horizontally, y is 9.25 times the hour height and the rectangle's height is one
            // unit.
            double t = Math.Floor(cur.Time.TotalHours * UnitsPerHour) / UnitsPerHour;
            if (Orientation == CalendarOrientation.Horizontal)
                return new Rect(r.Left, t * HourCellSize.Height, r.Width, u.Height);
            return new Rect(t * HourCellSize.Width, r.Top, u.Width, r.Height);
        }

        /// <summary>obdelnik ukazatele aktualniho casu pres vsechny dny pohledu</summary>
        internal Rect RectFromCTIndicatorRef()
        {
            // Spans from the first to the last day in the grid, not only the view. An empty grid
            // gives an empty rectangle.
            var view = VisualDateSegments.ToList();
            if (view.Count == 0)
                return new Rect(0, 0, 0, 0);
            var first = view.First().VisualRect;
            var last = view.Last().VisualRect;
            // The current clock time in hours, e.g. 13:30 is 13.5, multiplied by the hour length.
            // The strip is 3 thick.
            double now = DateTime.Now.TimeOfDay.TotalHours;
            if (Orientation == CalendarOrientation.Horizontal)
                return new Rect(first.Left, now * HourCellSize.Height, last.Right - first.Left, 3);
            return new Rect(now * HourCellSize.Width, first.Top, 3, last.Bottom - first.Top);
        }

        /// <summary>cas v bode ovladace</summary>
        internal TimeSpan PointToTime(Point p)
        {
            var g = GridRect;
            var o = ViewOffsetXY;
            var s = HourCellSize;
            // Converts the point into grid coordinates and adds the view offset along the time
            // axis. Horizontal example with grid top 59, offset 367.5 (7:00) and 52.5 per hour: y
            // = 164 gives (164 - 59 + 367.5) / 52.5 = 9, so 9:00. The result is clamped to 0..24
            // hours.
            double h = Orientation == CalendarOrientation.Horizontal
                ? (p.Y - g.Top + o.Y) / s.Height
                : (p.X - g.Left + o.X) / s.Width;
            return TimeSpan.FromHours(Math.Min(Math.Max(h, 0), 24));
        }

        /// <summary>den v bode ovladace; nearest = mimo dny vrati nejblizsi</summary>
        internal VisualDateSegment PointToDateSegment(Point p, bool nearest)
        {
            var g = GridRect;
            var o = ViewOffsetXY;
            bool horz = Orientation == CalendarOrientation.Horizontal;
            // Position along the date axis in day coordinates, compared with each view day's
            // ArrangeRect.
            double d = horz ? p.X - g.Left + o.X : p.Y - g.Top + o.Y;
            VisualDateSegment best = null;
            double bestdist = double.MaxValue;
            foreach (var vds in ViewVisualDateSegments)
            {
                var r = vds.ArrangeRect;
                double from = horz ? r.Left : r.Top;
                double to = horz ? r.Right : r.Bottom;
                // Half-open match: a point on a shared boundary belongs to the later day.
                if (d >= from && d < to)
                    return vds;
                // Otherwise the day with the nearest edge is remembered. It is returned only when
                // nearest is true; otherwise gaps, outside points and an empty view all give null.
                double dist = Math.Min(Math.Abs(d - from), Math.Abs(d - to));
                if (dist < bestdist)
                {
                    bestdist = dist;
                    best = vds;
                }
            }
            return nearest ? best : null;
        }

        internal VisualDateSegment FindVisualDateSegment(IAppointment iapp)
        {
            // Looks only at days in the view.
            return ViewVisualDateSegments.FirstOrDefault(x => x.IsEqual(iapp));
        }

        internal VisualWorkingTime FindVisualWorkingTime(VisualAppointment va)
        {
            var vds = va.VisualDateSegment;
            if (vds == null)
                return null;
            // Returns the working time whose half-open span contains the appointment's start. It
            // returns null when the appointment has no day or no working time matches.
            return vds.VisualWorkingTimes.FirstOrDefault(w => w.BeginTime <= va.BeginTime && va.BeginTime < w.EndTime);
        }

        internal void MoveCursorToAppointment(VisualAppointment va)
        {
            // Moves the cursor to the appointment's calendar and start, then scrolls it into view.
            CursorRef = new DateTimeSegmentRef(va.CalendarId, va.Date.Date + va.BeginTime);
            ScroolToAppointment(va);
        }

        internal void ScroolToAppointment(VisualAppointment va)
        {
            // No scrolling happens when the appointment's day is not in the view.
            if (FindVisualDateSegment(va) == null)
                return;
            ScrollTimeIntoView(va.BeginTime, va.EndTime, !DontViewAppInCalendarCenter);
        }

        /// <summary>posun kurzoru o jednotky casu a o dny; mimo pohled navigace na dalsi/predchozi den</summary>
        private void MoveCursor(int units, int days)
        {
            var list = VisualDateSegments.ToList();
            int col = CursorDateAxis;
            // When the cursor is on no grid day, it is first placed on the first view day at the
            // same time, and the requested step is dropped.
            if (col < 0)
            {
                var first = ViewFirstVisualSegment;
                if (first == null)
                    return;
                CursorRef = new DateTimeSegmentRef(first, CursorRef.Time);
                return;
            }
            double unit = 1.0 / UnitsPerHour;
            // Snaps to a unit and steps. With 4 units, 9:20 plus 1 gives 37 × 0.25 + 0.25 = 9.5,
            // so 9:30. The result is then clamped to 0..24 - unit, so 23:45 plus one unit stays
            // 23:45.
            double h = Math.Floor(CursorRef.Time.TotalHours * UnitsPerHour) * unit + units * unit;
            h = Math.Min(Math.Max(h, 0), 24 - unit);
            var time = TimeSpan.FromHours(h);
            // Stepping past the loaded days navigates, and the host positions the cursor.
            // Afterwards, only the time step is applied on the day found.
            if (col + days < 0 || col + days >= list.Count)
            {
                // hostitel posune kurzor na novy den sam
                Navigation(days < 0 ? NavigationCommand.Previous : NavigationCommand.Next, null);
                list = VisualDateSegments.ToList();
                col = CursorDateAxis;
                if (col < 0)
                    return;
                days = 0;
            }
            // Keeps the day index inside the loaded days.
            col = Math.Min(Math.Max(col + days, 0), list.Count - 1);
            CursorRef = new DateTimeSegmentRef(list[col], time);
            // Scrolls only as far as needed to show the new unit.
            ScrollTimeIntoView(time, time + TimeSpan.FromHours(unit), false);
        }

        #endregion

        #region Appointments and host handshake

        internal VisualAppointment SelectedAppointment
        {
            get { return _selected; }
            set
            {
                // Raises the event only on an actual change.
                if (_selected == value)
                    return;
                _selected = value;
                SelectedAppointmentChanged?.Invoke(this, new SelectedAppointmentChangedEventArgs(value));
            }
        }

        internal VisualAppointment TooltipAppointment { get; set; }

        internal VisualAppointment UIActiveAppointment
        {
            get { return _uiactive; }
            set
            {
                // Always notifies the top layer and every day's arrows, even when the value is
                // unchanged.
                _uiactive = value;
                LayerTop.UICheckActive();
                foreach (var vds in VisualDateSegments)
                    vds.CheckViewArrows();
            }
        }

        internal bool IsUIActive => UIActiveAppointment != null;

        /// <summary>
        /// True while Control is held, whatever other modifiers are down.
        /// </summary>
        internal bool IsCtrlKey => (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

        /// <summary>vybere schuzku podle Id (musi byt v pohledu) a presune na ni kurzor</summary>
        public bool SelectAppointment(IAppointment iapp)
        {
            // Searches only view days, by Id. A null iapp or no match returns false and leaves the
            // cursor where it is.
            var va = iapp == null ? null : ViewVisualDateSegments.SelectMany(x => x.VisualAppointments).FirstOrDefault(x => x.Id == iapp.Id);
            if (va == null)
                return false;
            va.IsSelected = true;
            MoveCursorToAppointment(va);
            return true;
        }

        internal void UnselectAppointment()
        {
            // Lets the selected appointment return to its basic state before the selection is
            // cleared.
            var va = SelectedAppointment;
            if (va != null)
                va.BasicState(true);
            SelectedAppointment = null;
        }

        private object UIRequest(VisualAppointment va, AppointmentUICommand cmd)
        {
            // With no handler, Result stays the appointment, so the step counts as accepted.
            var e = new AppointmentUIEventArgs(va, cmd);
            AppointmentUI?.Invoke(this, e);
            return e.Result;
        }

        /// <summary>
        /// The start and finish requests return Result for the caller to test against null. The
        /// cancel, edit, delete and menu requests ignore it.
        /// </summary>
        internal object UIStartModifyAppointment(VisualAppointment va) => UIRequest(va, AppointmentUICommand.ModifyStart);

        internal object UIFinishModifyAppointment(VisualAppointment va) => UIRequest(va, AppointmentUICommand.ModifyEnd);

        internal object UIFinishNewAppointment(VisualAppointment va, AppointmentUICommand cmd) => UIRequest(va, cmd);

        internal void UICancelModifyAppointment(VisualAppointment va) => UIRequest(va, AppointmentUICommand.ModifyCancel);

        internal void UIEditAppointment(VisualAppointment va) => UIRequest(va, AppointmentUICommand.Edit);

        internal void UIDeleteAppointment(VisualAppointment va) => UIRequest(va, AppointmentUICommand.Delete);

        internal void UIMenuAppointment(VisualAppointment va) => UIRequest(va, AppointmentUICommand.Menu);

        /// <summary>kopie schuzky, kterou uzivatel presune kurzorem nebo mysi a pusti (NewCopy)</summary>
        internal void UICopyAppointment(VisualAppointment va)
        {
            // A new appointment on the same day with the source's times and content; its AppLabels
            // also come from the source.
            var copy = new VisualAppointment(va.VisualDateSegment, va.FreeAppointment, va.BeginTime, va.EndTime - va.BeginTime,
                va.Label, va.Activity, va.Note, va.Duration, va.Color, va.Source, va.Patients,
                va.IsEventSms, va.IsEventEmail, va.IsEventNote, va.IsEventTodoTask, va.Email, va.Phone, va.AppLabels, va.IsEventFromClickDoc);
            // Keeps the source's Id on the copy.
            copy.AppointmentCopySourceId = va.Id;
            // Attached first, then put into copy mode and moved to the cursor, where the user
            // places it.
            copy.Attach();
            copy.NewCopy();
            copy.MoveToCursor();
        }

        /// <summary>
        /// nova schuzka podle iapp (pacienti, aktivita, barva; delka EndTime - BeginTime) v kalendari a case kurzoru,
        /// napr. od tlacitka plus vybraneho pacienta: s exsrc ji uzivatel tahne mysi od tohoto prvku (NewDrag),
        /// bez nej se hned hlasi hostiteli jako New
        /// </summary>
        public void NewAppointment(IAppointment iapp, FrameworkElement exsrc)
        {
            // Needs the cursor on a grid day and no active edit; otherwise the call does nothing.
            var vds = CursorRef == null ? null : VisualDateSegments.FirstOrDefault(x => x.IsEqual(CursorRef));
            if (vds == null || IsUIActive)
                return;
            // Starts at the cursor time with the template's length. A template from 8:00 to 8:30
            // with the cursor at 14:00 gives 14:00-14:30.
            var va = new VisualAppointment(vds, iapp.FreeAppointment, CursorRef.Time, iapp.EndTime - iapp.BeginTime,
                iapp.Label, iapp.Activity, iapp.Note, iapp.Duration, iapp.Color, patients: iapp.Patients?.ToList());
            va.AppLabels = AppLabels;
            va.Attach();
            // With a source element, the user drags the appointment out of it; otherwise the host
            // is asked at once.
            if (exsrc != null)
                va.NewDrag(new Point(), exsrc);
            else
            {
                va.UICommand = AppointmentUICommand.New;
                // A null answer refuses the new appointment, and it is removed.
                if (UIFinishNewAppointment(va, AppointmentUICommand.New) == null)
                    va.Detach();
            }
        }

        internal void OnAppointmentInfo(InfoToolTipEventArgs e) => AppointmentInfo?.Invoke(this, e);

        internal void OnDateSegmentInfo(InfoToolTipEventArgs e) => DateSegmentInfo?.Invoke(this, e);

        internal void OnSegmentArrowInfo(InfoToolTipEventArgs e) => SegmentArrowInfo?.Invoke(this, e);

        /// <summary>
        /// Passes the original sender through instead of this control.
        /// </summary>
        internal void TriggerRightClickMenuEvent(object sender, RightClickMenuEventArgs e) => RightClickMenu?.Invoke(sender, e);

        /// <summary>
        /// Tazeni schuzky (drag and drop). Behem tazeni ji DragOver posouva, Drop ji pousti; skonci-li tazeni
        /// mimo kalendar, tazeni se zrusi. Vraci true, kdyz byla schuzka pustena.
        /// </summary>
        internal bool StartDragDrop(VisualAppointment va, FrameworkElement exsrc)
        {
            // The drag source is the external element when one is given, otherwise the
            // appointment.
            DependencyObject src = exsrc ?? (DependencyObject)va;
            GiveFeedbackEventHandler feedback = (s, e) =>
            {
                // Shows the appointment's current drop cursor. While it is null, the system
                // default cursors stay.
                var c = va.DropCursor;
                if (c != null)
                {
                    Mouse.SetCursor(c);
                    e.UseDefaultCursors = false;
                    e.Handled = true;
                }
            };
            DragDrop.AddGiveFeedbackHandler(src, feedback);
            DragDropEffects res;
            try
            {
                // DoDragDrop returns only when the drag ends, either dropped or cancelled. The
                // finally block removes the feedback handler on any exit.
                res = DragDrop.DoDragDrop(src, new DataObject(typeof(VisualAppointment), va), DragDropEffects.Move | DragDropEffects.Copy);
            }
            finally
            {
                DragDrop.RemoveGiveFeedbackHandler(src, feedback);
            }
            // A drag that ended without a drop is cancelled only if the appointment still reports
            // IsDraged.
            if (res == DragDropEffects.None && va.IsDraged)
                va.CancelDrag();
            return res != DragDropEffects.None;
        }

        private static VisualAppointment DraggedAppointment(DragEventArgs e)
        {
            // Data without a VisualAppointment, such as files dragged in from elsewhere, gives
            // null.
            return e.Data.GetDataPresent(typeof(VisualAppointment)) ? e.Data.GetData(typeof(VisualAppointment)) as VisualAppointment : null;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            var va = DraggedAppointment(e);
            // Only appointments whose day belongs to this control are handled.
            if (va == null || va.VisualDateSegment.Base != this)
                return;
            va.MoveDrag(e.GetPosition(this));
            // The refused-drop cursor maps to no effect; any other cursor means a move.
            e.Effects = va.DropCursor == CursorDropX ? DragDropEffects.None : DragDropEffects.Move;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var va = DraggedAppointment(e);
            if (va == null || va.VisualDateSegment.Base != this)
                return;
            // Drops the appointment at the release point.
            va.MoveDropTo(e.GetPosition(this));
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        #endregion

        #region Mouse and keyboard

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Takes focus first, so the arrow keys reach this control.
            Focus();
            var p = e.GetPosition(this);
            // Clicks outside the grid, and clicks a child already handled, are left alone.
            if (!GridRect.Contains(p) || e.Handled)
                return;
            var vds = PointToDateSegment(p, false);
            if (vds == null)
                return;
            double unit = 3600.0 / UnitsPerHour;
            // Floors to a unit. With 4 units of 900 s each, a click at 9:52 gives 35520 / 900 =
            // 39.47, floored to 39, so 9:45.
            var time = TimeSpan.FromSeconds(Math.Floor(PointToTime(p).TotalSeconds / unit) * unit);
            // During an active edit, the selection is kept.
            if (!IsUIActive)
                UnselectAppointment();
            CursorRef = new DateTimeSegmentRef(vds, time);
            // Ctrl + tah = nova schuzka natahovana mysi
            if (IsCtrlKey && !IsUIActive && time.TotalHours >= LockHourMin && time.TotalHours < LockHourMax)
            {
                // Ctrl-click creates a one-unit, non-free appointment with empty texts, and
                // NewResize lets the user stretch it.
                var va = new VisualAppointment(vds, false, time, TimeSpan.FromSeconds(unit), "", "", "");
                va.AppLabels = AppLabels;
                va.Attach();
                va.NewResize();
            }
            // The click counts as handled even when no appointment is created.
            e.Handled = true;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Scrolls one hour per wheel event, whatever the delta. Rolling forward scrolls toward
            // earlier hours.
            ScrollTime(e.Delta > 0 ? -1 : 1);
            e.Handled = true;
        }

        /// <summary>
        /// Sipky posouvaji kurzor (vodorovne nahoru/dolu cas, vlevo/vpravo dny), PageUp/PageDown strankuji.
        /// Presouva-li se schuzka kurzorem, jde s nim; Enter ji pusti, Esc presun zrusi.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Keys already handled, and any key pressed with Control, are left to others.
            if (e.Handled || IsCtrlKey)
                return;
            // The selected appointment counts as moved only while it is in move mode.
            var moved = SelectedAppointment != null && SelectedAppointment.IsMoved ? SelectedAppointment : null;
            bool horz = Orientation == CalendarOrientation.Horizontal;
            int units = 0, days = 0;
            switch (e.Key)
            {
                // In the horizontal layout, up and down step time units and left and right step
                // days; the vertical layout swaps them.
                case Key.Up: if (horz) units = -1; else days = -1; break;
                case Key.Down: if (horz) units = 1; else days = 1; break;
                case Key.Left: if (horz) days = -1; else units = -1; break;
                case Key.Right: if (horz) days = 1; else units = 1; break;
                // Paging is handed to the host and ends the handler.
                case Key.PageUp:
                    Navigation(NavigationCommand.PreviousPage, null);
                    e.Handled = true;
                    return;
                case Key.PageDown:
                    Navigation(NavigationCommand.NextPage, null);
                    e.Handled = true;
                    return;
                // Return and Escape act only on an appointment being moved; otherwise the key is
                // left unhandled.
                case Key.Return:
                    if (moved != null)
                    {
                        moved.MoveDropToCursor();
                        e.Handled = true;
                    }
                    return;
                case Key.Escape:
                    if (moved != null)
                    {
                        moved.CancelMove();
                        e.Handled = true;
                    }
                    return;
                // Other keys pass on unhandled.
                default:
                    return;
            }
            // rozpracovanou schuzku (IsUIActive) hostitel sleduje podle kurzoru, vyber zustane
            if (SelectedAppointment != null && moved == null && !IsUIActive)
                UnselectAppointment();
            // prvni posun: MoveToCursor nejdriv srovna kurzor se schuzkou
            if (moved != null && !moved.IsOnTopScrolled)
                moved.MoveToCursor();
            // Steps the cursor, and the moved appointment then follows it.
            MoveCursor(units, days);
            if (moved != null)
                moved.MoveToCursor();
            Focus();
            e.Handled = true;
        }

        #endregion
    }
}
