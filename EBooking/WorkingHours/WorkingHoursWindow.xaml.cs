/*
 * Hosts the working hours screen in a borderless window that draws its own title bar, edge
 * resizing and maximize toggle. A WorkingHoursMainModel in the DataContext can ask yes/no
 * questions and can veto closing. Edge rectangles route mouse events to a WindowResizer, and every
 * resize handler does nothing while the window is maximized. Maximizing removes the border and,
 * when the model asks for it, limits the size to the monitor's working area. The close button and
 * Escape both go through the model's IsReadyToClose.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cz.valvivex.com.EBooking;
using System.Diagnostics;
using CxControls;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for WorkingHoursWindow.xaml
    /// </summary>
    public partial class WorkingHoursWindow : Window
    {
        /// <summary>
        /// Named by the lowercased class name with "1" as its default value, so it is enabled
        /// unless the configuration sets it otherwise.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(WorkingHoursWindow).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(WorkingHoursWindow).ToString(), "1");
        
        /// <summary>
        /// Bound to this window in the constructor and shared by the cursor and resize handlers.
        /// </summary>
        private WindowResizer resizer;

        private enum ShowWindowCommands
        {
            /// <summary>
            /// Passed to Win32 ShowWindow, this value restores a minimized window.
            /// </summary>
            Restore = 9,
        }

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

        /// <summary>
        /// Set to true in Window_Closing, before it is known whether the close actually goes ahead.
        /// </summary>
        public bool IsClosed
        {
            get;
            set;
        }

        public WorkingHoursWindow()
        {
            InitializeComponent();
            resizer = new WindowResizer(this);


            this.DataContextChanged += (sender, e) =>
            {
                // Deferred so the new DataContext is read once the change has settled. Window caps
                // are applied first, then the question callback is installed.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    WorkingHoursMainModel wm = DataContext as WorkingHoursMainModel;
                    if (wm != null)
                    {
                        setupWindowState();
                        wm.QuestionMessageService = (caption, msg) =>
                            {
                                var selBut = (CxButton)this._ShowAsMessageBox(caption, msg, new CxButton[] { CxButton.Yes, CxButton.No}, CxMessageIcons.Question);
                                // Matching on SysName counts any button named Yes. A No choice, or
                                // a null result from a box closed without a choice, gives false.
                                return selBut != null && selBut.SysName == CxButton.Yes.SysName;
                            };
                    }
                }));
            };
        }

        public void UnminimizeIfNeeded()
        {
            // Only a minimized window is restored. The Win32 Restore command brings back the size
            // and state the window had before it was minimized.
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                var hwndSource = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                ShowWindow(hwndSource.Handle, ShowWindowCommands.Restore);
            }
        }

        #region Window Event Handlers
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(true);
        }

        /// <summary>
        /// The close button passes true and Escape passes false, leaving it to the model to decide
        /// what each may skip. Without a WorkingHoursMainModel, the window closes at once.
        /// </summary>
        private void CloseWindow(bool forceClose)
        {
            WorkingHoursMainModel wm = DataContext as WorkingHoursMainModel;
            if (wm != null)
            {
                if (wm.IsReadyToClose(forceClose))
                    Close();
            }
            else
                Close();
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                return;

            resizer.displayResizeCursor(sender);
        }

        private void Drag(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                return;

            resizer.dragWindow();
        }

        private void fullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            fullScreenButton_Click_logic();
        }

        private void fullScreenButton_Click_logic()
        {
            // Toggles between Normal and Maximized. In the Minimized state neither case matches,
            // so only setupWindowState runs.
            switch (WindowState)
            {
                case WindowState.Maximized:
                    this.WindowState = WindowState.Normal;
                    this.windowBorder.BorderThickness = new Thickness(2);
                    break;
                case WindowState.Normal:
                    // The caps are lifted before maximizing so earlier limits can't shrink the
                    // maximized window. setupWindowState may then narrow them again.
                    this.MaxWidth = int.MaxValue;
                    this.MaxHeight = int.MaxValue;
                    this.windowBorder.BorderThickness = new Thickness(0);
                    this.WindowState = WindowState.Maximized;
                    break;
            }

            setupWindowState();
        }

        private void minimazeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                return;

            resizer.resetCursor();
        }

        private void Resize(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                return;

            resizer.resizeWindow(sender);
        }
        private void setupWindowState()
        {
            var model = this.DataContext as WorkingHoursMainModel;
            // The caps apply only while maximized and only when FullScreenWithVisiblePanel is
            // true. A null or false value keeps the int.MaxValue limits set on maximizing.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                if (model != null && model.FullScreenWithVisiblePanel.HasValue)
                {
                    if (model.FullScreenWithVisiblePanel.Value)
                    {
                        var mm = this.MyMonitor();
                        if (mm != null)
                        {
                            Rect r = mm.WorkingArea;
                            this.MaxWidth = r.Width;
                            this.MaxHeight = r.Height;
                        }
                    }
                }
            }
        }
        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsClosed = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow(false);
                // Marked handled so the key press ends here after the close request.
                e.Handled = true;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The grip is hidden while maximized, matching the resize handlers, which do nothing
            // in that state.
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.resizeIcon.Visibility = System.Windows.Visibility.Hidden;
            else
                this.resizeIcon.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
