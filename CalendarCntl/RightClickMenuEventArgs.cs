/*
 * Event data carrying a single Point, XY, given at construction.
 */
using System;
using System.Windows;

namespace CalendarCntl
{
    public class RightClickMenuEventArgs : EventArgs
    {
        public Point XY; 
        public RightClickMenuEventArgs(Point xy)
        {
            XY = xy;
        }        
    }
}
