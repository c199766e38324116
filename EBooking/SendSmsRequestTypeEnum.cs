/*
 * SMS send request kinds: by appointment ids zero, by date one.
 */
namespace EBooking
{
    public enum SendSmsRequestTypeEnum
    {
        SendSmsByAppIds,
        SendSmsByDate,
    }
}
