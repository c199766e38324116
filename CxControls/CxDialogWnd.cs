using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CxControls
{
    /// <summary>
    /// Modal dialog window for a content control: Show(owner) returns when the window is closed,
    /// and the caller reads Result (set by _QuitMyWnd of the content). ParkingMode places the window,
    /// QuitMode says whether Escape or a click outside/inside closes it.
    /// </summary>
    public class CxDialogWnd : CxWindow
    {
        /// <summary>
        /// the dialog a control is shown in (inherited down the content's tree)
        /// </summary>
        public static readonly DependencyProperty MyDialogProperty = DependencyProperty.RegisterAttached("MyDialog", typeof(CxDialogWnd), typeof(CxDialogWnd),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private bool _closing;

        public CxDialogWnd()
        {
            SetValue(MyDialogProperty, this);
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Closing += (s, e) => _closing = true;
        }

        public ParkingMode ParkingMode { get; set; }

        /// <summary>
        /// the control the dialog was opened for
        /// </summary>
        public FrameworkElement ParkingTarget { get; private set; }

        public QuitMode QuitMode { get; set; }

        public object Result { get; set; }

        public bool? ResultExtended { get; set; }

        /// <summary>
        /// show as modal dialog over the owner's window; returns when closed
        /// </summary>
        public void Show(FrameworkElement owner)
        {
            ParkingTarget = owner;
            Window ownerWnd = owner != null ? owner as Window ?? owner._MyWindow() : null;
            if (ownerWnd == null && Application.Current != null && Application.Current.MainWindow != this)
                ownerWnd = Application.Current.MainWindow;
            if (ownerWnd != null && ownerWnd.IsLoaded)
                Owner = ownerWnd;
            if (ParkingMode == ParkingMode.None && double.IsNaN(Left))
                WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            if (ParkingMode != ParkingMode.None)
                Loaded += (s, e) => Park();

            if ((QuitMode & QuitMode.ClickOut) != QuitMode.ClickOut)
            {
                ShowDialog();
                return;
            }
            // a click outside must reach the other windows, so no ShowDialog: wait in a nested frame
            DispatcherFrame frame = new DispatcherFrame();
            Closed += (s, e) => frame.Continue = false;
            base.Show();
            Dispatcher.PushFrame(frame);
            if (Owner != null) Owner.Activate();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if ((QuitMode & QuitMode.ClickOut) == QuitMode.ClickOut && IsOwnedWindowActive() == false)
                Quit();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape && (QuitMode & QuitMode.Escape) == QuitMode.Escape)
            {
                e.Handled = true;
                Quit();
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if ((QuitMode & QuitMode.ClickIn) == QuitMode.ClickIn
                || ((QuitMode & QuitMode.ByMouseRightClick) == QuitMode.ByMouseRightClick && e.ChangedButton == MouseButton.Right))
                Quit();
        }

        // a window opened from the dialog (e.g. a picker) takes the activation without closing the dialog
        private bool IsOwnedWindowActive()
        {
            foreach (Window w in OwnedWindows)
                if (w.IsActive || w.IsVisible) return true;
            return false;
        }

        private void Quit()
        {
            if (_closing) return;
            _closing = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Close));
        }

        // place the window by ParkingMode once its size is known, kept inside the monitor's working area
        private void Park()
        {
            Monitor mon = ParkingTarget != null ? ParkingTarget.MyMonitor() : Monitor.FindCurrentMonitor(new Point(Left, Top));
            Rect area = mon.WorkingArea;
            double w = ActualWidth, h = ActualHeight;
            double x, y;
            if ((ParkingMode == ParkingMode.TargetBottom || ParkingMode == ParkingMode.PointRightBottom || ParkingMode == ParkingMode.LeftTop)
                && ParkingTarget != null && PresentationSource.FromVisual(ParkingTarget) != null)
            {
                Point tl = Monitor.PointToScaledPoint(ParkingTarget.PointToScreen(new Point(0, 0)));
                Point br = Monitor.PointToScaledPoint(ParkingTarget.PointToScreen(new Point(ParkingTarget.ActualWidth, ParkingTarget.ActualHeight)));
                x = ParkingMode == ParkingMode.PointRightBottom ? br.X - w : tl.X;
                y = br.Y;
                if (y + h > area.Bottom) y = tl.Y - h; // no room below: above the target
                if (ParkingMode == ParkingMode.LeftTop)
                {
                    x = tl.X - w;
                    y = tl.Y;
                }
            }
            else
            {
                x = area.Left + (area.Width - w) / 2;
                y = area.Top + (area.Height - h) / 2;
            }
            Left = Math.Max(area.Left, Math.Min(x, area.Right - w));
            Top = Math.Max(area.Top, Math.Min(y, area.Bottom - h));
        }
    }
}
