/*
 * Draws a calendar scroll button and forwards each press to the calendar's ScrollButtonClicked
 * with the button's Direction. A press on any button except Today fires once at once, then a
 * dispatcher timer repeats it after 400 ms and every 100 ms after that, and mouse capture routes
 * the button-up back here. Button-up, leaving the button or a call to StopClicking ends the
 * repetition. OnRender takes its colours from the calendar's Face by hover and press state and
 * centres a glyph or the Today caption.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalendarCntl
{
    /// <summary>
    /// Tlacitko na okraji kalendare: posun hodin, posun dni, dnesni den.
    /// Drzeni tlacitka (krome Today) opakuje kliknuti, StopClicking opakovani zastavi.
    /// </summary>
    internal class VisualScrollBtn : FrameworkElement
    {
        internal enum Type
        {
            Today,
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Created on the first repeating press and reused for later ones; its Tick handler
        /// switches to the fast interval.
        /// </summary>
        private DispatcherTimer _repeat;

        internal VisualScrollBtn(LayerScroll layer, Type type)
        {
            SnapsToDevicePixels = true;
            Layer = layer;
            Direction = type;
        }

        internal Type Direction { get; private set; }

        /// <summary>
        /// The calendar that owns the layer; it supplies colours and fonts and receives the clicks.
        /// </summary>
        private CalendarCntl Base => Layer.Base;

        private LayerScroll Layer { get; set; }

        /// <summary>
        /// Each step is guarded, so this can run when no press is active; the redraw brings back
        /// the normal colours.
        /// </summary>
        internal void StopClicking()
        {
            if (_repeat != null)
                _repeat.Stop();
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            InvalidateVisual();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            InvalidateVisual();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            StopClicking();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The first click fires at once; the timer only adds the repeats.
            Base.ScrollButtonClicked(Direction);
            if (Direction != Type.Today)
            {
                if (_repeat == null)
                {
                    _repeat = new DispatcherTimer(DispatcherPriority.Input);
                    _repeat.Tick += (s, a) =>
                    {
                        // The first tick comes after 400 ms and each later one 100 ms after the
                        // previous, e.g. holding for one second gives the immediate click plus
                        // ticks at 400, 500, …, 1000 ms, seven repeats.
                        _repeat.Interval = TimeSpan.FromMilliseconds(100);
                        Base.ScrollButtonClicked(Direction);
                    };
                }
                // Reset on every press because the previous hold left the fast interval in place.
                _repeat.Interval = TimeSpan.FromMilliseconds(400);
                _repeat.Start();
                // Capture makes the button-up arrive here, so StopClicking runs.
                CaptureMouse();
            }
            InvalidateVisual();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            StopClicking();
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var face = Base.Face;
            var rect = new Rect(new Point(), RenderSize);
            string back = face.ScrollBtnColor;
            string fore = face.ScrollBtnTextColor;
            if (IsMouseOver)
            {
                // The pressed colours use the global left-button state, and only while the pointer
                // is over the button.
                bool pressed = Mouse.LeftButton == MouseButtonState.Pressed;
                back = pressed ? face.ScrollBtnColor_pressed : face.ScrollBtnColor_pointed;
                fore = pressed ? face.ScrollBtnTextColor_pressed : face.ScrollBtnTextColor_pointed;
            }
            dc.DrawRectangle(DrawingEx.ToSolidBrush(back.Trim()), null, rect);

            string text;
            Typeface typeface = new Typeface("Webdings");
            // The glyph size is the shorter side, at least 1, e.g. a 20×14 button gives size 14.
            double size = Math.Max(Math.Min(rect.Width, rect.Height), 1);
            switch (Direction)
            {
                case Type.Left: text = "3"; break;
                case Type.Right: text = "4"; break;
                case Type.Up: text = "5"; break;
                case Type.Down: text = "6"; break;
                // The Today button draws a caption in the calendar's header font and size instead
                // of a glyph.
                default:
                    text = "Dnes";
                    typeface = Base.HeaderFont.Typeface;
                    size = Base.HeaderFont.Size;
                    break;
            }
            var fmt = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size,
                DrawingEx.ToSolidBrush(fore.Trim()), null, Base.TextFormattingMode);
            // A single line is clipped with an ellipsis to the button width; the floor of 1 keeps
            // the width positive before layout.
            fmt.MaxTextWidth = Math.Max(rect.Width, 1);
            fmt.MaxLineCount = 1;
            fmt.Trimming = TextTrimming.CharacterEllipsis;
            dc.DrawText(fmt, new Point((rect.Width - fmt.Width) / 2, (rect.Height - fmt.Height) / 2));
        }
    }
}
