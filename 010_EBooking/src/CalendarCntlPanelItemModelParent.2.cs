using CalendarCntlTypes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EBooking
{
    using valvivex.lib.service;

    using CalendarCntl.Contract;
    using CalendarCntl.Utils;

    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using Lib;

    using MainWindowModel;

    public interface IPatientSearchNoteConfig
    {
        /// <summary> Gets the types of Note search.</summary>
        Dictionary<NoteSearchType, string> SearchTypes { get; }

        /// <summary> Get or set search note filter. </summary>
        NoteSearchType UpdateFilterSearchType { get; set; }
    }

    /// <summary>
    /// This interface is used to acces Data from server.
    /// </summary>
    public interface IClientPermissionManager
    {
        /// <summary> Gets a value indicating whether the can load settings.</summary>
        bool CanLoadSettings { get; }

        /// <summary> Gets a value indicating whether this PlugInPlateClicEnable is enabled.</summary>
        bool IsPlugInPlateClicEnable { get; }

        /// <summary> Gets a value indicating whether this is Calendar creation enabled.</summary>
        bool IsCalenCreationEnable { get; }

        /// <summary> Gets a value indicating whether this is Calendar edition enabled.</summary>
        bool IsCalenEditionEnable { get; }

        bool IsUserEditionEnable { get; }
    }

    public interface IButtonExpanderModelParent: INotifyPropertyChanged
    {
        bool IsButtonExpanded { get; set; }

        bool IsFiltersModified { get; }
    }
}
