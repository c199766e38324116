// CxControls CxWindow.cs
//
// Prerequisites:
//
//  Std. prerequisites to be XAML control (StyleKeyNotNeeded, DefaultStyleKey).
//
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace CxControls
{
    // Window with animation
    public class CxWindow : Window
    {
        /// <summary>
        /// Holds the animation that OnActivated and OnClosing pass to OpenAnimation and
        /// CloseAnimation. The default is None, which matches no branch in Animation, so the window
        /// opens and closes without movement until a mode is set.
        /// </summary>
        public static readonly DependencyProperty AnimationModeProperty;        // registered DP

        /// <summary>
        /// Duration in milliseconds that Animation uses whenever its milisec argument is negative.
        /// The default is 500.
        /// </summary>
        public static readonly DependencyProperty AnimationTimeProperty;        // registered DP

        /// <summary>
        /// Bubbling routed event that OnIsReadyChanged raises with the new IsReady value, so
        /// ancestors and handlers of IsReadyChanged learn when the window finishes opening or
        /// starts closing.
        /// </summary>
        public static readonly RoutedEvent IsReadyEvent;                        // registered event

        /// <summary>
        /// Defaults to false. Only OpenAnimation and CloseAnimation change it through the private
        /// setter, and they use it as a guard so each animation runs once per open or close cycle.
        /// </summary>
        public static readonly DependencyProperty IsReadyProperty;              // registered DP


        /// <summary>
        /// Created on the first Expanding animation and then reused. It holds the scale first and
        /// the translation second, so the offset is applied after scaling and is not itself scaled.
        /// </summary>
        private TransformGroup _animtransform;                                  // transform group for animation
        private ScaleTransform _scaletransform;                                 // transform - scaling
        /// <summary>
        /// The window's first rectangle relative to the monitor bounds, saved on the first
        /// Expanding animation. After that run the window is stretched over the whole monitor, so
        /// recomputing it later would yield the monitor rectangle instead of the real content area.
        /// </summary>
        private Rect? _startRect;
        private TranslateTransform _translatetrasform;                          // transform - translation


        // Registration of properties and events
        static CxWindow()
        {
            // All properties and the routed event are registered once here, before any instance
            // exists, because the static fields above are readonly.
            AnimationModeProperty = DependencyProperty.Register("AnimationMode", typeof(AnimationMode), typeof(CxDialogWnd),
                new FrameworkPropertyMetadata(AnimationMode.None, FrameworkPropertyMetadataOptions.None, OnAnimationModeChanged));
            AnimationTimeProperty = DependencyProperty.Register("AnimationTime", typeof(int), typeof(CxDialogWnd),
                new FrameworkPropertyMetadata(500, FrameworkPropertyMetadataOptions.None, OnAnimationTimeChanged));
            IsReadyEvent = EventManager.RegisterRoutedEvent("IsReady", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CxWindow));
            IsReadyProperty = DependencyProperty.Register("IsReady", typeof(bool), typeof(CxWindow),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsReadyChanged));
            // Points the default style lookup at a style keyed by the CxWindow type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CxWindow), new FrameworkPropertyMetadata(typeof(CxWindow)));
        }


        // Window - animation mode (open/close)
        [Category("Extension")]
        public AnimationMode AnimationMode
        {
            get
            {
                return (AnimationMode)GetValue(AnimationModeProperty);
            }

            set
            {
                SetValue(AnimationModeProperty, value);
            }
        }


        // Window - animation time in miliseconds
        [Category("Extension")]
        public int AnimationTime
        {
            get
            {
                return (int)GetValue(AnimationTimeProperty);
            }

            set
            {
                SetValue(AnimationTimeProperty, value);
            }
        }


        // Host window is already to show
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsReady
        {
            get
            {
                return (bool)GetValue(IsReadyProperty);
            }

            private set
            {
                SetValue(IsReadyProperty, value);
            }
        }


        // Close content with animation mode
        public void CloseAnimation(AnimationMode mode, int milisec = -1)
        {
            // Clears IsReady before animating, so content found by FindContent learns it is
            // closing while the animation is still visible. The call blocks until the animation
            // finishes. Passing -1 for milisec means AnimationTime is used.
            if (IsReady)
            {
                IsReady = false;
                Animation(mode, true, milisec);
            }
        }


        // Open content with animation mode
        public void OpenAnimation(AnimationMode mode, int milisec = -1)
        {
            // Runs the animation to completion first and only then sets IsReady. Content is
            // therefore told it is ready once the window has reached its final place.
            if (!IsReady)
            {
                Animation(mode, false, milisec);
                IsReady = true;
            }
        }


        // Event - IsReady has changed
        public event RoutedEventHandler IsReadyChanged { add { AddHandler(IsReadyEvent, value); } remove { RemoveHandler(IsReadyEvent, value); } }


        /// <summary>
        /// Activation happens many times, but the IsReady guard in OpenAnimation limits animation
        /// to the first activation after creation or after a close.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            OpenAnimation(AnimationMode);
        }


        /// <summary>
        /// The close animation runs before the base handler raises Closing. If a handler cancels
        /// the close, IsReady is already false, so the next activation runs the open animation
        /// again.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            CloseAnimation(AnimationMode);
            base.OnClosing(e);
        }


        // Find content in visual tree
        static private CxContent FindContent(DependencyObject parent)
        {
            // The search is breadth-first on one level and then depth-first. Direct children are
            // checked before any descendants, and deeper levels are searched child by child. The
            // first match wins, and a leaf returns null.
            int n = VisualTreeHelper.GetChildrenCount(parent);

            if (n == 0)
            {
                return null;
            }

            for (int i = 0; i < n; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is CxContent)
                {
                    return (CxContent)child;
                }
            }

            // Only reached when no direct child is a CxContent. Each child's subtree is searched
            // in order.
            for (int i = 0; i < n; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                child = FindContent(child);

                if (child != null)
                {
                    return (CxContent)child;
                }
            }

            return null;
        }


        // Change event - AnimationMode
        static private void OnAnimationModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CxDialogWnd wnd = (CxDialogWnd)d;
        }


        // Change event - AnimationTime
        static private void OnAnimationTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CxDialogWnd wnd = (CxDialogWnd)d;
        }


        // Change event -IsReady
        static private void OnIsReadyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CxWindow wnd = (CxWindow)d;

            if (e.OldValue != e.NewValue)
            {
                // Passes the new value to the first CxContent in the visual tree, if there is one,
                // and then raises the routed event whether or not content was found.
                CxContent content = FindContent(wnd);

                if (content != null)
                {
                    content.IsReady = (bool)e.NewValue;
                }

                wnd.RaiseEvent(new IsReadyChangedEventArgs(CxWindow.IsReadyEvent, (bool)e.NewValue));
            }
        }


        // Animation for Open/close event
        private void Animation(AnimationMode mode, bool reverse, int milisec = -1)
        {
            // A negative value selects AnimationTime. Zero is allowed: AnimationTimer then gets
            // zero frames and delivers a single tick with progress 1.0, which jumps straight to
            // the end state.
            if (milisec < 0)
            {
                milisec = AnimationTime;
            }

            Duration m_dur = new Duration(TimeSpan.FromMilliseconds(milisec));

            // The start rectangle places the window one full width to the left of the monitor's
            // left edge, so it starts fully off that monitor. The end rectangle is the current
            // position. Reverse swaps the two so the window slides back out. Only Left and Top
            // change.
            if (mode == AnimationMode.SlideFromLeft)
            {
                Monitor scr = Monitor.FindCurrentMonitor(new Point(this.Left, this.Top));
                Rect from = new Rect(scr.Bounds.Left - ActualWidth, Top, this.ActualWidth, this.ActualHeight); ;
                Rect to = new Rect(Left, Top, ActualWidth, ActualHeight);
                AnimationTimer anim;

                if (reverse)
                {
                    anim = new AnimationTimer(this, to, from, milisec);
                }
                else
                {
                    anim = new AnimationTimer(this, from, to, milisec);
                }

                anim.Animation += anim_Position;
                anim.StartAndWaitForComplete();
                return;
            }

            // Starts with the window's left edge at the monitor's right edge, just outside the
            // visible area.
            if (mode == AnimationMode.SlideFromRight)
            {
                Monitor scr = Monitor.FindCurrentMonitor(new Point(this.Left, this.Top));
                Rect from = new Rect(scr.Bounds.Right, Top, this.ActualWidth, this.ActualHeight); ;
                Rect to = new Rect(Left, Top, ActualWidth, ActualHeight);
                AnimationTimer anim;

                if (reverse)
                {
                    anim = new AnimationTimer(this, to, from, milisec);
                }
                else
                {
                    anim = new AnimationTimer(this, from, to, milisec);
                }

                anim.Animation += anim_Position;
                anim.StartAndWaitForComplete();
                return;
            }

            // Starts with the window's top edge at the monitor's bottom, keeping the current Left.
            if (mode == AnimationMode.SlideFromBottom)
            {
                Monitor scr = Monitor.FindCurrentMonitor(new Point(this.Left, this.Top));
                Rect from = new Rect(Left, scr.Bounds.Bottom, this.ActualWidth, this.ActualHeight); ;
                Rect to = new Rect(Left, Top, ActualWidth, ActualHeight);
                AnimationTimer anim;

                if (reverse)
                {
                    anim = new AnimationTimer(this, to, from, milisec);
                }
                else
                {
                    anim = new AnimationTimer(this, from, to, milisec);
                }

                anim.Animation += anim_Position;
                anim.StartAndWaitForComplete();
                return;
            }

            if (mode == AnimationMode.SlideFromBottom)
            {
                Monitor scr = Monitor.FindCurrentMonitor(new Point(this.Left, this.Top));
                Rect from = new Rect(Left, scr.Bounds.Top - ActualHeight, this.ActualWidth, this.ActualHeight); ;
                Rect to = new Rect(Left, Top, ActualWidth, ActualHeight);
                AnimationTimer anim;

                if (reverse)
                {
                    anim = new AnimationTimer(this, to, from, milisec);
                }
                else
                {
                    anim = new AnimationTimer(this, from, to, milisec);
                }

                anim.Animation += anim_Position;
                anim.StartAndWaitForComplete();
                return;
            }

            // Fade and allSlow share one opacity animation. Opening goes from 0.5 to 1.0 and
            // closing from 1.0 to 0.5, so the window is never fully transparent. At progress 0.5
            // the opacity is 0.75.
            if (mode == AnimationMode.Fade || mode == AnimationMode.allSlow)
            {
                AnimationTimer anim;

                if (reverse)
                {
                    anim = new AnimationTimer(this, 1.0d, 0.5d, milisec);
                }
                else
                {
                    anim = new AnimationTimer(this, 0.5d, 1.0d, milisec);
                }

                anim.Animation += anim_Fade;
                anim.StartAndWaitForComplete();
                return;
            }

            if (mode == AnimationMode.Expanding)
            {
                Point parkingcenter;
                Monitor scr = Monitor.FindCurrentMonitor(new Point(this.Left, this.Top));
                Rect workarea = scr.Bounds;
                // Converts the window position into coordinates relative to the monitor's bounds,
                // because the translation transform works inside a window that will cover the
                // whole monitor.
                Rect from = new Rect(Left - workarea.Left, Top - workarea.Top, this.Width, this.Height);

                if (!_startRect.HasValue)
                {
                    _startRect = from;
                }
                from = _startRect.Value;

                // A parking target is used only while it is connected to a presentation source,
                // because PointToScreen needs one. Otherwise the point is half the width and
                // height of the primary work area.
                if (this is CxDialogWnd)
                {
                    CxDialogWnd dlg = (CxDialogWnd)this;
                    if (dlg.ParkingTarget != null && PresentationSource.FromVisual(dlg.ParkingTarget) != null)
                    {
                        FrameworkElement el = dlg.ParkingTarget;
                        parkingcenter = new Point(el.ActualWidth / 2, el.ActualHeight / 2);
                        parkingcenter = el.PointToScreen(parkingcenter);
                    }
                    else
                    {
                        parkingcenter = new Point(SystemParameters.WorkArea.Width / 2, SystemParameters.WorkArea.Height / 2);
                    }
                }
                else
                {
                    parkingcenter = new Point(SystemParameters.WorkArea.Width / 2, SystemParameters.WorkArea.Height / 2);
                }

                // prepare transformation - if not exist
                if (_animtransform == null)
                {
                    _scaletransform = new ScaleTransform();
                    _translatetrasform = new TranslateTransform();
                    _animtransform = new TransformGroup();
                    _animtransform.Children.Add(_scaletransform);
                    _animtransform.Children.Add(_translatetrasform);
                }

                // fix transformation - if not exist
                if (RenderTransform != _animtransform)
                {
                    RenderTransform = _animtransform;
                    _scaletransform.ScaleX = 0.0d;
                    _scaletransform.ScaleY = 0.0d;
                    _translatetrasform.X = Left - workarea.Left;
                    _translatetrasform.Y = Top - workarea.Top;
                    SizeToContent = SizeToContent.Manual;
                    Left = workarea.Left;
                    Top = workarea.Top;
                    Width = workarea.Width;
                    Height = workarea.Height;
                }

                // A 1x1 rectangle at the parking point. Here closing goes from the window
                // rectangle to this point and opening goes from the point to the window, which is
                // the reverse of the slide branches.
                Rect to = new Rect(parkingcenter.X - workarea.Left, parkingcenter.Y - workarea.Top, 1, 1);
                AnimationTimer anim;

                if (reverse)
                {
                    anim = new AnimationTimer(this, from, to, milisec);
                }
                else
                {
                    anim = new AnimationTimer(this, to, from, milisec);
                }

                anim.Animation += anim_Expand;
                anim.StartAndWaitForComplete();
                return;
            }
        }

        // Do expanding animation
        private void anim_Expand(object sender, CxWindow.AnimationTimerEventArgs e)
        {
            // Scale uses only the direction of the size change, not the real sizes. Opening goes
            // from the 1x1 point to the larger window, so scale equals progress, for example 0.25
            // at progress 0.25. Closing shrinks, so scale is 1 minus progress. The translation
            // moves linearly between the two top-left corners.
            Rect from = (Rect)e.From;
            Rect to = (Rect)e.To;
            double fromx = e.Progress;
            double fromy = e.Progress;

            if (to.Width < from.Width)
            {
                fromx = 1.0f - fromx;
            }

            if (to.Height < from.Height)
            {
                fromy = 1.0f - fromy;
            }

            _scaletransform.ScaleX = fromx;
            _scaletransform.ScaleY = fromy;
            _translatetrasform.X = from.Left + ((to.Left - from.Left) * e.Progress);
            _translatetrasform.Y = from.Top + ((to.Top - from.Top) * e.Progress);
        }


        // Do fade - opacity animation 
        private void anim_Fade(object sender, CxWindow.AnimationTimerEventArgs e)
        {
            // Linear interpolation. From and To must be boxed doubles.
            double progr = e.Progress;
            this.Opacity = ((double)e.From) + ((((double)e.To) - ((double)e.From)) * progr);
        }


        // Do position animation
        private void anim_Position(object sender, CxWindow.AnimationTimerEventArgs e)
        {
            // Linear interpolation of Left and Top. For example, with from.Left -800, to.Left 100
            // and progress 0.5, Left is -800 - (-900 * 0.5) = -350.
            Rect from = (Rect)e.From;
            Rect to = (Rect)e.To;
            Left = from.Left - ((from.Left - to.Left) * e.Progress);
            Top = from.Top - ((from.Top - to.Top) * e.Progress);
        }


        // Do scaling animation
        private void anim_Scale(object sender, CxWindow.AnimationTimerEventArgs e)
        {
            // Same scale rule as anim_Expand, but with no translation.
            Rect from = (Rect)e.From;
            Rect to = (Rect)e.To;
            double fromx = e.Progress;
            double fromy = e.Progress;

            if (to.Width < from.Width)
            {
                fromx = 1.0d - fromx;
            }

            if (to.Height < from.Height)
            {
                fromy = 1.0d - fromy;
            }

            _scaletransform.ScaleX = fromx;
            _scaletransform.ScaleY = fromy;
        }


        // Do size animation
        private void anim_Size(object sender, CxWindow.AnimationTimerEventArgs e)
        {
            // Linear interpolation of Width and Height between the two rectangles.
            Rect from = (Rect)e.From;
            Rect to = (Rect)e.To;
            Width = from.Width - ((from.Width - to.Width) * e.Progress);
            Height = from.Height - ((from.Height - to.Height) * e.Progress);
        }


        // Simple animation timer
        internal class AnimationTimer : DependencyObject
        {
            /// <summary>
            /// _frame counts delivered ticks. _frames is the index of the last tick, which gets
            /// progress 1.0. _tag, _from and _to are passed unchanged to every handler.
            /// </summary>
            private int _frame;
            private int _frames;
            private object _from;
            private object _tag;
            private DispatcherTimer _timer;
            private Object _to;


            // Constructor for object creation
            public AnimationTimer(object tag, object from, object to, double msec = 500, DispatcherPriority priority = DispatcherPriority.Send, int rate = 60)
            {
                _tag = tag;
                _from = from;
                _to = to;
                double mlsec = 1000 / rate;
                _frames = (int)(msec / mlsec);
                _frame = 0;

                if (_timer == null)
                {
                    _timer = new System.Windows.Threading.DispatcherTimer(priority);
                }

                _timer.Interval = TimeSpan.FromMilliseconds(mlsec);
                _timer.Tick += _timer_Tick;
            }


            // Animation
            public event EventHandler<AnimationTimerEventArgs> Animation;


            // Is animetion active
            public bool IsActive
            {
                // Turns false once _timer_Tick stops the timer after the last frame, or after Stop
                // is called.
                get
                {
                    if (_timer.IsEnabled)
                    {
                        return true;
                    }

                    return false;
                }
            }


            // Animation delegate
            public delegate void OnAnimation(object from, object to, double progress);


            // Start animation imediately
            public void Start()
            {
                _timer.IsEnabled = true;
            }


            // Start animation and wait until it is complete
            public void StartAndWaitForComplete()
            {
                // Blocks the caller but keeps the dispatcher working. Each pass synchronously
                // invokes an empty delegate at Loaded priority, which lets queued work, including
                // the timer ticks, run. The loop ends when the timer stops or the dispatcher shuts
                // down.
                Start();

                while (true)
                {
                    if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
                    {
                        break;
                    }

                    if (!IsActive)
                    {
                        _timer.IsEnabled = false;
                        break;
                    }

                    // closing event revolver
                    Dispatcher.Invoke(DispatcherPriority.Loaded, new ThreadStart(delegate { }));
                }
            }


            // Stop animation
            public void Stop()
            {
                _timer.IsEnabled = false;
            }


            // Internal event - Timer event
            private void _timer_Tick(object sender, EventArgs e)
            {
                // do animation
                if (Animation != null)
                {
                    // With zero frames there is nothing to divide, so the only tick reports the
                    // final state.
                    double progr = 1.0;

                    if (_frames > 0)
                    {
                        // Progress runs from 0/_frames to _frames/_frames. With 31 frames that is
                        // 0, 1/31, up to exactly 1.0.
                        progr = (double)_frame / _frames;
                    }

                    // Only progress changes between ticks. The tag, from and to objects are the
                    // ones given to the constructor.
                    Animation(this, new AnimationTimerEventArgs(_tag, _from, _to, progr));
                }

                // next frame
                _frame++;

                // Stops only after the tick whose progress was 1.0, so handlers always see the end
                // state.
                if (_frame > _frames)
                {
                    _timer.Stop();
                }
            }
        }

        // Animation form - from and to values
        internal class AnimationTimerEventArgs : EventArgs
        {
            /// <summary>
            /// Each handler casts From and To to the type it expects: Rect for the position,
            /// expand, scale and size handlers, and double for fade. Pairing a handler with values
            /// of another type throws InvalidCastException.
            /// </summary>
            public Object From;
            public Object To;
            /// <summary>
            /// Fraction of the animation completed, from 0.0 to 1.0.
            /// </summary>
            public double Progress;
            public Object Tag;


            public AnimationTimerEventArgs(object tag, object from, object to, double progress)
            {
                Tag = tag;
                From = from;
                To = to;
                Progress = progress;
            }
        }
    }
}
