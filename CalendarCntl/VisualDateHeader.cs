/*
 * Renders the header cell for one date segment and keeps it on the control's date header layer.
 * Attach adds the element once and arranges it at the segment's header rectangle. OnRender draws a
 * background chosen by free day or weekend, a today strip, text, an optional order count and a day
 * note marker. The text comes from trying ever shorter calendar name or date formats until one
 * fits inside TextRect. Tooltips are placed on mouse enter and filled on opening by the control's
 * OnDateSegmentInfo handler, and right clicks become menu events.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalendarCntl {
    public class VisualDateHeader : FrameworkElement {
        public enum HeaderDateContentType { Unknown, Date, CalendarName }
        internal VisualDateHeader(VisualDateSegment vs) {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            VisualDateSegment = vs;
            Base = vs.Base;
            // The header follows only X scrolling in horizontal layout and only Y scrolling in
            // vertical layout, so it stays pinned on the other axis.
            if (Base.Orientation == CalendarOrientation.Horizontal) {
                RenderTransform = Base.ScrollTransformX;
            } else {
                RenderTransform = Base.ScrollTransformY;
            }
        }

        public Func<IEnumerable<IAppointment>, IEnumerable<ITimeSegment>, IEnumerable<IDateSegmentRef>, IEnumerable<WorkLoadSegment>> CalculateFunc { get; set; }

        /// <summary>
        /// ByGroup shows the calendar name, ByDate and DateOnly show the date, and any other
        /// grouping yields Unknown, for which HeaderText is empty.
        /// </summary>
        public virtual HeaderDateContentType DateHeaderContentType {
            get {
                var type = HeaderDateContentType.Unknown;
                switch (Grouping) {
                    case DateSegmentGrouping.ByGroup:
                        type = HeaderDateContentType.CalendarName;
                        break;
                    case DateSegmentGrouping.ByDate:
                    case DateSegmentGrouping.DateOnly:
                        type = HeaderDateContentType.Date;
                        break;
                    default:
                        type = HeaderDateContentType.Unknown;
                        break;
                }
                return type;
            }
        }

        internal Layer Layer => Base.LayerHdrDates;

        public VisualDateSegment VisualDateSegment { get; private set; }

        /// <summary>
        /// Write-only count drawn at the header's right when the segment's
        /// PermanentDisplayNumberOfOrders is set; a redraw is requested only when the value
        /// changes, and null hides the count.
        /// </summary>
        internal int? NumberOfOrders {
            set {
                if (numberOfOrders != value) {
                    numberOfOrders = value;
                    this.InvalidateVisual();
                }
            }
        }


        protected virtual Rect ArrangeRect => VisualDateSegment.HeaderRect;

        protected CalendarCntl Base { get; set; }

        /// <summary>
        /// DateOnly grouping uses the main header font size, other groupings the sub header font
        /// size, matching TypeFace so measurement agrees with drawing.
        /// </summary>
        protected virtual double FontSize {
            get {
                double size = 15;
                if (Grouping == DateSegmentGrouping.DateOnly) {
                    size = Base.HeaderFont.Size;
                } else {
                    size = Base.SubHeaderFont.Size;
                }
                return size;
            }
        }

        protected DateSegmentGrouping Grouping => VisualDateSegment.Grouping;

        /// <summary>
        /// Tries the full, short and abbreviated calendar names in that order, returning the first
        /// whose measured size is strictly smaller than TextRect in both directions. Both
        /// orientation branches use the same order. If none fits, the default case ends the loop
        /// with the abbreviated name still held, and that name is returned.
        /// </summary>
        protected string HeaderCalenText {
            get {
                var stext = "";
                var rect = TextRect;
                var isHorizontal = Base.Orientation == CalendarOrientation.Horizontal;
                bool exit = false;
                int status = 0;
                while (!exit) {
                    if (isHorizontal) {
                        switch (status) {
                            case 0:
                                stext = VisualDateSegment.CalendarName;
                                break;
                            case 1:
                                stext = VisualDateSegment.CalendarShortName;
                                break;
                            case 2:
                                stext = VisualDateSegment.CalendarAbbrName;
                                break;
                            default:
                                exit = true;
                                break;
                        }
                    } else {
                        switch (status) {
                            case 0:
                                stext = VisualDateSegment.CalendarName;
                                break;
                            case 1:
                                stext = VisualDateSegment.CalendarShortName;
                                break;
                            case 2:
                                stext = VisualDateSegment.CalendarAbbrName;
                                break;
                            default:
                                exit = true;
                                break;
                        }
                    }
                    var tt = new FormattedText(stext, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TypeFace, FontSize, Brushes.Black);
                    if (tt.Width < rect.Width && tt.Height < rect.Height) {
                        break;
                    }
                    status++;
                }

                return stext;
            }
        }

        /// <summary>
        /// Falls through date formats from longer to shorter until the measured text is strictly
        /// smaller than TextRect. Horizontal layout starts at the full weekday form, or at the
        /// short weekday form for Week view and at the two line form for Month view. Vertical
        /// layout never uses the full weekday form: it starts at the two line form, or for Month
        /// view at the one line short form. When even the last candidate does not fit, it is
        /// returned anyway.
        /// </summary>
        protected string HeaderDateText {
            get {
                var stext = string.Empty;
                var rect = RenderRect;
                var date = VisualDateSegment.Date;
                var textRect = TextRect;
                var isHorizontal = Base.Orientation == CalendarOrientation.Horizontal;
                var viewDateStyle = Base.ViewDateStyle;
                bool exit = false;
                int status = 0;
                while (!exit) {
                    if (isHorizontal) {
                        if (status == 0) {
                            if (viewDateStyle == ViewDateStyle.Week) {
                                status = 1;
                            }
                        }
                        if (status == 0) {
                            if (viewDateStyle == ViewDateStyle.Month) {
                                status = 2;
                            }
                        }
                        // Example: horizontal Week view starts at case 1; if that is too wide,
                        // case 2 puts the weekday above the day number, then case 3 gives day and
                        // month, then case 4 only the day.
                        switch (status) {
                            case 0:
                                stext = date.ToString("dddd  d.M.");
                                break;
                            case 1:
                                stext = date.ToString("ddd  d.M.");
                                break;
                            case 2:
                                stext = date.ToString("ddd\rd.");
                                break;
                            case 3:
                                stext = date.ToString("d.M.");
                                break;
                            case 4:
                                stext = date.ToString("d.");
                                break;
                            default:
                                exit = true;
                                break;
                        }
                    } else {
                        if (status == 0) {
                            if (viewDateStyle == ViewDateStyle.Month) {
                                status = 2;
                            } else {
                                status = 1;
                            }
                        }
                        switch (status) {
                            case 0:
                                stext = date.ToString("dddd  d.M.");
                                break;
                            case 1:
                                stext = date.ToString("ddd\rd.M.");
                                break;
                            case 2:
                                stext = date.ToString("ddd  d.M.");
                                break;
                            case 3:
                                stext = date.ToString("ddd  d.");
                                break;
                            case 4:
                                stext = date.ToString("d.");
                                break;
                            default:
                                exit = true;
                                break;
                        }
                    }
                    var tt = new FormattedText(stext, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TypeFace, FontSize, Brushes.Black);
                    if (tt.Width < textRect.Width && tt.Height < textRect.Height) {
                        break;
                    }
                    status++;
                }
                // Uppercases the first character, so day names that the culture writes in
                // lowercase start with a capital.
                stext = stext.Substring(0, 1).ToUpper() + stext.Substring(1, stext.Length - 1);

                return stext;
            }
        }

        protected virtual string HeaderText {
            get {
                switch (DateHeaderContentType) {
                    case HeaderDateContentType.CalendarName:
                        return HeaderCalenText;
                    case HeaderDateContentType.Date:
                        return HeaderDateText;
                    default:
                        return string.Empty;
                }
            }
        }


        /// <summary>
        /// Same size as ArrangeRect but at the origin, because drawing happens in the element's own
        /// coordinates after Arrange has placed it.
        /// </summary>
        protected Rect RenderRect {
            get {
                return new Rect(0, 0, ArrangeRect.Width, ArrangeRect.Height);
            }
        }

        /// <summary>
        /// The left inset is 2 for horizontal Month view, 5 for other horizontal views when
        /// grouped, 14 for horizontal DateOnly and 10 for vertical layout, with a 2 pixel right
        /// margin and sizes clamped at zero. Example: a 100 wide horizontal Day header with
        /// DateOnly grouping gives left 14 and width 100 - 14 - 2 = 84.
        /// </summary>
        protected Rect TextRect {
            get {
                var rect = RenderRect;
                var isHorizontal = Base.Orientation == CalendarOrientation.Horizontal;
                var viewDateStyle = Base.ViewDateStyle;

                double left = 2;
                double top = 0;
                if (isHorizontal) {
                    if (Base.ViewDateStyle == ViewDateStyle.Month) {
                        left = 2;
                    } else {
                        if (Base.Grouping != DateSegmentGrouping.DateOnly) {
                            left = 5;
                        } else {
                            left = 14;
                        }
                    }
                } else {
                    left = 10;
                }

                double width = rect.Width - left - 2;
                double height = rect.Height;
                if (width <= 0) {
                    width = 0;
                }

                if (height <= 0) {
                    height = 0;
                }

                return new Rect(left, top, width, height);
            }
        }

        protected virtual Typeface TypeFace {
            get {
                if (Grouping == DateSegmentGrouping.DateOnly) {
                    return Base.HeaderFont.Typeface;
                }
                return Base.SubHeaderFont.Typeface;
            }
        }

        protected ViewDateStyle ViewDateStyle => Base.ViewDateStyle;


        int? numberOfOrders;
        public override string ToString() {
            return VisualDateSegment.ToString();
        }

        /// <summary>
        /// Places the element at ArrangeRect in layer coordinates; Attach calls it, so each attach
        /// picks up the segment's current rectangle.
        /// </summary>
        internal void Arrange() {
            var rect = ArrangeRect;
            base.Arrange(rect);
        }

        /// <summary>
        /// The Contains check keeps repeated attaches from adding the header twice, since adding a
        /// visual that already has a parent throws; arranging runs on every call.
        /// </summary>
        internal virtual void Attach() {
            if (!Layer.Children.Contains(this)) {
                Layer.Children.Add(this);
            }
            this.Arrange();
        }

        internal void Detach() {
            if (Layer.Children.Contains(this)) {
                Layer.Children.Remove(this);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e) {
            base.OnMouseEnter(e);
            ShowTooltip();
        }

        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            HideTooltip();
        }

        /// <summary>
        /// Unhandled right clicks raise the control's menu event with the position relative to this
        /// header and are then marked handled, so the event stops bubbling.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnMouseRightButtonDown(e);

            if (!e.Handled) {
                var pos = e.GetPosition(this);
                Base.TriggerRightClickMenuEvent(this, new RightClickMenuEventArgs(pos));

                e.Handled = true;
            }
        }

        protected override void OnRender(DrawingContext dc) {
            Draw(dc);
        }

        /// <summary>
        /// A header without a segment cancels opening. Otherwise an InfoSegment for this header
        /// goes to the control's OnDateSegmentInfo, and opening is cancelled when no handler
        /// supplies a ToolTip; the result replaces the placeholder set in ShowTooltip.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e) {
            base.OnToolTipOpening(e);
            if (VisualDateSegment == null) {
                e.Handled = true;
            } else {
                InfoSegment info;
                if (CalculateFunc != null) {
                    IEnumerable<IDateSegmentRef> forAdr = null;
                    IEnumerable<ITimeSegment> forWorkTime = null;
                    IEnumerable<IAppointment> forAppointments = null;
                    var r = CalculateFunc(forAppointments, forWorkTime, forAdr);
                    info = new InfoSegment(this);
                } else {
                    info = new InfoSegment(this);
                }

                var args = new InfoToolTipEventArgs(info) { VisualHeaderDate = this };
                Base.OnDateSegmentInfo(args);
                if (args.ToolTip == null) {
                    e.Handled = true;
                }
                ToolTip = args.ToolTip;
            }
        }


        /// <summary>
        /// Paints the background, today strip, text, order count and day note marker in that order,
        /// so later parts draw over earlier ones.
        /// </summary>
        void Draw(DrawingContext dc) {
            var rect = RenderRect;
            var isHorizontal = Base.Orientation == CalendarOrientation.Horizontal;
            var viewDateStyle = Base.ViewDateStyle;
            var backBrush = Base.HeaderBrush;
            var textBrush = Base.HeaderTextBrush;
            if (VisualDateSegment.IsFreeDay()) {
                backBrush = Base.FreeDaysBrush;
                textBrush = Base.FreeDaysTextBrush;
            } else {
                if (VisualDateSegment.IsWeekEnd()) {
                    backBrush = Base.WeekEndBrush;
                    textBrush = Base.WeekEndTextBrush;
                }
            }
            // The exact type check counts only VisualHeaderGroup itself; in ByGroup grouping
            // outside Day view such a header shows a calendar name and keeps the normal header
            // colors instead of free day or weekend colors.
            var isGroup = GetType() == typeof(VisualHeaderGroup);
            if (isGroup) {
                if ((Grouping == DateSegmentGrouping.ByGroup) && ((viewDateStyle != ViewDateStyle.Day))) {
                    backBrush = Base.HeaderBrush;
                    textBrush = Base.HeaderTextBrush;
                }
            }
            // Nothing is drawn when a side is 1 pixel or less; otherwise both sides shrink by 1,
            // leaving the last row and column unpainted as a separator.
            if (rect.Width <= 1 || rect.Height <= 1) {
                return;
            }
            rect.Height = rect.Height - 1;
            rect.Width = rect.Width - 1;
            dc.DrawRectangle(backBrush, null, rect);

            // Today gets a strip SideCursorSize thick along the top in horizontal layout or along
            // the left in vertical layout; ByGroup group headers skip it except in Day view.
            if (VisualDateSegment.Date == DateTime.Today.Date) {
                if (!isGroup || Grouping != DateSegmentGrouping.ByGroup || viewDateStyle == ViewDateStyle.Day) {
                    if (isHorizontal) {
                        rect.Height = Base.SideCursorSize;
                        dc.DrawRectangle(Brushes.LightSteelBlue, null, rect);
                    } else {
                        rect.Width = Base.SideCursorSize;
                        dc.DrawRectangle(Brushes.LightSteelBlue, null, rect);
                    }
                }
            }

            rect = TextRect;
            var text = HeaderText;
            var fmt = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TypeFace, FontSize, textBrush, null, Base.TextFormattingMode);
            // Two line formats contain a carriage return and are centered over the whole header
            // instead of the inset TextRect.
            if (text.Contains("\r")) {
                fmt.TextAlignment = TextAlignment.Center;
                rect = RenderRect;
            } else {
                fmt.TextAlignment = TextAlignment.Left;
            }

            // When the count is shown and the text area is wider than 20, its last 20 pixels are
            // kept for the count. Example: TextRect left 14 and width 84 leave text width 64, and
            // the count box starts at x = 14 + 64 = 78.
            if (VisualDateSegment.PermanentDisplayNumberOfOrders && numberOfOrders != null && rect.Width > 20) {
                rect.Width = rect.Width - 20;
            }
            fmt.MaxTextWidth = rect.Width;
            fmt.MaxTextHeight = rect.Height;
            fmt.Trimming = TextTrimming.CharacterEllipsis;
            // The text is centered vertically, with the offset truncated to a whole pixel.
            var pt = new Point(rect.Left, rect.Top + (int)((rect.Height - fmt.Height) / 2));
            dc.DrawText(fmt, pt);
            if (VisualDateSegment.PermanentDisplayNumberOfOrders && numberOfOrders != null) {
                Rect noRect = new Rect();
                noRect.X += rect.Left + rect.Width;
                noRect.Y += 0;
                noRect.Width = 20;
                noRect.Height = rect.Height;

                var fmtNoOfOrders = new FormattedText(numberOfOrders.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TypeFace, FontSize, textBrush, null, Base.TextFormattingMode);
                fmtNoOfOrders.TextAlignment = TextAlignment.Right;
                fmtNoOfOrders.MaxTextWidth = noRect.Width;
                fmtNoOfOrders.MaxTextHeight = noRect.Height;
                fmtNoOfOrders.Trimming = TextTrimming.CharacterEllipsis;
                var ptNoOfOrders = new Point(noRect.Left, noRect.Top + (int)((noRect.Height - fmtNoOfOrders.Height) / 2));
                dc.DrawText(fmtNoOfOrders, ptNoOfOrders);
            }

            // Day notes get a marker 4 pixels high and 2 below the top, starting 7 pixels left of
            // the right edge and SideCursorSize wide, drawn only on headers that show a date.
            if (VisualDateSegment.IsDayNote) {
                if (DateHeaderContentType == HeaderDateContentType.Date) {
                    rect = RenderRect;
                    rect.X = rect.Width - 7;
                    rect.Width = Base.SideCursorSize;
                    rect.Height = 4;
                    rect.Y += 2;
                    var conv = new BrushConverter();
                    var fb = (SolidColorBrush)conv.ConvertFrom("#EEFFA050");
                    dc.DrawRectangle(fb, null, rect);
                }
            }
        }

        void HideTooltip() {
        }

        /// <summary>
        /// Places the tooltip relative to this header, 5 pixels in from its left and below it by
        /// its height plus SideCursorSize plus 5, shown for up to 30 seconds. The empty string is a
        /// placeholder: WPF raises ToolTipOpening only when ToolTip is not null, and
        /// OnToolTipOpening then replaces it.
        /// </summary>
        void ShowTooltip() {
            ToolTipService.SetPlacement(this, System.Windows.Controls.Primitives.PlacementMode.Relative);
            ToolTipService.SetPlacementTarget(this, this);
            ToolTipService.SetHorizontalOffset(this, RenderRect.Left + 5);
            ToolTipService.SetVerticalOffset(this, RenderRect.Height + VisualDateSegment.Base.SideCursorSize + 5);
            ToolTipService.SetShowDuration(this, 30000);
            ToolTip = "";
        }
    }
}
