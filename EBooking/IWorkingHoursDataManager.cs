/*
 * Working hours data access under IClientPermissionManager: definitions for a weekday, calendar
 * and date, optionally valid only, and saving a new list passed with the original list.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    using cz.valvivex.com.EBooking;

    public interface IWorkingHoursDataManager : IClientPermissionManager
    {
        /// <summary>
        /// Gets the working hours defs.
        /// </summary>
        List<TimeSegmentDef> GetWorkingHoursDefs(DayOfWeek day, Guid calenId, DateTime date, Boolean validOnly);
        void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs);
    }
}
