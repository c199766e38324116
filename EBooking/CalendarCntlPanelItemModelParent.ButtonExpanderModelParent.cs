/*
 * Parent contract that reports property changes, holds a settable button-expanded state and
 * exposes a read-only flag for modified filters.
 */
using CalendarCntlTypes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EBooking
{
    using valvivex.lib.service;

    using CalendarCntl.Contract;

    using cz.valvivex.com.EBooking;
    using EbookingContract;

    using static EBooking.MainWindowModel;

    public interface IButtonExpanderModelParent: INotifyPropertyChanged
    {
        bool IsButtonExpanded { get; set; }

        bool IsFiltersModified { get; }
    }
}
