/*
 * Gives a working hours model the top selected calendar and its data manager.
 */
namespace EBooking
{
    using cz.valvivex.com.EBooking;

    /// <summary>
    /// Requires IWorkingHoursDataManager
    /// </summary>
    public interface IWorkingHoursModelParent
    {
        #region Public Properties

        Calendar TopSelectedCalendar { get; }


        IWorkingHoursDataManager WorkingHoursDataManager { get; }

        #endregion
    }
}
