/*
 * Event data holding a sequence of date segment descriptions, stored by reference exactly as the
 * constructor receives it.
 */
using CalendarCntl.Contract;
using System;
using System.Collections.Generic;

namespace CalendarCntl
{
    /// <summary>
    /// Event se segmenty aktuálního zobrazení
    /// </summary>
    public class ViewChangedEventArgs : EventArgs
    {
        public IEnumerable<IDateSegmentDescription> ViewDateSegments;
        public ViewChangedEventArgs(IEnumerable<IDateSegmentDescription> viewsegments)
        {
            ViewDateSegments = viewsegments;
        }
    }
}
