/*
 * Read-only error record with description, message, function name and a DateTime timestamp, as
 * listed by IEservicesModel.EservicesErrors.
 */
namespace EBooking.EServices
{
    using System;

    public interface IEservicesError
    {
        #region Public Properties

        string Description { get; }

        string ErrorMessage { get; }

        string Function { get; }

        DateTime Timestamp { get; }

        #endregion
    }
}
