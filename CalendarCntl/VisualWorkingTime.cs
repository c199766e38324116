/*
 * Wraps one ITimeSegment as a WPF element that sits in its VisualDateSegment's working-time
 * container and paints itself. Attach adds the element to that container and asks the date segment
 * to re-arrange. Its position comes from PrimaryRect, which is derived from BeginTime, the
 * duration and the calendar's hour cell size, until the date segment assigns ArrangeRect;
 * assigning it arranges and repaints the element at once. OnRender hands off to Draw, which reads
 * orientation, sizes, brushes and fonts from the shared CalendarCntl reached through the date
 * segment. A change to the wrapped segment's HighlightTimes triggers a fresh arrange and repaint,
 * and Compare and IsEqual match this block against raw segments.
 */
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CalendarCntl
{
    /// <summary>
    /// Implements ITimeSegment by forwarding to the wrapped segment, so the element can be passed
    /// wherever a segment is expected and can be compared with raw segments.
    /// </summary>
    public class VisualWorkingTime : FrameworkElement, ITimeSegment, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each forwarding getter reads the wrapped TimeSegment on every access, so a change to the
        /// underlying segment shows up on the next render without any copying.
        /// </summary>
        public TimeSpan BeginTime
        {
            get { return TimeSegment.BeginTime; }
        }
        public Guid CalendarId
        {
            get { return TimeSegment.CalendarId; }
        }
        public TimeSegmentFace Color
        {
            get { return TimeSegment.Color; }
        }
        public DateTime Date
        {
            get { return TimeSegment.Date; }
        }
        public TimeSpan EndTime
        {
            get { return TimeSegment.EndTime; }
        }
        public bool HideGraficalSymbols
        {
            get { return TimeSegment.HideGraficalSymbols; }
        }
        public bool HighLightingEnabled
        {
            get { return TimeSegment.HighLightingEnabled; }
        }
        public List<Tuple<TimeSpan, TimeSpan>> HighlightTimes
        {
            get { return TimeSegment.HighlightTimes; }
        }
        public Guid Id
        {
            get { return TimeSegment.Id; }
        }
        public string Label
        {
            get { return TimeSegment.Label; }
        }
        public string Note
        {
            get { return TimeSegment.Note; }
        }
        /// <summary>
        /// Negative when EndTime is before BeginTime; PrimaryRect clamps the resulting negative
        /// size to zero.
        /// </summary>
        public TimeSpan Time
        {
            get { return EndTime - BeginTime; }
        }
        public ITimeSegment TimeSegment { get; private set; }
        public TimeSegmentType Type
        {
            get { return TimeSegment.Type; }
        }
        /// <summary>
        /// Number of divider units in the block, possibly fractional. With UnitTime 15 and a
        /// 90-minute block, 90 / 15 gives 6. If UnitTime is not positive, the calendar's
        /// UnitsPerHour is used, and if that also gives nothing positive, four units per hour are
        /// used, so 1.5 hours becomes 6. A zero-length block stays 0 through all three steps.
        /// </summary>
        public double Units
        {
            get {
                double result = 0;

                if (UnitTime > 0)
                {
                    result = Time.TotalMinutes / UnitTime;
                }

                if (result <= 0)
                {
                    result = Time.TotalHours * Base.UnitsPerHour;
                }
                if (result <= 0)
                {
                    result = Time.TotalHours * 4;
                }

                return result;
            }
        }
        public int UnitTime
        {
            get { return TimeSegment.UnitTime; }
        }
        public virtual VisualDateSegment VisualDateSegment { get; private set; }


        internal VisualWorkingTime(VisualDateSegment ds, ITimeSegment its)
            : base()
        {
            // Aliased edge mode turns off anti-aliasing for this element's shapes, so the 1-pixel
            // frames and dividers stay sharp.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            VisualDateSegment = ds;
            TimeSegment = its;
            // Only a change of HighlightTimes re-arranges and repaints. Before ArrangeRect has
            // ever been set, the stored rect is Rect.Empty and the change is ignored; the next
            // render reads the list anyway.
            TimeSegment.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "HighlightTimes")
                {
                    if (_arrangerect != Rect.Empty)
                    {
                        Arrange(_arrangerect);
                        InvalidateVisual();
                    }
                }
            };
        }

        /// <summary>
        /// Backs Level; this file only stores and returns the value.
        /// </summary>
        int _zorder;
        /// <summary>
        /// Rect.Empty marks an element that has never been arranged; ArrangeRect then falls back to
        /// PrimaryRect.
        /// </summary>
        Rect _arrangerect = Rect.Empty;
        /// <summary>
        /// Setting it arranges the element at once and repaints it. Reading it before any set
        /// returns the computed PrimaryRect, so callers can read a default layout and then assign
        /// an adjusted one.
        /// </summary>
        internal Rect ArrangeRect
        {
            get {
                if (_arrangerect == Rect.Empty)
                {
                    return PrimaryRect;
                }
                return _arrangerect;
            }
            set {
                _arrangerect = value;
                Arrange(value);
                InvalidateVisual();
            }
        }
        internal int Level
        {
            get { return _zorder; }
            set { _zorder = value; }
        }
        /// <summary>
        /// Layout rect inside the date segment, derived from the times and the hour cell size. In
        /// Horizontal orientation time runs along Y: X and width come from the container's Left and
        /// Width, and Y is BeginTime in hours times HourCellSize.Height. The locals are passed to
        /// Rect as x, y, width and height in that order, whatever their names.
        /// </summary>
        internal Rect PrimaryRect
        {
            get {
                Size hourcell = Base.HourCellSize;
                Rect container = this.VisualDateSegment.RenderRect;

                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    double top = container.Left;
                    double left = BeginTime.TotalHours * hourcell.Height;
                    double height = container.Width;
                    double width = Time.TotalHours * hourcell.Height;

                    if (width < 0)
                    {
                        width = 0;
                    }
                    if (height < 0)
                    {
                        height = 0;
                    }

                    // Example: BeginTime 08:00, hour cell height 40 and a 2-hour block give y =
                    // 8*40 - 1 = 319 and height 2*40 + 1 = 81. A block starting at 10:00 then
                    // begins at 399 while this one ends at 400, so neighbouring edges overlap by
                    // one pixel.
                    return new Rect(top - 1, left - 1, height + 1, width + 1);
                }
                else
                {
                    // Vertical orientation swaps the axes: time runs along X using
                    // HourCellSize.Width, and Y and height come from the container's Top and
                    // Height.
                    double left = container.Top;
                    double top = BeginTime.TotalHours * hourcell.Width;
                    double width = container.Height;
                    double height = Time.TotalHours * hourcell.Width;

                    if (width < 0)
                    {
                        width = 0;
                    }
                    if (height < 0)
                    {
                        height = 0;
                    }

                    return new Rect(top - 1, left - 1, height + 1, width + 1);
                }
            }
        }
        /// <summary>
        /// Same size as ArrangeRect but placed at the origin, because OnRender draws in the
        /// element's own coordinates after Arrange has positioned it.
        /// </summary>
        internal Rect RenderRect
        {
            get {
                Rect r = ArrangeRect;
                return new Rect(0, 0, r.Width, r.Height);
            }
        }
        CalendarCntl Base
        {
            get { return VisualDateSegment.Base; }
        }
        /// <summary>
        /// Picks the fill brush by the numeric value of Color. A negative value becomes 0, and a
        /// value at or above the collection count becomes count - 1. DividerPen, FrameBrush and TextBrush
        /// follow the same rule, so one face selects the same position in each of the four
        /// collections.
        /// </summary>
        Brush Brush
        {
            get {
                int idx = (int)Color;
                int count = Base.TimeSegmentBrush.Count();
                if (idx < 0)
                {
                    idx = 0;
                }
                if (idx >= count)
                {
                    idx = count - 1;
                }
                return Base.TimeSegmentBrush[idx];
            }
        }
        VisualWorkingTimeSegment Container
        {
            get { return VisualDateSegment.WorkingTimeContainer; }
        }
        Pen DividerPen
        {
            get {
                int idx = (int)Color;
                int count = Base.TimeSegmentUnitDividerPen.Count();
                if (idx < 0)
                {
                    idx = 0;
                }
                if (idx >= count)
                {
                    idx = count - 1;
                }
                return Base.TimeSegmentUnitDividerPen[idx];
            }
        }
        Brush FrameBrush
        {
            get {
                int idx = (int)Color;
                int count = Base.TimeSegmentFrameBrush.Count();
                if (idx < 0)
                {
                    idx = 0;
                }
                if (idx >= count)
                {
                    idx = count - 1;
                }
                return Base.TimeSegmentFrameBrush[idx];
            }
        }
        Brush TextBrush
        {
            get {
                int idx = (int)Color;
                int count = Base.TimeSegmentTextBrush.Count();
                if (idx < 0)
                {
                    idx = 0;
                }
                if (idx >= count)
                {
                    idx = count - 1;
                }
                return Base.TimeSegmentTextBrush[idx];
            }
        }
        /// <summary>
        /// Builds a new, unfrozen tile brush on every access: a 5x5 cross drawn with FrameBrush,
        /// tiled without stretching. Draw sets the Viewport before freezing it, because each call
        /// returns a fresh instance that can still be modified.
        /// </summary>
        DrawingBrush XBrush
        {
            get {
                DrawingBrush brush = new DrawingBrush();
                GeometryDrawing d = new GeometryDrawing();
                GeometryGroup gg = new GeometryGroup();
                double l = 5; //line length
                gg.Children.Add(new LineGeometry(new Point(0, 0), new Point(l, l)));
                gg.Children.Add(new LineGeometry(new Point(0, l), new Point(l, 0)));
                d.Geometry = gg;
                d.Pen = new Pen(FrameBrush, 1);
                brush.Drawing = d;
                brush.TileMode = TileMode.Tile;
                brush.Stretch = Stretch.None;
                return brush;
            }
        }

        /// <summary>
        /// Returns -1 for null, 1 at the first differing field and 0 when all compared fields
        /// match; for non-null input it never returns a negative value, so it tests equality rather
        /// than order. Color, HideGraficalSymbols and HighLightingEnabled are not compared.
        /// </summary>
        public int Compare(ITimeSegment its)
        {
            if (its == null)
            {
                return -1;
            }
            if (its.Id != Id)
                return 1;
            if (its.CalendarId != CalendarId)
                return 1;
            if (its.Date != Date)
                return 1;
            if (its.BeginTime != BeginTime)
                return 1;
            if (its.EndTime != EndTime)
                return 1;
            if (its.Type != Type)
                return 1;
            if (its.Label != Label)
                return 1;
            if (its.UnitTime != UnitTime)
                return 1;
            if (its.Note != Note)
                return 1;
            if (!EqualsHighlightTimes(its.HighlightTimes, this.TimeSegment.HighlightTimes))
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns true at once when the Ids match, whatever the other fields hold. Otherwise it
        /// falls back to Compare, which returns 1 when the Ids differ, so for non-null input the
        /// result depends only on Id.
        /// </summary>
        public bool IsEqual(ITimeSegment its)
        {
            if (its == null)
            {
                return false;
            }

            if (its.Id == Id)
            {
                return true;
            }
            return Compare(its) == 0;
        }

        /// <summary>
        /// Adds the element to the working-time container at most once and asks the date segment to
        /// re-arrange so the new block gets a rect; repeated calls do nothing.
        /// </summary>
        internal void Attach()
        {
            if (!Container.Children.Contains(this))
            {
                Container.Children.Add(this);
                this.VisualDateSegment.InvalidateReArrange();
            }
        }
        /// <summary>
        /// Removes the element if it is present; unlike Attach, it requests no re-arrange.
        /// </summary>
        internal void Detach()
        {
            if (Container.Children.Contains(this))
            {
                Container.Children.Remove(this);
            }
        }

        /// <summary>
        /// The base call runs first so any base handling can mark the event handled. Otherwise the
        /// click point, relative to this block, goes to the calendar's right-click menu event, and
        /// the event is marked handled so it stops bubbling to parent elements.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (!e.Handled)
            {
                Point p = e.GetPosition(this);
                Base.TriggerRightClickMenuEvent(this, new RightClickMenuEventArgs(p));
                e.Handled = true;
            }
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Draw(dc);
        }
        /// <summary>
        /// Paints in layers, each covering the one before: background fill, side strip, unit
        /// dividers, icon, highlight overlays, then the label box. r shrinks step by step to the
        /// content area, while _raw and orgr keep the full local rect for the dividers and
        /// highlights that must follow the time scale.
        /// </summary>
        void Draw(DrawingContext dc)
        {
            Rect r = RenderRect;
            Rect _raw = RenderRect;
            Rect orgr = new Rect(_raw.X, _raw.Y, _raw.Width, _raw.Height);

            // A block narrower or shorter than 10 pixels gets only the plain fill, with no strip,
            // dividers, icon or text.
            if (r.Width < 10 || r.Height < 10)
            {
                dc.DrawRectangle(Brush, null, r);
                return;
            }
            // Horizontal layout: the strip is a 6-pixel column whose left edge is 10 pixels in
            // from the right. UnusualAbsence fills it with the cross pattern and every other type
            // fills it with FrameBrush.
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                r.Inflate(-1, -2); //small inflate
                dc.DrawRectangle(Brush, null, r);
                if (Type == TimeSegmentType.UnusualAbsence)
                {
                    var b = XBrush;
                    // The viewport is relative to the strip's bounds: the full strip width and 10
                    // / r.Height of its height. Each cross tile is therefore 10 pixels tall
                    // whatever the block length; with r.Height 200 the viewport height is 0.05.
                    b.Viewport = new Rect(0, 0, 1, 10 / r.Height);
                    // A frozen brush can't be changed, so the Viewport must be set before this
                    // call.
                    b.Freeze();
                    dc.DrawRectangle(b, null, new Rect(r.Right - 10, r.Top, 6, r.Height));
                }
                else
                {
                    dc.DrawRectangle(FrameBrush, null, new Rect(r.Right - 10, r.Top, 6, r.Height));
                }
                // The content area loses 6 pixels on the left and then 2 on every side; the
                // dividers' length and the text are fitted to this reduced rect.
                r = new Rect(r.Left + 6, r.Top, r.Width - 6, r.Height);
                r.Inflate(-2, -2); //small inflate
            }
            else
            {
                // The vertical layout mirrors this: the strip is a 6-pixel row starting 8 pixels
                // above the bottom, and the content area moves down 7 pixels and loses 6 of its
                // height before the same 2-pixel inset.
                r.Inflate(-2, -1); //small inflate
                dc.DrawRectangle(Brush, null, r);
                if (Type == TimeSegmentType.UnusualAbsence)
                {
                    var b = XBrush;
                    // Here each tile is 10 pixels wide along the strip and spans its full height.
                    b.Viewport = new Rect(0, 0, 10 / r.Width, 1);
                    b.Freeze();
                    dc.DrawRectangle(b, null, new Rect(r.Left, r.Bottom - 8, r.Width, 6));
                }
                else
                {
                    dc.DrawRectangle(FrameBrush, null, new Rect(r.Left, r.Bottom - 8, r.Width, 6));
                }
                r = new Rect(r.Left, r.Top + 7, r.Width, r.Height - 6);
                r.Inflate(-2, -2); //small inflate
            }
            // Only Working and ContinualWorking blocks get unit dividers; other types go straight
            // to the icon and text.
            switch (this.Type)
            {
                case TimeSegmentType.Timed:
                case TimeSegmentType.Web:
                    {
                        Size cell = Base.HourCellSize;
                        if (Base.Orientation == CalendarOrientation.Horizontal)
                        {
                            // unitH is the pixel length of one unit; a 2-hour block with cell
                            // height 40 and 4 units gives 20. Dividers start one unit below the
                            // full rect's top (orgr) rather than the inset content rect.
                            double unitH = Time.TotalHours * cell.Height / Units;
                            double unitT = orgr.Top + unitH;

                            double left = r.Left - 3;
                            // Each divider runs from 3 pixels left of the content area, and its
                            // length is the content width less 12 pixels, clamped to 0.
                            double width = r.Width - 3 - 9;
                            if (width < 0)
                            {
                                width = 0;
                            }

                            // v runs from 1 to ceil(Units) - 1, so no divider lands on the block's
                            // own edges. Example: 08:00-10:00 with UnitTime 30 gives Units 4 and
                            // dividers at 08:30, 09:00 and 09:30.
                            double vmax = Math.Ceiling(Units);
                            for (int v = 1; v < vmax; v++)
                            {
                                TimeSpan s = this.BeginTime.Add(TimeSpan.FromMinutes(UnitTime * v));

                                // A divider on a full hour (minute part 0) is a filled 2-pixel bar
                                // centred on its position. In the example, 09:00 gets the bar,
                                // while 08:30 and 09:30 get a hairline drawn as a zero-height
                                // rectangle outlined by the pen.
                                if (s.Minutes == 0)
                                {
                                    double divh = 2;
                                    Rect rel = new Rect(left, unitT - divh / 2, width, divh);
                                    dc.DrawRectangle(
                                        this.DividerPen.Brush,
                                        this.DividerPen,
                                        rel);
                                }
                                else
                                {
                                    Rect rel = new Rect(left, unitT, width, 0);
                                    dc.DrawRectangle(
                                        null,
                                        this.DividerPen,
                                        rel);

                                }
                                unitT += unitH;
                            }
                        }
                        else
                        {
                            // The vertical case runs the same loop with the axes swapped: unitW
                            // pixels per unit along X, and dividers of length r.Height - 12
                            // starting 3 pixels above the content top.
                            double unitW = Time.TotalHours * cell.Width / Units;

                            double divT = r.Top - 3;
                            double divL = orgr.Left + unitW;
                            double lw = r.Height - 3 - 9;
                            if (lw < 0)
                            {
                                lw = 0;
                            }

                            double vmax = Math.Ceiling(Units);
                            for (int v = 1; v < vmax; v++)
                            {
                                TimeSpan s = this.BeginTime.Add(TimeSpan.FromMinutes(UnitTime * v));

                                if (s.Minutes == 0)
                                {
                                    double divw = 2;
                                    Rect rel = new Rect(divL - divw / 2, divT, divw, lw);
                                    dc.DrawRectangle(
                                        this.DividerPen.Brush,
                                        this.DividerPen,
                                        rel);
                                }
                                else
                                {
                                    Rect rel = new Rect(divL, divT, 0, lw);
                                    dc.DrawRectangle(
                                        null,
                                        this.DividerPen,
                                        rel);
                                }
                                divL += unitW;
                            }
                        }
                    }
                    break;
            }

            // iconbounds is a 16-pixel square. It keeps its default even when symbols are hidden,
            // because the label placement below reads its size in both cases.
            double p = 16;
            Rect iconbounds = new Rect(r.Right - p, r.Top, p, p);
            if (!this.TimeSegment.HideGraficalSymbols)
            {
                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    iconbounds = new Rect(r.Right - p, r.Top, p, p);
                }
                else
                {
                    iconbounds = new Rect(r.Left, r.Bottom - p, p, p);
                }
                // Only ContinualWorking draws an icon: first a fill patch 2 pixels larger than the
                // icon on each side, then the embedded image on top of it.
                switch (Type)
                {
                    case TimeSegmentType.UnusualAbsence:
                        break;
                    case TimeSegmentType.Web:
                        {
                            dc.DrawRectangle(Brush, null, Rect.Inflate(iconbounds, 2,2));
                            var image = DrawingEx.IconFromEmbededRes("Images.zavinac.png", null);
                            dc.DrawImage(image, iconbounds);
                        }
                        break;
                }
            }
            // The hh\:mm pattern formats the hours and minutes components of each TimeSpan with a
            // literal colon, giving for example "  08:00 - 10:00".
            string t = "  " + this.BeginTime.ToString("hh\\:mm") + " - " + this.EndTime.ToString("hh\\:mm");
            string dt = t + "   " + this.Label + "  ";

            if (!r.IsEmpty)
            {
                r.Inflate(-2, -2); //small inflate
            }

            var ftxZone = new FormattedText(dt,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Base.TimeSegmentFont.Typeface,
                Base.TimeSegmentFont.Size,
                TextBrush,
                null,
                Base.TextFormattingMode);

            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                // In Horizontal orientation the label is rotated, so its width is checked against
                // the content height, with 15 pixels kept free. If the time-plus-label text does
                // not fit, only the time range is tried; if that still does not fit, the text
                // becomes an empty string.
                if (ftxZone.Width > r.Height - 15)
                {
                    ftxZone = new FormattedText(t,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        Base.TimeSegmentFont.Typeface,
                        Base.TimeSegmentFont.Size,
                        TextBrush,
                        null,
                        Base.TextFormattingMode);
                    if (ftxZone.Width > r.Height - 15)
                    {
                        ftxZone = new FormattedText("",
                            System.Globalization.CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            Base.TimeSegmentFont.Typeface,
                            Base.TimeSegmentFont.Size,
                            TextBrush,
                            null,
                            Base.TextFormattingMode);
                    }
                }
            }
            else
            {
                // Vertical orientation runs the same two fallback steps against the content width.
                if (ftxZone.Width > r.Width - 15)
                {
                    ftxZone = new FormattedText(t,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        Base.TimeSegmentFont.Typeface,
                        Base.TimeSegmentFont.Size,
                        TextBrush,
                        null,
                        Base.TextFormattingMode);
                    if (ftxZone.Width > r.Width - 15)
                    {
                        ftxZone = new FormattedText("",
                            System.Globalization.CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            Base.TimeSegmentFont.Typeface,
                            Base.TimeSegmentFont.Size,
                            TextBrush,
                            null,
                            Base.TextFormattingMode);
                    }
                }
            }

            // Highlights are drawn only when they are enabled and the list has entries; each
            // tuple's start and end times are mapped onto the block's length.
            if (this.TimeSegment.HighLightingEnabled)
            {
                List<Tuple<TimeSpan, TimeSpan>> timelist = this.TimeSegment.HighlightTimes;
                if (timelist != null && timelist.Count > 0)
                {
                    // One semi-transparent brush is shared by all highlight rectangles in this
                    // render, so overlapping periods appear darker where they overlap.
                    var HightlightBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(90, 255, 165, 0));

                    if (Base.Orientation == CalendarOrientation.Horizontal)
                    {
                        // Example: a block 08:00-10:00 whose full rect is 244 pixels tall gives
                        // defRel a height of 240, which is 2 pixels per minute. The period
                        // 08:30-09:00 is then drawn 60 pixels below defRel's top and 60 pixels
                        // tall. The width leaves 16 pixels for icons and is never less than 1.
                        Rect defRel = new Rect(_raw.X + 2, _raw.Y + 2, _raw.Width - 2, _raw.Height - 4);
                        double allh = defRel.Height;//pix
                        double mins = (this.EndTime - this.BeginTime).TotalMinutes;//min
                        double pixForMin = allh / mins;
                        for (int i = 0; i < timelist.Count; i++)
                        {
                            var tito = timelist.ElementAt(i);
                            double minStore = (tito.Item2 - tito.Item1).TotalMinutes;
                            double from = (tito.Item1 - this.BeginTime).TotalMinutes;
                            double top = from * pixForMin;
                            double height = minStore * pixForMin;


                            double width = defRel.Width - 16; //space for icons
                            width = width > 0 ? width : 1;
                            dc.DrawRectangle(HightlightBrush, null
                            , new Rect(defRel.X, defRel.Y + top, width, height));
                        }
                    }
                    else //vertical
                    {
                        // The vertical case mirrors this, with pixels per minute measured along
                        // the width and 16 pixels taken from the height for icons.
                        Rect defRel = new Rect(_raw.X + 2, _raw.Y + 2, _raw.Width - 4, _raw.Height - 2);
                        double allw = defRel.Width;//pix
                        double mins = (this.EndTime - this.BeginTime).TotalMinutes;//min
                        double pixForMin = allw / mins;
                        for (int i = 0; i < timelist.Count; i++)
                        {
                            var tito = timelist.ElementAt(i);
                            double minStore = (tito.Item2 - tito.Item1).TotalMinutes;
                            double from = (tito.Item1 - this.BeginTime).TotalMinutes;
                            double left = from * pixForMin;
                            double width = minStore * pixForMin;


                            double height = defRel.Height - 16; //space for icons
                            height = height > 0 ? height : 1;
                            dc.DrawRectangle(HightlightBrush, null
                            , new Rect(defRel.X + left, defRel.Y, width, height));
                        }
                    }
                }
            }

            // cr is the label box: the measured text size plus 1 pixel on every side. It is filled
            // with Brush so dividers and highlights don't show through the text.
            Rect cr;
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                cr = new Rect(r.Left, r.Top, ftxZone.Width, ftxZone.Height);
                cr.Inflate(1, 1);

                // Both branches push two transforms, so the two Pops at the end always balance.
                // The rotation, pushed last, applies to the drawing first: the label turns -90
                // degrees to read bottom to top. The translation then shifts it by the content's
                // right edge less the box height horizontally, and by the box length plus the icon
                // size plus 10 vertically.
                dc.PushTransform(new TranslateTransform(r.Right - cr.Height - 0, r.Top + cr.Width + (iconbounds.Height) + 10));
                dc.PushTransform(new RotateTransform(-90, 0, 0));
            }
            else
            {
                // The vertical box sits 10 pixels right of the icon area near the bottom. Its
                // height shrinks by 2 unless the text height is under 2 pixels. The identity
                // transforms only keep the push and pop count equal to the horizontal branch.
                int shrink = 2;
                if (ftxZone.Height < 2)
                {
                    shrink = 0;
                }
                cr = new Rect(r.Left + iconbounds.Width + 10, r.Bottom - ftxZone.Height + 4, ftxZone.Width, ftxZone.Height - shrink);
                cr.Inflate(1, 1);

                dc.PushTransform(new TranslateTransform(0, 0));
                dc.PushTransform(new RotateTransform(0, 0, 0));
            }
            dc.DrawRectangle(Brush, null, cr);
            // Limiting the text to the box and trimming with an ellipsis keeps it inside cr, which
            // was sized from the same text.
            ftxZone.MaxTextWidth = cr.Width;
            ftxZone.MaxTextHeight = cr.Height;
            ftxZone.Trimming = TextTrimming.CharacterEllipsis;
            dc.DrawText(ftxZone, cr.Location);
            dc.Pop();
            dc.Pop();
        }
        /// <summary>
        /// Two null lists count as equal and a single null as different. Otherwise the lists must
        /// have the same length and the same start and end minutes at each index, so the same
        /// periods in a different order compare as different.
        /// </summary>
        bool EqualsHighlightTimes(List<Tuple<TimeSpan, TimeSpan>> list1, List<Tuple<TimeSpan, TimeSpan>> list2)
        {
            if (list1 == null || list2 == null)
            {
                return list1 == list2;
            }
            bool result = true;
            if (list1.Count != list2.Count)
            {
                result = false;
            }
            else
            {
                for (int i = 0; i < list1.Count; i++)
                {
                    var tupl1 = list1.ElementAt(i);
                    var tupl2 = list2.ElementAt(i);
                    if (tupl1.Item1.TotalMinutes != tupl2.Item1.TotalMinutes
                        || tupl1.Item2.TotalMinutes != tupl2.Item2.TotalMinutes)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        Brush GetBrushFromTimeSeg()
        {
            int idx = (int)Color;
            int count = Base.TimeSegmentBrush.Count();
            if (idx < 0)
            {
                idx = 0;
            }
            if (idx >= count)
            {
                idx = count - 1;
            }
            return Base.TimeSegmentBrush[idx];
        }

    }
}
