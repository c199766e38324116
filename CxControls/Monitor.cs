using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace CxControls
{
    /// <summary>
    /// A display monitor; Bounds and WorkingArea are in device-independent units (as Window.Left/Top),
    /// points taken from PointToScreen are in device pixels and are scaled by Scale.
    /// </summary>
    public class Monitor
    {
        private readonly System.Windows.Forms.Screen _screen;

        private Monitor(System.Windows.Forms.Screen screen)
        {
            _screen = screen;
        }

        /// <summary>
        /// device pixels per device-independent unit (x in Width, y in Height)
        /// </summary>
        public static Size Scale
        {
            get
            {
                Visual v = Application.Current != null ? Application.Current.MainWindow : null;
                PresentationSource src = v != null ? PresentationSource.FromVisual(v) : null;
                if (src != null && src.CompositionTarget != null)
                {
                    Matrix m = src.CompositionTarget.TransformToDevice;
                    return new Size(m.M11, m.M22);
                }
                using (var g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
                    return new Size(g.DpiX / 96.0, g.DpiY / 96.0);
            }
        }

        public Rect Bounds
        {
            get { return ToScaledRect(_screen.Bounds); }
        }

        public Rect WorkingArea
        {
            get { return ToScaledRect(_screen.WorkingArea); }
        }

        /// <summary>
        /// screen point in device pixels -> device-independent units
        /// </summary>
        public static Point PointToScaledPoint(Point xy)
        {
            Size s = Scale;
            return new Point(xy.X / s.Width, xy.Y / s.Height);
        }

        /// <summary>
        /// monitor holding the point given in device-independent units
        /// </summary>
        public static Monitor FindCurrentMonitor(Point xy)
        {
            Size s = Scale;
            return new Monitor(System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)(xy.X * s.Width), (int)(xy.Y * s.Height))));
        }

        /// <summary>
        /// monitor showing the element (its window, else its centre), the primary one when it is not shown
        /// </summary>
        public static Monitor FindMyMonitor(FrameworkElement elm)
        {
            Window wnd = elm as Window ?? Window.GetWindow(elm);
            if (wnd != null)
            {
                var hwnd = new WindowInteropHelper(wnd).Handle;
                if (hwnd != System.IntPtr.Zero)
                    return new Monitor(System.Windows.Forms.Screen.FromHandle(hwnd));
            }
            if (PresentationSource.FromVisual(elm) != null)
            {
                Point c = elm.PointToScreen(new Point(elm.ActualWidth / 2, elm.ActualHeight / 2));
                return new Monitor(System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)c.X, (int)c.Y)));
            }
            return new Monitor(System.Windows.Forms.Screen.PrimaryScreen);
        }

        private static Rect ToScaledRect(System.Drawing.Rectangle r)
        {
            Size s = Scale;
            return new Rect(r.Left / s.Width, r.Top / s.Height, r.Width / s.Width, r.Height / s.Height);
        }
    }
}
