/*
 * Represents one calendar day of one calendar as a canvas strip of 24 hour cells. The strip is
 * linked to its neighbouring day segments and placed along the scroll axis by an accumulated
 * offset. Attach inserts the segment into the control's grid layer and splices it into the
 * previous/next chain. It then derives the segment's column and offset from a neighbour, attaches
 * the headers and arrows, and arranges it; Detach reverses these steps. Arrange places the segment
 * and its containers, then ReArrange lays out working times and appointments for the current
 * orientation and refreshes the scroll arrows. InvalidateReArrange defers that layout to an
 * idle-priority timer, so a burst of changes collapses into one pass.
 */
using CalendarCntl.Contract;
using CxLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalendarCntl {
    /// <summary>
    /// Draws its hour grid in OnRender. In horizontal orientation the segment is a column one cell
    /// wide with the 24 hours stacked along Y. In vertical orientation it is a row one cell high
    /// with the hours running along X.
    /// </summary>
    public class VisualDateSegment : Canvas, IDateSegment,  INotifyPropertyChanged {

        /// <summary>
        /// Trace switch named after the lowercased class name. The default value of 1 leaves it
        /// enabled unless application configuration overrides it. It gates only the entry and exit
        /// traces in OnPropertyChanged.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(nameof(VisualDateSegment).ToLowerInvariant(),
            $"Protokoluje rozhranni {typeof(VisualDateSegment)}", "1");

        /// <summary>
        /// Both flags start true, so a segment counts as a one-day group of its own. The
        /// constructor overwrites them from the description, and the group walks in Group,
        /// FirstSegmentInGroup and LastSegmentInGroup stop on them.
        /// </summary>
        private bool _firstingroup = true;
        private bool _lastingroup = true;

        /// <summary>
        /// Created on the first InvalidateReArrange call. Each tick calls ReArrange, which disables
        /// the timer again, so it fires only while a re-layout is pending.
        /// </summary>
        private DispatcherTimer _arrtimer;

        /// <summary>
        /// Shared group header, cached per segment but taken from whichever segment of the group
        /// created it first; see HeaderGroup.
        /// </summary>
        private VisualHeaderGroup _hdrgroup;
        /// <summary>
        /// Neighbour links are set only by Attach and Detach and follow the order of the segments
        /// in the grid layer. Null marks either end of the attached chain.
        /// </summary>
        private VisualDateSegment _next;

        private VisualDateSegment _prev;

        /// <summary>
        /// Last translation of the shared scroll transform seen by OnScrolled. It lets OnScrolled
        /// skip the arrow checks when scrolling moved only the other axis.
        /// </summary>
        private Point _scrollxy;
        internal VisualAppointmentSegment AppointmentContainer;

        internal VisualSegmentArrow ArrowDownBtn;
        internal VisualSegmentArrow ArrowUpBtn;

        internal VisualWorkingTimeSegment WorkingTimeContainer;
        /// <summary>
        /// Every segment gets the control's scroll transform instance as its RenderTransform, so
        /// moving that one transform scrolls all segments together. Column stays 0 and no
        /// neighbours are linked until Attach.
        /// </summary>
        internal VisualDateSegment(CalendarCntl cntl, IDateSegmentDescription ds) {
            // Aliased edge mode keeps the one-pixel grid lines on whole pixels instead of blending
            // them across two.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            Base = cntl;
            RenderTransform = Base.ScrollTransformXY;
            Layer = cntl.LayerGrid;
            WorkingTimeContainer = new VisualWorkingTimeSegment(this);
            AppointmentContainer = new VisualAppointmentSegment(this);
            Header = new VisualDateHeader(this);
            ArrowUpBtn = new VisualSegmentArrow(this, VisualSegmentArrow.Type.Up);
            ArrowDownBtn = new VisualSegmentArrow(this, VisualSegmentArrow.Type.Down);
            IsValid = false;
            Column = 0;
            CalendarId = ds.CalendarId;
            // Only the day part is kept, so IsEqual and the holiday checks ignore any time of day
            // in the description.
            Date = ds.Date.Date;
            CalendarName = ds.CalendarName;
            CalendarShortName = ds.CalendarShortName;
            // Takes at most the first three characters: a two-character short name stays whole,
            // while a six-character one is cut to its first three.
            CalendarAbbrName = ds.CalendarShortName.Substring(0, ds.CalendarShortName.Length >= 3 ? 3 : ds.CalendarShortName.Length);
            IsFirstInGroup = ds.IsFirstInGroup;
            IsLastInGroup = ds.IsLastInGroup;
            // Kept for the pass-through properties such as IsDayNote and for the change
            // subscription made in Attach and removed in Detach.
            dateSegmentDescription = ds;
        }

        public CalendarCntl Base { get; private set; }
        public string CalendarAbbrName { get; private set; }
        public Guid CalendarId { get; private set; }
        public string CalendarName { get; private set; }
        public string CalendarShortName { get; private set; }
        public DateTime Date { get; private set; }
        public string DateAbbrName { get; private set; }
        public string DateName { get; private set; }
        public string DateShortName { get; private set; }

        /// <summary>
        /// Vraci skupinu segmentu
        /// Pokud nejsou segmenty zobrazeny ve skupine vraci segment
        /// </summary>

        public IEnumerable<VisualDateSegment> Group {
            // Walks forward from FirstSegmentInGroup along NextSegment, adding each segment. It
            // stops after a segment flagged IsLastInGroup or at the end of the chain, so the
            // result always holds at least one segment. For segments A (first), B, C (last) and D,
            // reading it on B yields A, B, C. A new list is built on every read; in DateOnly
            // grouping it holds just this segment.
            get {

                List<VisualDateSegment> list = new List<VisualDateSegment>();

                if (Grouping == DateSegmentGrouping.DateOnly) {
                    list.Add(this);
                    return list;
                }

                VisualDateSegment seg = FirstSegmentInGroup;
                while (true) {
                    list.Add(seg);
                    if (seg.NextSegment == null)
                        break;
                    if (seg.IsLastInGroup == true)
                        break;
                    seg = seg.NextSegment;
                }

                return list;
            }
        }

        /// <summary>
        /// Live projections of the containers' children, filtered by type and re-evaluated on each
        /// enumeration.
        /// </summary>
        public IEnumerable<IAppointment> IAppointments => AppointmentContainer.Children.OfType<IAppointment>().Select(x => x);

        /// <summary>
        /// These flags are read from the description on every access rather than copied. That is
        /// why DateSegment_PropertyChanged only has to repaint the headers when they change.
        /// </summary>
        public bool IsDayNote {
            get { return dateSegmentDescription.IsDayNote; }
        }

        public bool IsFirstInGroup {
            get { return _firstingroup; }
            private set { _firstingroup = value; }
        }

        /// <summary>
        /// Reference comparison, so a different segment for the same day does not count.
        /// </summary>
        public bool IsFirstInView => ReferenceEquals(Base.ViewFirstVisualSegment, this);

        public bool IsGroupHeaderVisible => Base.IsGroupHeaderVisible;

        /// <summary>
        /// Linear search through the control's list of segments in view.
        /// </summary>
        public bool IsInViewPort => Base.ViewVisualDateSegments.Contains(this);

        public bool IsLastInGroup {
            get { return _lastingroup; }
            private set { _lastingroup = value; }
        }

        public IEnumerable<ITimeSegment> ITimeSegments => WorkingTimeContainer.Children.OfType<ITimeSegment>().Select(x => x);

        public bool MarkAreaByActionDuration {
            get { return dateSegmentDescription.MarkAreaByActionDuration; }
        }

        public VisualDateSegment NextSegment {
            get { return _next; }
            private set {
                _next = value;
            }
        }

        public bool PermanentDisplayNumberOfOrders {
            get { return dateSegmentDescription.PermanentDisplayNumberOfOrders; }
        }

        public VisualDateSegment PrevSegment {
            get { return _prev; }
            private set {
                _prev = value;
            }
        }

        /// <summary>
        /// Vraci seznam aplikace v datovem segmentu
        /// </summary>
        public IEnumerable<VisualAppointment> VisualAppointments => AppointmentContainer.Children.OfType<VisualAppointment>().Select(x => x);

        public IEnumerable<VisualWorkingTime> VisualWorkingTimes => WorkingTimeContainer.Children.OfType<VisualWorkingTime>().Select(x => x);
        /// <summary>
        /// Ordered by descending BeginTime, so the first element is the appointment above the view
        /// that lies closest to it. AppsUnderView uses ascending order for the same purpose below
        /// the view.
        /// </summary>
        internal IEnumerable<VisualAppointment> AppsAboveView {
            get {
                List<VisualAppointment> apps = new List<VisualAppointment>();
                foreach (VisualAppointment apo in VisualAppointments) {
                    if (apo.IsAboveView)
                        apps.Add(apo);
                }
                return apps.OrderByDescending(x => x.BeginTime);
            }
        }
        internal IEnumerable<VisualAppointment> AppsUnderView {
            get {
                List<VisualAppointment> apps = new List<VisualAppointment>();
                foreach (VisualAppointment apo in VisualAppointments) {
                    if (apo.IsUnderView)
                        apps.Add(apo);
                }
                return apps.OrderBy(x => x.BeginTime);
            }
        }
        /// <summary>
        /// Full slot the segment occupies in the layer: 24 hour cells along the hour axis and one
        /// cell across. When grouping is active and group headers are shown, it adds a
        /// GroupSeparatorDim gap after the last segment of a group and, vertically,
        /// GroupRowHeaderDim above the first. Example: a vertical segment with 40 by 30 cells that
        /// is both first and last, with a 20 header and a 4 separator, gets width 960, height 54
        /// and Y equal to Offest.
        /// </summary>
        internal Rect ArrangeRect {
            get {
                double x = 0.0;
                double y = 0.0;
                double width = 0.0;
                double height = 0.0;
                Size size = Base.HourCellSize;
                bool horz = Base.Orientation == CalendarOrientation.Horizontal;
                bool grouping = Grouping != DateSegmentGrouping.DateOnly && IsGroupHeaderVisible;
                if (horz) {
                    height = 24 * size.Height;
                    width = size.Width;
                    if (grouping && IsLastInGroup)
                        width += Base.GroupSeparatorDim;
                } else {
                    width = 24 * size.Width;
                    height = size.Height;
                    if (grouping) {
                        if (IsFirstInGroup)
                            height += Base.GroupRowHeaderDim;
                        if (IsLastInGroup)
                            height += Base.GroupSeparatorDim;
                    }
                }
                if (horz)
                    x += Offest;
                else
                    y += Offest;
                return new Rect(x, y, width, height);
            }
        }

        /// <summary>
        /// Position relative to the neighbour it was attached next to. Attach sets it to one more
        /// than the previous segment or one less than the next, so it can go negative when segments
        /// are added before the first.
        /// </summary>
        internal int Column { get; private set; }

        /// <summary>
        /// Walks back along PrevSegment until a segment flagged IsFirstInGroup or the start of the
        /// chain. In DateOnly grouping the segment is its own group.
        /// </summary>
        internal VisualDateSegment FirstSegmentInGroup {
            get {
                if (Grouping == DateSegmentGrouping.DateOnly) {
                    return this;
                }
                VisualDateSegment seg = this;
                while (true) {
                    if (seg.IsFirstInGroup == true) {
                        return seg;
                    }
                    if (seg.PrevSegment == null)
                        return seg;
                    seg = seg.PrevSegment;
                }
            }
        }
        /// <summary>
        /// Horizontally the band runs from the left edge of the first segment's header to the right
        /// edge of the last segment's header. It sits at Y 0 with height HeaderGroupSize, above the
        /// date headers. Vertically it is the top GroupRowHeaderDim of the first segment's
        /// ArrangeRect, the space ArrangeRect reserved there, stretched over the whole date header
        /// column from X 0.
        /// </summary>
        internal Rect GroupHeaderRect {
            get {

                Rect realrect;

                if (Base.Orientation == CalendarOrientation.Horizontal) {

                    realrect = HeaderRect;
                    double top = realrect.Top;
                    double bottom = realrect.Bottom;
                    VisualDateSegment first = FirstSegmentInGroup;
                    VisualDateSegment last = LastSegmentInGroup;
                    double left = first.HeaderRect.Left;
                    double right = last.HeaderRect.Right;
                    realrect = new Rect(left, top, right - left, bottom - top);
                    realrect.Y = 0.0;
                    realrect.Height = Base.HeaderGroupSize;
                } else {
                    realrect = FirstSegmentInGroup.ArrangeRect;
                    realrect.Height = Base.GroupRowHeaderDim;
                    realrect.Width = Base.HdrDatesRect.Right - Base.HdrDatesRect.Left;
                    realrect.X = 0.0;
                }

                return realrect;
            }
        }
        internal DateSegmentGrouping Grouping {
            get { return Base.Grouping; }
        }
        internal VisualDateHeader Header { get; private set; }
        /// <summary>
        /// Resolved lazily so a whole group shares one header. The first segment asked creates it,
        /// and later segments copy the reference from any group member that already has one.
        /// Reading this property therefore always yields an instance, creating one if needed.
        /// </summary>
        internal VisualHeaderGroup HeaderGroup {
            get {
                if (_hdrgroup == null) {
                    VisualDateSegment seg1 = Group.Where(x => x._hdrgroup != null).FirstOrDefault();
                    if (seg1 == null)
                        _hdrgroup = new VisualHeaderGroup(this);
                    else
                        _hdrgroup = seg1._hdrgroup;
                }
                return _hdrgroup;
            }
        }

        /// <summary>
        /// Date header cell for this segment. Horizontally it keeps VisualRect's X and width and
        /// sits at the top, pushed down by HeaderGroupSize when group headers occupy the band
        /// above. Vertically it keeps VisualRect's Y and height and fills the date header column,
        /// indented 20 when grouped. With a header column 120 wide, that gives X 20 and width 100.
        /// </summary>
        internal Rect HeaderRect {
            get {
                Rect realrect = VisualRect;
                bool horz = Base.Orientation == CalendarOrientation.Horizontal;
                bool grouping = Grouping != DateSegmentGrouping.DateOnly && IsGroupHeaderVisible;
                if (horz == true) {
                    if (grouping == true) {
                        realrect.Y = Base.HeaderGroupSize;
                        realrect.Height = Base.HeaderSize;
                    }
                    else {
                        realrect.Y = 0;
                        realrect.Height = Base.HeaderSize;
                    }
                }
                else {
                    if (grouping == true) {
                        realrect.X = 20;
                    } else {
                        realrect.X = 0;
                    }
                    realrect.Width = Base.HdrDatesRect.Width - realrect.X;
                }
                return realrect;
            }
        }

        internal bool IsValid { get; private set; }
        /// <summary>
        /// Mirror of FirstSegmentInGroup, walking forward to a segment flagged IsLastInGroup or to
        /// the end of the chain.
        /// </summary>
        internal VisualDateSegment LastSegmentInGroup {
            get {
                if (Grouping == DateSegmentGrouping.DateOnly) {
                    return this;
                }
                VisualDateSegment seg = this;
                while (true) {
                    if (seg.IsLastInGroup == true) {
                        return seg;
                    }
                    if (seg.NextSegment == null)
                        return seg;
                    seg = seg.NextSegment;
                }
            }
        }
        internal Layer Layer { get; private set; }
        /// <summary>
        /// Nejbližši aplikace nad zámkem hodin
        /// </summary>
        internal VisualAppointment NearestAppAboveLock {
            get {
                VisualAppointment app = null;
                Rect apprect = new Rect();
                Rect lockingrect = new Rect(Base.LayerAppointments.PointToScreen(new Point(0, 0)), Base.LayerAppointments.RenderSize);
                for (int i = 0; i < VisualAppointments.Count(); i++) {
                    VisualAppointment appo = VisualAppointments.ElementAt(i);
                    Point point = new Point(0, 0);
                    Rect appcrect = new Rect(appo.PointToScreen(point), appo.RenderSize);
                    if ((Base.Orientation == CalendarOrientation.Horizontal)) {
                        if (appcrect.Top + 2 < lockingrect.Top) {
                            if (appo.IsInHourLockView == false)
                            {
                                if (app == null)
                                {
                                    app = appo;
                                    apprect = appcrect;
                                }
                                else
                                {
                                    if (appcrect.Top > apprect.Top)
                                    {
                                        app = appo;
                                        apprect = appcrect;
                                    }
                                }
                            }
                        }
                    } else {
                        if (appcrect.Left + 2 < lockingrect.Left) {
                            if (appo.IsInHourLockView == false)
                            {
                                if (app == null)
                                {
                                    app = appo;
                                    apprect = appcrect;
                                }
                                else
                                {
                                    if (appcrect.Left > apprect.Left)
                                    {
                                        app = appo;
                                        apprect = appcrect;
                                    }
                                }
                            }
                        }
                    }
                }
                return app;
            }
        }
        /// <summary>
        /// Nejblizší aplikace nad zobrazenou oblasti
        /// </summary>
        internal VisualAppointment NearestAppAboveView {
            get {
                VisualAppointment app = null;
                foreach (VisualAppointment apo in VisualAppointments) {
                    if (apo.IsAboveView) {
                        if (app == null) {
                            app = apo;
                        } else {
                            if (apo.BeginTime > app.BeginTime) {
                                app = apo;
                            }
                        }
                    }
                }
                return app;
            }
        }
        /// <summary>
        /// Nejbližši aplikace pod zámkem hodin
        /// </summary>
        internal VisualAppointment NearestAppUnderLock {
            get {
                VisualAppointment app = null;
                Rect apprect = new Rect();
                Rect viewWindow = new Rect(Base.LayerAppointments.PointToScreen(new Point(0, 0)), Base.LayerAppointments.RenderSize);
                for (int i = 0; i < VisualAppointments.Count(); i++) {
                    VisualAppointment appo = VisualAppointments.ElementAt(i);
                    Point point = new Point(0, 0);
                    Rect appcrect = new Rect(appo.PointToScreen(point), appo.RenderSize);
                    if ((Base.Orientation == CalendarOrientation.Horizontal)) {
                        if (appcrect.Top + 2 >= viewWindow.Bottom - 5) {
                            if (appo.IsInHourLockView == false)
                            {
                                if (app == null)
                                {
                                    app = appo;
                                    apprect = appcrect;
                                }
                                else
                                {
                                    if (appcrect.Top < apprect.Top)
                                    {
                                        app = appo;
                                        apprect = appcrect;
                                    }
                                }
                            }
                        }
                    } else {
                        if (appcrect.Left + 2 >= viewWindow.Right - 5) {
                            if (appo.IsInHourLockView == false)
                            {
                                if (app == null)
                                {
                                    app = appo;
                                    apprect = appcrect;
                                }
                                else
                                {
                                    if (appcrect.Left < apprect.Left)
                                    {
                                        app = appo;
                                        apprect = appcrect;
                                    }
                                }
                            }
                        }
                    }
                }
                return app;
            }
        }

        /// <summary>
        /// Nejbližši aplikace pod zobrazenou oblasti
        /// </summary>
        internal VisualAppointment NearestAppUnderView {
            get {
                VisualAppointment app = null;
                foreach (VisualAppointment apo in VisualAppointments) {
                    if (apo.IsUnderView) {
                        if (app == null) {
                            app = apo;
                        } else {
                            if (apo.BeginTime < app.BeginTime) {
                                app = apo;
                            }
                        }
                    }
                }
                return app;
            }
        }
        /// <summary>
        /// Start of the segment along the scroll axis: X horizontally, Y vertically. Attach sets it
        /// from a neighbour, Arrange recomputes it, and ArrangeRect and VisualRect add it to their
        /// origin.
        /// </summary>
        internal double Offest { get; set; }
        /// <summary>
        /// Hour strip in the segment's own coordinates: VisualRect minus ArrangeRect's origin. Both
        /// include Offest, so it cancels, and horizontally the result starts at 0, 0. Vertically, a
        /// first segment under a visible group header is placed at 0, GroupRowHeaderDim, below the
        /// reserved header space, which is where Draw starts its cells.
        /// </summary>
        internal Rect RenderRect {
            get {
                Rect realrect = VisualRect;
                Rect rect = ArrangeRect;
                if (Base.Orientation == CalendarOrientation.Horizontal) {
                    realrect = new Rect(realrect.Left - rect.Left, realrect.Top - rect.Top, realrect.Width, realrect.Height);
                } else {
                    realrect = new Rect(realrect.Left - rect.Left, realrect.Top - rect.Top, realrect.Width, realrect.Height);
                    if (Grouping != DateSegmentGrouping.DateOnly && IsGroupHeaderVisible && IsFirstInGroup == true) {
                        realrect = new Rect(0, Base.GroupRowHeaderDim, realrect.Width, realrect.Height);
                    }
                }
                return realrect;
            }
        }
        /// <summary>
        /// Hour strip only, without the group separator: 24 cells along the hour axis. Vertically,
        /// the first segment of a shown group starts GroupRowHeaderDim lower so the group header
        /// row above it stays free, while its height remains one cell.
        /// </summary>
        internal Rect VisualRect {
            get {
                double x = 0.0;
                double y = 0.0;
                double width = 0.0;
                double height = 0.0;
                Size size = Base.HourCellSize;
                bool horz = Base.Orientation == CalendarOrientation.Horizontal;
                bool grouping = Grouping != DateSegmentGrouping.DateOnly && IsGroupHeaderVisible;
                if (horz) {
                    height = 24 * size.Height;
                    width = size.Width;
                } else {
                    width = 24 * size.Width;
                    height = size.Height;
                    if (grouping == true && IsFirstInGroup == true)
                        y = y + Base.GroupRowHeaderDim;
                }
                if (horz)
                    x += Offest;
                else
                    y += Offest;
                return new Rect(x, y, width, height);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Vrací název aktuálně zobrazeného datumu
        /// </summary>
        public string GetNameDay() {
            return DateTimeEx.NameDay(Date, null);
        }

        /// <summary>
        /// Vrací název státního svátku ak je státní svátek aktualnim dnem
        /// </summary>
        public string GetNationalDay() {
            return DateTimeEx.NationalDay(Date, null);
        }

        /// <summary>
        /// Provede překreslení segmentu
        /// </summary>
        public void InvalidateReArrange() {
            if (_arrtimer == null) {
                _arrtimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
                _arrtimer.Interval = TimeSpan.FromMilliseconds(100);
                _arrtimer.Tick += OnReArrangeDateSegment;
            }
            if (_arrtimer.IsEnabled == false)
                _arrtimer.IsEnabled = true;
        }

        /// <summary>
        /// Matches on calendar id and calendar day only; a null reference never matches.
        /// </summary>
        public bool IsEqual(IDateSegmentRef ids) {
            if (ids == null)
                return false;
            if (ids.CalendarId == CalendarId) {
                if (ids.Date.Date == Date.Date)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Určuje zda je datumove zobrazeni aktualnim dnem příslušný segmentu je státní svátek
        /// </summary>
        public bool IsFreeDay() {
            // Counts a day as free when DateTimeEx returns anything other than an empty string for
            // it.
            if (DateTimeEx.NationalDay(Date, null) != "")
                return true;
            return false;
        }

        /// <summary>
        /// Určuje zda je datumove zobrazeni aktualnim dnem příslušný segmentu sobota nebo neděle
        /// </summary>
        public bool IsWeekEnd() {
            // Saturday and Sunday are fixed, independent of culture settings.
            DateTime day = Date;
            if (day.DayOfWeek == DayOfWeek.Saturday)
                return true;
            if (day.DayOfWeek == DayOfWeek.Sunday)
                return true;
            return false;
        }

        public void ReArrange() {
            // Disables the deferral timer first so a pending tick does not repeat this layout. It
            // then lays out by the current orientation and updates the arrows once the
            // appointments have their new positions.
            if (_arrtimer != null)
                _arrtimer.IsEnabled = false;
            if (Base.Orientation == CalendarOrientation.Horizontal)
                ReArrangeDateSegmentHorizontal();
            else
                ReArrangeDateSegmentVertical();
            CheckViewArrows();
        }

        public override string ToString() {
            return Date.ToString() + " " + CalendarName;
        }

        /// <summary>
        /// Recomputes Offest by walking the control's segment list from its start. The first item's
        /// own Offest seeds the running total, and each preceding segment's extent along the scroll
        /// axis is added to it. With the first segment at 0 and widths 100 and 104 before this one,
        /// Offest becomes 204. If this segment is not in the list, Offest keeps its previous value.
        /// </summary>
        internal void Arrange() {
            double offest = -1;
            bool horz = Base.Orientation == CalendarOrientation.Horizontal;
            foreach (VisualDateSegment item in Base.VisualDateSegments) {
                if (offest == -1) {
                    offest = item.Offest;
                }
                if (ReferenceEquals(item, this)) {
                    Offest = offest;
                    break;
                }
                offest = offest + (horz ? item.ArrangeRect.Width : item.ArrangeRect.Height);
            }
            // The canvas and both containers share ArrangeRect, so their coordinates coincide. The
            // arrows and ReArrange come after it because they use the new geometry.
            Arrange(ArrangeRect);
            WorkingTimeContainer.Arrange(ArrangeRect);
            AppointmentContainer.Arrange(ArrangeRect);
            ArrowUpBtn.Arrange();
            ArrowDownBtn.Arrange();
            ReArrange();
        }

        /// <summary>
        /// The scroll sign chooses the insertion point: 0 or positive appends at the end of the
        /// layer, negative inserts at the front. The view's first index resets to 0, except when
        /// appending during a forward scroll, where it advances by one. When the segment is already
        /// in the layer, only the description subscription is made.
        /// </summary>
        internal void Attach(int scroll) {
            if (Layer.Children.Contains(this) == false) {
                WorkingTimeContainer.Attach();
                AppointmentContainer.Attach();
                int index = 0;
                if (scroll == 0) {
                    index = Layer.Children.Count;
                    Layer.Children.Insert(index, this);
                    Base.ViewFirstIndex = 0;
                } else if (scroll > 0) {
                    index = Layer.Children.Count;
                    Layer.Children.Insert(index, this);
                    Base.ViewFirstIndex = Base.ViewFirstIndex + 1;
                } else if (scroll < 0) {
                    index = 0;
                    Layer.Children.Insert(index, this);
                    Base.ViewFirstIndex = 0;
                }
                VisualDateSegment prev = Base.GetVisualDateSegment(index - 1);
                VisualDateSegment next = Base.GetVisualDateSegment(index + 1);
                // Without neighbours, the segment starts at the view offset with column 0. A
                // previous neighbour places it right after that neighbour's far edge, with the
                // next column. A next neighbour, checked last, takes precedence: the segment's own
                // extent then ends at that neighbour's start, one column earlier. With a next
                // segment at 300 and a width of 100, Offest becomes 200.
                int startdateid = 0;
                bool horz = Base.Orientation == CalendarOrientation.Horizontal;
                double offest = horz ? Base.ViewOffsetXY.X : Base.ViewOffsetXY.Y;
                PrevSegment = prev;
                if (prev != null) {
                    prev.NextSegment = this;
                    startdateid = prev.Column + 1;
                    offest = horz ? prev.ArrangeRect.Right : prev.ArrangeRect.Bottom;
                }
                NextSegment = next;
                if (next != null) {
                    next.PrevSegment = this;
                    startdateid = next.Column - 1;
                    offest = horz ? next.ArrangeRect.Left - ArrangeRect.Width : next.ArrangeRect.Top - ArrangeRect.Height;
                }
                Column = startdateid;
                Offest = offest;
                // Headers and arrows are attached before Arrange, because Arrange positions the
                // arrows and ReArrange checks their state.
                Header.Attach();
                if (IsGroupHeaderVisible == true) {
                    HeaderGroup.Attach();
                }
                ArrowUpBtn.Attach();
                ArrowDownBtn.Attach();
                Arrange();
            }
            // Paired with the unsubscription at the start of Detach.
            dateSegmentDescription.PropertyChanged += DateSegment_PropertyChanged;
        }

        internal void CheckViewArrows() {

            // Skipped while the segment is not in a presentation source, such as before it is
            // shown or after it is removed.
            if (PresentationSource.FromVisual(this) == null)
                return;

            if (ArrowUpBtn != null)
                ArrowUpBtn.CheckState();
            if (ArrowDownBtn != null)
                ArrowDownBtn.CheckState();
        }

        internal void Detach() {

            // Unsubscribes even when the segment is not attached. The neighbours are spliced to
            // each other before removal, so the chain stays continuous.
            dateSegmentDescription.PropertyChanged -= DateSegment_PropertyChanged;

            if (Layer.Children.Contains(this) == false)
                return;
            int thisindex = Layer.Children.IndexOf(this);
            int firstindex = Base.ViewFirstIndex;
            int lastindex = Base.ViewLastIndex;
            VisualDateSegment prev = PrevSegment;
            VisualDateSegment next = NextSegment;
            PrevSegment = null;
            if (prev != null)
                prev.NextSegment = next;
            NextSegment = null;
            if (next != null)
                next.PrevSegment = prev;
            Layer.Children.Remove(this);
            // Removing a segment that lies before the first visible one decrements ViewFirstIndex,
            // so the index keeps pointing at the same segment.
            if (thisindex < firstindex)
                Base.ViewFirstIndex = Base.ViewFirstIndex - 1;
            // Reading HeaderGroup resolves or creates the group's shared header, which is then
            // detached.
            if (HeaderGroup != null)
                HeaderGroup.Detach();
            if (Header != null)
                Header.Detach();
            ArrowUpBtn.Detach();
            ArrowDownBtn.Detach();
            WorkingTimeContainer.Detach();
            AppointmentContainer.Detach();
        }


        internal void OnScrolled() {

            if (PresentationSource.FromVisual(this) == null)
                return;

            // The cast relies on the translate transform the constructor assigned.
            TranslateTransform transform = (TranslateTransform)RenderTransform;
            Point trans = new Point(transform.X, transform.Y);
            // Reacts only to movement along the hour axis, Y horizontally and X vertically, since
            // only that axis changes which hours of this segment are visible. Scrolling across
            // days leaves the arrows alone.
            if ((Base.Orientation == CalendarOrientation.Horizontal)) {
                if (trans.Y == _scrollxy.Y) {
                    return;
                }
            } else {
                if (trans.X == _scrollxy.X) {
                    return;
                }
            }
            _scrollxy = trans;
            CheckViewArrows();
        }

        /// <summary>
        /// Reports the click position relative to this segment through the control's menu event and
        /// marks the event handled so it stops bubbling. Nothing is reported when a child already
        /// handled the click.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnMouseRightButtonDown(e);
            if (e.Handled == false) {
                Point pnt = e.GetPosition(this);
                Base.TriggerRightClickMenuEvent(this, new RightClickMenuEventArgs(pnt));
                e.Handled = true;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            // Traces entry and exit around the notification when the switch is enabled. The
            // handler is copied to a local before the null check, so an unsubscription in between
            // cannot null it.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]+{nameof(OnPropertyChanged)}|{DateTime.Now:o}|{propertyName}");
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]-{nameof(OnPropertyChanged)}|{DateTime.Now:o}|{propertyName}");
        }

        protected override void OnRender(DrawingContext dc) {
            // Base rendering, including any Background, comes first so the hour grid draws over
            // it.
            base.OnRender(dc);
            Draw(dc);
        }

        internal IDateSegmentDescription dateSegmentDescription;

        private void DateSegment_PropertyChanged(object sender, PropertyChangedEventArgs e) {

            // Ignores notifications while the segment is detached. Only an IsDayNote change
            // matters, and only headers currently showing date content are repainted.
            if (Layer.Children.Contains(this) == false)
                return;

            if (e.PropertyName == nameof(IDateSegment.IsDayNote)) {
                if (Header != null)
                    if (Header.DateHeaderContentType == VisualDateHeader.HeaderDateContentType.Date)
                        Header.InvalidateVisual();

                if (HeaderGroup != null)
                    if (HeaderGroup.DateHeaderContentType == VisualDateHeader.HeaderDateContentType.Date)
                        HeaderGroup.InvalidateVisual();
            }
        }

        /// <summary>
        /// Draws 24 hour cells from hour 23 down to 0, with cell i at i times the cell size along
        /// the hour axis. Hours before ViewHourMin or from ViewHourMax onward use GridBrushNot:
        /// with 8 and 17, that is hours 0 to 7 and 17 to 23. Each cell is one pixel thinner across,
        /// clamped at 0. A BackPen line is then drawn at the cell's end on whole-pixel coordinates,
        /// reaching one pixel past each side.
        /// </summary>
        private void Draw(DrawingContext dc) {
            Size size = Base.HourCellSize;
            bool horz = Base.Orientation == CalendarOrientation.Horizontal;
            for (int i = 23; i >= 0; i--) {
                Rect rect = RenderRect;
                if (horz) {
                    rect = new Rect(rect.Left, i * size.Height, Math.Max(size.Width - 1, 0), size.Height);
                } else {
                    rect = new Rect(i * size.Width, rect.Top, size.Width, Math.Max(rect.Height - 1, 0));
                }
                if (i < Base.ViewHourMin || i >= Base.ViewHourMax) {
                    dc.DrawRectangle(Base.GridBrushNot, null, rect);
                } else {
                    dc.DrawRectangle(Base.GridBrush, null, rect);
                }
                double top = (int)rect.Top;
                double bottom = (int)rect.Bottom;
                double left = (int)rect.Left;
                double right = (int)rect.Right;
                if (horz) {
                    DrawingEx.DrawLineEx(dc, Base.BackPen, new Point(left - 1.0, bottom), new Point(right + 1.0, bottom));
                } else {
                    DrawingEx.DrawLineEx(dc, Base.BackPen, new Point(right, top - 1.0), new Point(right, bottom + 1.0));
                }
            }
        }

        private void OnReArrangeDateSegment(object sender, EventArgs e) {
            // Timer tick; see InvalidateReArrange for the visibility condition.
            if (Base.Visibility == Visibility.Visible)
                ReArrange();
        }

        private void ReArrangeDateSegmentHorizontal() {
            DateTime date = Date;
            double softrow = 0.18;

            // Working times need no overlap handling and take their primary rectangles unchanged.
            foreach (VisualWorkingTime vwt in VisualWorkingTimes.OrderBy(x => x.PrimaryRect.Top).ThenByDescending(x => x.PrimaryRect.Height)) {
                vwt.ArrangeRect = vwt.PrimaryRect;
            }

            List<List<VisualAppointment>> chains = new List<List<VisualAppointment>>();

            // Every appointment's Group and CalcRect are cleared first, since both the free
            // grouping and the chain tests below read them.
            foreach (VisualAppointment vapp in VisualAppointments.Select(x => x)) {
                vapp.Group = null;
                vapp.CalcRect = Rect.Empty;
            }

            // Free appointments with identical begin and end times share one PrimaryRect and are
            // tiled in a grid inside it, filling each column top to bottom. Rows fit the
            // appointment text height plus 4, with at least one row; the column count is the
            // appointment count divided by rows, rounded up. 18% of the width stays reserved on
            // the right. For a 100 by 60 rectangle, text height 16 and five appointments, that
            // gives 3 rows, 2 columns and cells 41 by 20.
            IEnumerable<VisualAppointment> freeapps = VisualAppointments.Where(x => x.FreeAppointment == true);
            foreach (VisualAppointment vapp in freeapps) {
                if (vapp.FreeAppointment == false)
                    continue;
                // Setting Group on every member of a group makes the later members skip it here.
                if (vapp.Group != null)
                    continue;
                List<VisualAppointment> grpapps = freeapps.Where(va => vapp.BeginTime == va.BeginTime && vapp.EndTime == va.EndTime).ToList();
                Rect rectapps = vapp.PrimaryRect;
                double offset = softrow * rectapps.Width;
                Size size = Base.AppointmentXCharSize;
                int count = grpapps.Count;
                int maxrows;
                int maxcols;
                // Levels run from -count up to -1, below the levels from 0 upward given to chained
                // appointments.
                int level = -count;
                maxrows = (int)(rectapps.Height / (size.Height + 4));
                if (maxrows <= 0)
                    maxrows = 1;
                maxcols = (count - 1) / maxrows + 1;
                double width = (rectapps.Width - offset) / maxcols;
                double height = rectapps.Height / maxrows;
                int row = 0;
                int column = 0;
                double left = rectapps.Left;
                double top = rectapps.Top;
                if (chains.Count <= 0) {
                    chains.Add(new List<VisualAppointment>());
                }
                // All free appointments go into the first chain, so chained appointments tested
                // against it meet them there.
                List<VisualAppointment> chain = chains[0];
                foreach (VisualAppointment item in grpapps) {
                    chain.Add(item);
                    item.Group = grpapps;
                    // CalcRect spans the group width minus the reserve with one row's height,
                    // while ArrangeRect is the visible tile shifted 2 pixels down.
                    item.CalcRect = new Rect(left, top, rectapps.Width - offset, height);
                    item.ArrangeRect = new Rect(left, top + 2, width, height);
                    item.Level = level;
                    Panel.SetZIndex(item, item.Level);
                    item.Row = row;
                    item.Column = column;
                    row++;
                    top = top + height;
                    level++;
                    if (row >= maxrows) {
                        left = left + width;
                        top = rectapps.Top;
                        row = 0;
                        column++;
                    }
                }
            }

            // Remaining appointments are taken top first, taller first on equal tops. Each goes
            // into the first chain whose members' CalcRect does not intersect its current
            // CalcRect. That chain's index becomes its Level, and chains are added as needed.
            // Intersecting non-free members of a chain tried along the way get Deep raised and
            // lose 18% of their calculated width.
            IEnumerable<VisualAppointment> alls = VisualAppointments.Where(x => x.FreeAppointment == false).OrderBy(x => x.PrimaryRect.Top).ThenByDescending(x => x.PrimaryRect.Height);
            foreach (VisualAppointment vapp in alls) {
                Rect rect = vapp.CalcRect;
                for (int i = 0; ;i++) {
                    if (chains.Count <= i) {
                        chains.Add(new List<VisualAppointment>());
                    }
                    List<VisualAppointment> chain = chains[i];
                    IEnumerable<VisualAppointment> aps = chain.Where(ax => rect.IntersectsWith(ax.CalcRect) && ax != vapp);
                    int count = aps.Count();
                    if (count > 0) {
                        foreach (VisualAppointment ax in aps.Where(x => x.FreeAppointment == false)) {
                            ax.Deep = ax.Deep + 1;
                            Rect axrect = ax.CalcRect;
                            double offset = axrect.Width * softrow;
                            axrect.Width = axrect.Width - offset;
                            ax.CalcRect = axrect;
                        }
                    }
                    if (count == 0) {
                        chain.Add(vapp);
                        vapp.Level = i;
                        // The rectangle keeps the primary height and reserves 18% of the width on
                        // the right. For levels above 0 it narrows to width / ((Level + 1) × 0.6),
                        // aligned to the reserved edge. With a primary width of 100, level 0 gives
                        // 82 starting at the left edge, and level 1 gives about 68.3, ending 18
                        // before the right edge.
                        Rect primary = vapp.PrimaryRect;
                        double offset = primary.Width * softrow;
                        double left = primary.Left;
                        double top = primary.Top;
                        double width = primary.Width - offset;
                        double height = primary.Height;
                        double deep = width;
                        if (vapp.Level > 0) {
                            deep = deep / ((vapp.Level + 1) * 0.6);
                        }
                        left = primary.Right - deep - offset;
                        primary = new Rect(left, top, deep, height);
                        vapp.CalcRect = primary;
                        break;
                    }
                }
            }
            // Z-order follows Level, and the selected appointment is lifted to 999 so it stays
            // above the others. Only then is the computed rectangle applied.
            foreach (VisualAppointment vapp in alls.OrderBy(x => x.Level).ToList<VisualAppointment>()) {
                Panel.SetZIndex(vapp, vapp.Level);
                if (vapp == Base.SelectedAppointment ) {
                    Panel.SetZIndex(vapp, 999);
                }
                vapp.ArrangeRect = vapp.CalcRect;
            }
        }

        /// <summary>
        /// Same scheme as the horizontal layout with the axes swapped: free groups fill rows left
        /// to right, and the reserved share is taken from the height.
        /// </summary>
        private void ReArrangeDateSegmentVertical() {
            DateTime date = Date;
            double softrow = 0.18;

            foreach (VisualWorkingTime vwt in VisualWorkingTimes.OrderBy(x => x.PrimaryRect.Top).ThenByDescending(x => x.PrimaryRect.Height)) {
                vwt.ArrangeRect = vwt.PrimaryRect;
            }

            List<List<VisualAppointment>> chains = new List<List<VisualAppointment>>();

            foreach (VisualAppointment vapp in VisualAppointments.Select(x => x)) {
                vapp.Group = null;
                vapp.CalcRect = Rect.Empty;
            }

            IEnumerable<VisualAppointment> freeapps = VisualAppointments.Where(x => x.FreeAppointment == true);
            foreach (VisualAppointment vapp in freeapps) {
                if (vapp.FreeAppointment == false)
                    continue;
                if (vapp.Group != null)
                    continue;
                List<VisualAppointment> grpapps = freeapps.Where(va => vapp.BeginTime == va.BeginTime && vapp.EndTime == va.EndTime).ToList();
                Rect rectapps = vapp.PrimaryRect;
                double offset = softrow * rectapps.Height;
                Size size = Base.AppointmentXCharSize;
                int count = grpapps.Count;
                int maxrows;
                int maxcols;
                int level = -count;
                // Columns fit the appointment text height plus 4 across the width, with at least
                // one column; the row count is the appointment count divided by columns, rounded
                // up. For a 120 wide, 50 high rectangle with text height 16 and five appointments,
                // that gives 6 columns, 1 row and cells 20 by 41.
                maxcols = (int)(rectapps.Width / (size.Height + 4));
                if (maxcols <= 0)
                    maxcols = 1;
                maxrows = (count - 1) / maxcols + 1;
                double width = rectapps.Width / maxcols;
                double height = (rectapps.Height - offset) / maxrows;
                int row = 0;
                int column = 0;
                double left = rectapps.Left;
                double top = rectapps.Top;
                if (chains.Count <= 0) {
                    chains.Add(new List<VisualAppointment>());
                }
                List<VisualAppointment> chain = chains[0];
                foreach (VisualAppointment item in grpapps) {
                    chain.Add(item);
                    item.Group = grpapps;
                    item.CalcRect = new Rect(left, top, width, rectapps.Height - offset);
                    item.ArrangeRect = new Rect(left + 2, top, width, height);
                    item.Level = level;
                    Panel.SetZIndex(item, item.Level);
                    item.Row = row;
                    item.Column = column;
                    column++;
                    left = left + width;
                    level++;
                    if (column >= maxcols) {
                        top = top + height;
                        left = rectapps.Left;
                        column = 0;
                        row++;
                    }
                }
            }

            // Chained appointments are taken leftmost first, wider first on equal lefts. Here the
            // shrink applied to intersecting members, and the reserve on the new appointment, is
            // 10% of the height rather than 18%.
            IEnumerable<VisualAppointment> alls = VisualAppointments.Where(x => x.FreeAppointment == false).OrderBy(x => x.PrimaryRect.Left).ThenByDescending(x => x.PrimaryRect.Width);
            foreach (VisualAppointment vapp in alls) {
                Rect rect = vapp.CalcRect;
                for (int i = 0; ; i++) {
                    if (chains.Count <= i) {
                        chains.Add(new List<VisualAppointment>());
                    }
                    List<VisualAppointment> chain = chains[i];
                    IEnumerable<VisualAppointment> aps = chain.Where(ax => rect.IntersectsWith(ax.CalcRect));
                    int count = aps.Count();
                    if (count > 0) {
                        foreach (VisualAppointment ax in aps.Where(x => x.FreeAppointment == false)) {
                            ax.Deep = ax.Deep + 1;
                            Rect axrect = ax.CalcRect;
                            double offset = axrect.Height * 0.1;
                            axrect.Height = axrect.Height - offset;
                            ax.CalcRect = axrect;
                        }
                    }
                    if (count == 0) {
                        chain.Add(vapp);
                        vapp.Level = i;
                        Rect primary = vapp.PrimaryRect;
                        // The rectangle keeps the primary width. Its height is 90% of the primary
                        // height, and for levels above 0 that value is divided by (Level + 1) ×
                        // 0.6; the rectangle ends the reserved 10% above the bottom. A height of
                        // 50 at level 2 gives 25, with the top at the bottom minus 30.
                        double offset = primary.Height * 0.1;
                        double top = primary.Top;
                        double left = primary.Left;
                        double width = primary.Width;
                        double height = primary.Height - offset;
                        double deep= height;
                        if (vapp.Level > 0) {
                            deep = deep / ((vapp.Level + 1) * 0.6);
                        }
                        top = primary.Bottom - deep - offset;
                        primary = new Rect(left, top, width, deep);
                        vapp.CalcRect = primary;
                        break;
                    }
                }
            }
            // Z-order and the final ArrangeRect are set as in the horizontal layout.
            foreach (VisualAppointment vapp in alls.OrderBy(x => x.Level).ToList<VisualAppointment>()) {
                Panel.SetZIndex(vapp, vapp.Level);
                if (vapp == Base.SelectedAppointment) {
                    Panel.SetZIndex(vapp, 999);
                }
                vapp.ArrangeRect = vapp.CalcRect;
            }
        }

    }
}
