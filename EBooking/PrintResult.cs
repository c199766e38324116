/*
 * Three print results with implicit numbers: Close 0, Sms 1, Email 2.
 */
namespace EBooking
{
    public enum PrintResult
    {
        #region Constants

        Close,

        Sms,

        Email

        #endregion
    }
}
