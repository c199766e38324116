/*
 * Lets a borderless window be moved and resized: the window's thin edge elements are named after the edge
 * or corner they stand for (left, right, top, bottom, topLeft, bottomRight, ...); over them the matching
 * resize cursor is shown, and pressing the mouse there starts the system's sizing loop for that edge.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EBooking
{
    public class WindowResizer
    {
        /// <summary>
        /// WM_SYSCOMMAND with SC_SIZE starts the system's interactive sizing of the window; the
        /// value added to SC_SIZE picks the edge or corner being dragged.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        /// <summary>
        /// Member names must match the edge elements' names, which are parsed case-insensitively;
        /// the values 1 to 8 are added to SC_SIZE and follow the Win32 WMSZ edge codes, so
        /// reordering them would size the wrong edge.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private readonly Window window;

        public WindowResizer(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// A sender that is not named after an edge or corner leaves the cursor unchanged.
        /// </summary>
        public void displayResizeCursor(object sender)
        {
            ResizeDirection? direction = directionOf(sender);
            if (!direction.HasValue) return;
            switch (direction.Value)
            {
                case ResizeDirection.Left:
                case ResizeDirection.Right:
                    window.Cursor = Cursors.SizeWE;
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.Bottom:
                    window.Cursor = Cursors.SizeNS;
                    break;
                case ResizeDirection.TopLeft:
                case ResizeDirection.BottomRight:
                    window.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeDirection.TopRight:
                case ResizeDirection.BottomLeft:
                    window.Cursor = Cursors.SizeNESW;
                    break;
            }
        }

        public void resetCursor()
        {
            // While the left button is down a drag or resize is still running, so the resize
            // cursor is kept until it is released.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                window.Cursor = Cursors.Arrow;
            }
        }

        public void dragWindow()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws an InvalidOperationException when the left button is not
                // pressed, hence the check.
                window.DragMove();
            }
        }

        public void resizeWindow(object sender)
        {
            ResizeDirection? direction = directionOf(sender);
            if (!direction.HasValue) return;
            // Sets the matching cursor before sizing starts.
            displayResizeCursor(sender);
            var hwnd = new WindowInteropHelper(window).Handle;
            // For an element named "bottomRight" the wParam is 0xF000 + 8 = 0xF008, sizing from
            // the bottom-right corner.
            SendMessage(hwnd, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)direction.Value), IntPtr.Zero);
        }

        private static ResizeDirection? directionOf(object sender)
        {
            // A sender that is not a FrameworkElement, or has no name, yields no direction.
            string name = (sender as FrameworkElement)?.Name;
            if (string.IsNullOrEmpty(name)) return null;
            return Enum.TryParse(name, true, out ResizeDirection direction) ? direction : (ResizeDirection?)null;
        }
    }
}
