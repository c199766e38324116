/*
 * Gives the service function window the active calendars and the AisDbId Guid.
 */
namespace EBooking
{
    using cz.valvivex.com.EBooking;

    public interface IServiceFunctionMainWindowParent
    {
        #region Public Properties

        Calendar[] ActiveCalendars { get; }

        System.Guid AisDbId { get; }

        #endregion
    }
}
