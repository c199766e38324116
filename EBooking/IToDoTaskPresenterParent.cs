/*
 * Owner of to-do task presenters that gives group labels for the current date and for future
 * satisfactory tasks, a calendar list, and a check taking an optional start, an optional end and
 * an id.
 */
using System.ComponentModel;
namespace EBooking
{
    using System;
    using System.Collections.Generic;

    using cz.valvivex.com.EBooking;

    public interface IToDoTaskPresenterParent : INotifyPropertyChanged
    {
        #region Public Properties

        String GroupLabelForActualDate
        {
            get;
        }

        String GroupLabelForFutureSatisfactoryTasks
        {
            get;
        }

        #endregion

        #region Public Methods and Operators

        List<Calendar> GetCalendars(bool activeOnly);

        bool IsFueatureSatisfactoryTask(DateTime? taskStart, DateTime? taskEnd, string id);

        #endregion
    }
}
