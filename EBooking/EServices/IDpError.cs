/*
 * Read-only error details: context, message and module error code, all as strings.
 */
namespace EBooking.EServices
{
    public interface IDpError
    {
        #region Public Properties

        string ErrorContext { get; }

        string ErrorMessage { get; }

        string ModuleErrorCode { get; }

        #endregion
    }
}
