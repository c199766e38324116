/*
 * Acts like a ScrollViewer except that the OnMouseWheel override skips the base call. The wheel
 * therefore does not scroll it, and the event stays unhandled and bubbles to its ancestors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.UserControls
{
    public class NoWheelScrollViewer : ScrollViewer
    {
        public NoWheelScrollViewer()
        {
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // nope
        }
    }
}
