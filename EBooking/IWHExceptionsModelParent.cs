/*
 * Two contracts for working hours exceptions: the model parent supplies the e-services model,
 * active calendars, categories and calendar synchronization, and the data manager reads, saves and
 * deletes WHExceptionDef records and lists planning sources.
 */
namespace EBooking
{
    using System.Collections.Generic;

    using cz.valvivex.com.EBooking;

    using EBooking.EServices;

    public interface IWHExceptionsModelParent
    {
        #region Public Properties

        IEservicesModel Eservices { get; }

        Calendar[] ActiveCalendars { get; }

        #endregion

        #region Public Methods and Operators

        List<Category> GetCategories();

        void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage);

        #endregion
    }
    public interface IWHExceptionsModelDataManager
    {
        #region Public Methods and Operators

        void DeleteWHException(WHExceptionDef wHExceptionDef);
       

        PlanningSource[] GetPlanningSources();

        /// <summary>
        /// Takes a cut-off date, a count and a source Guid.
        /// </summary>
        WHExceptionDef[] GetWHExceptions(System.DateTime startBeforeDate, int count, System.Guid sourceID);
        void SetWHException(WHExceptionDef whexception);

        #endregion
    }
}
