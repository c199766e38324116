/*
 * Draws a small clickable arrow at the edge of a date segment's header, on the calendar's
 * appointments layer, when appointments in that segment lie outside the visible area above or
 * below. Attach adds the arrow to the layer and arranges it hidden. CheckState then reads the
 * segment's nearest-appointment references and the control's IsUIActive flag to decide whether to
 * show it and which brush to use. OnRender reads the shared force field for that brush choice. A
 * left-button release scrolls the view to the nearest appointment, and Detach removes the arrow
 * from the layer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace CalendarCntl
{
    //--------------------------------------------------------------------
    internal class VisualSegmentArrow : FrameworkElement
    {
        /// <summary>
        /// Up pairs with the segment's NearestAppAbove references and Down with its NearestAppUnder
        /// references, in both CheckState and Clicked.
        /// </summary>
        internal enum Type
        {
            Up,
            Down
        };
        //-----------------------------------------------------
        private bool force = false;
        //-----------------------------------------------------
        internal VisualSegmentArrow(VisualDateSegment vs, Type type)
        {
            SnapsToDevicePixels = true;
            VisualDateSegment = vs;
            Base = vs.Base;
            Direction = type;
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                // Sharing the control's scroll transform moves the arrow with the scrolled content
                // along the calendar's orientation axis.
                RenderTransform = Base.ScrollTransformX;
            }
            else
            {
                RenderTransform = Base.ScrollTransformY;
            }
        }
        //-----------------------------------------------------
        internal Type Direction { get; set; }
        internal Layer Layer { get { return Base.LayerAppointments; } }
        internal VisualDateSegment VisualDateSegment { get; set; }
        //-----------------------------------------------------
        protected virtual Rect ArrangeRect
        {
            // Worked example, horizontal with header Right 300: Up gives (279, 1, 20, 20), and
            // Down with layer height 500 gives (279, 479, 20, 20). Vertical with header Bottom
            // 300: Up gives (1, 279, 20, 20), and Down with layer width 400 gives (379, 279, 20,
            // 20).
            get
            {
                // constants
                const double size = 20d;
                const double size2 = 20d;
                const int space = 1;
                Rect rectheader = VisualDateSegment.HeaderRect;
                Size rendersize = Layer.RenderSize;
                Rect rectarrange = rectheader;
                if (Base.Orientation == CalendarOrientation.Horizontal)
                {
                    if (Direction == Type.Up)
                    {
                        rectarrange = new Rect(rectheader.Right - size - space, space, size, size2);
                    }
                    else
                    {
                        rectarrange = new Rect(rectheader.Right - size - space, rendersize.Height - size2 - space, size, size2);
                    }
                }
                else
                {
                    if (Direction == Type.Up)
                    {
                        rectarrange = new Rect(space, rectheader.Bottom - size - space, size2, size);
                    }
                    else
                    {
                        rectarrange = new Rect(rendersize.Width - size2 - space, rectheader.Bottom - size - space, size2, size);
                    }

                }
                return rectarrange;
            }
        }
        //-------------------------------------------
        protected Rect RenderRect
        {
            // Same size as ArrangeRect but at the local origin, so Left is always 0. ShowTooltip
            // uses it for offsets in the arrow's own coordinates.
            get
            {
                Rect rect = ArrangeRect;
                return new Rect(0d, 0d, rect.Width, rect.Height);
            }
        }
        //-----------------------------------------------------
        private CalendarCntl Base { get; set; }
        //-----------------------------------------------------
        internal void Arrange()
        {
            // Arranged but hidden, so the arrow only appears once CheckState decides it may.
            Visibility = Visibility.Hidden;
            Rect rectArrange = ArrangeRect;
            Arrange(rectArrange);
        }
        //-------------------------------------------------------------
        internal void Attach()
        {
            // Must run before CheckState or Arrange is useful, since Layer supplies the RenderSize
            // that ArrangeRect reads.
            Layer.Children.Add(this);
            Arrange();
        }
        //-------------------------------------------------------------
        internal void CheckState()
        {
            // An active UI hides both arrows. Otherwise a locked appointment takes precedence over
            // a view appointment for the force flag, and having neither hides the arrow.
            VisualDateSegment vs = VisualDateSegment;
            bool show = true; // may place it
            if (Direction == Type.Up)
            {
                if (Base.IsUIActive)
                {
                    show = false;
                }
                else
                {
                    if (vs.NearestAppAboveLock != null)
                    {
                        force = true;
                    }
                    else if (vs.NearestAppAboveView != null)
                    {
                        force = false;
                    }
                    else
                    {
                        show = false;
                    }
                }
            }
            if (Direction == Type.Down)
            {
                if (Base.IsUIActive)
                {
                    show = false;
                }
                else
                {
                    if (vs.NearestAppUnderLock != null)
                    {
                        force = true;
                    }
                    else if (vs.NearestAppUnderView != null)
                    {
                        force = false;
                    }
                    else
                    {
                        show = false;
                    }
                }
            }
            // The arrow is re-arranged from the current header rect and layer size each time it is
            // shown, then redrawn so a changed force flag picks the right brush.
            if (show)
            {
                Visibility = Visibility.Visible;
                Rect rectArrange = ArrangeRect;
                Arrange(rectArrange);
                InvalidateVisual();
            }
            else
            {
                Visibility = Visibility.Hidden;
            }
        }
        //-------------------------------------------------------------
        internal void Clicked()
        {
            // Only the View references are followed, even when the arrow is shown because of a
            // Lock reference. If that reference is null, nothing scrolls, but the arrow still
            // redraws.
            if (Direction == Type.Up)
            {
                VisualAppointment vap = VisualDateSegment.NearestAppAboveView;
                if (vap != null)
                {
                    vap.SrollViewAndMoveCursorToAppointment();
                }
            }
            else
            {
                VisualAppointment vap = VisualDateSegment.NearestAppUnderView;
                if (vap != null)
                {
                    vap.SrollViewAndMoveCursorToAppointment();
                }
            }
            InvalidateVisual();
        }
        //-------------------------------------------------------------
        internal void Detach()
        {
            Layer.Children.Remove(this);
        }
        //-------------------------------------------------------------
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Each mouse handler invalidates so OnRender picks up the hover or pressed brush.
            // Marking the event handled keeps it from bubbling to the layer.
            base.OnMouseEnter(e);
            InvalidateVisual();
            ShowTooltip();
            e.Handled = true;
        }
        //-------------------------------------------------------------
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            InvalidateVisual();
            HideTooltip();
            e.Handled = true;
        }
        //-------------------------------------------------------------
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            InvalidateVisual();
            e.Handled = true;
        }
        //-------------------------------------------------------------
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The action fires on button release, not on press.
            base.OnMouseLeftButtonUp(e);
            Clicked();
            e.Handled = true;
        }
        //-------------------------------------------------------------
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Rect rect = new Rect(new Point(), RenderSize);
            Point po = DrawingEx.MousePosition(this);
            // Brush priority, highest first: pressed while hovered, then hovered, then the force
            // brush, then the default ViewArrowBrush.
            Brush brush_arrow = Base.ViewArrowBrush;
            if (force) brush_arrow = Base.ViewArrowBrush_notview;
            if (IsMouseOver)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    brush_arrow = Base.ViewArrowBrush_pressed;
                }
                else
                {
                    brush_arrow = Base.ViewArrowBrush_pointed;
                }
            }
            // ---------------------------------------------------------
            string textarrow = "";
            // The glyph is a single character from a symbol font at size 26. Its choice depends on
            // both orientation and direction, so vertical layouts draw a different glyph than
            // horizontal ones.
            double sizearrow = 26d;
            Typeface typeface = new Typeface("Webdings");
            if (Base.Orientation == CalendarOrientation.Horizontal)
            {
                switch (Direction)
                {
                    case Type.Up:
                        textarrow = "5";
                        break;
                    case Type.Down:
                        textarrow = "6";
                        break;
                }
            }
            else
            {
                switch (Direction)
                {
                    case Type.Up:
                        textarrow = "3";
                        break;
                    case Type.Down:
                        textarrow = "4";
                        break;
                }
            }
            // ---------------------------------------------------------
            FormattedText fta = new FormattedText(textarrow, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, sizearrow, brush_arrow, null, Base.TextFormattingMode);
            // The text is centred in the render area. For example, a 20-wide rect and text 16 wide
            // give xa = 10 - 8 = 2.
            double xa = (rect.Left + rect.Right) / 2d - fta.Width / 2d;
            double ya = (rect.Top + rect.Bottom) / 2d - fta.Height / 2d;
            dc.DrawText(fta, new Point(xa, ya));
        }
        //------------------------------
        protected override void OnToolTipOpening(System.Windows.Controls.ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);
            // Without a segment there is nothing to describe, so the tooltip is suppressed.
            if (VisualDateSegment == null)
            {
                e.Handled = true;
                return;
            }
            // The control raises its segment-arrow info event, and whatever ToolTip a handler
            // places on the arguments replaces the placeholder.
            InfoToolTipEventArgs ev = new InfoToolTipEventArgs(new InfoSegmentArrow(this));
            Base.OnSegmentArrowInfo(ev);
            ToolTip = ev.ToolTip;
        }
        //------------------------------
        private void HideTooltip()
        {
        }
        //-------------------------------------------------------------
        private void ShowTooltip()
        {
            // The tooltip is placed relative to the arrow itself. The horizontal offset is 0 + 5,
            // and the vertical offset is the arrow height, plus the control's SideCursorSize, plus
            // 5, so the tooltip sits below the arrow and the side cursor.
            System.Windows.Controls.ToolTipService.SetPlacement(this, System.Windows.Controls.Primitives.PlacementMode.Relative);
            System.Windows.Controls.ToolTipService.SetPlacementTarget(this, this);
            System.Windows.Controls.ToolTipService.SetHorizontalOffset(this, RenderRect.Left + 5d);
            System.Windows.Controls.ToolTipService.SetVerticalOffset(this, RenderRect.Height + VisualDateSegment.Base.SideCursorSize + 5d);
            // The tooltip stays open for up to 30000 ms, which is 30 seconds.
            System.Windows.Controls.ToolTipService.SetShowDuration(this, 30000);
            // A non-null value lets the tooltip service open and raise OnToolTipOpening, where the
            // real content is supplied.
            ToolTip = "";
        }

    }

}
