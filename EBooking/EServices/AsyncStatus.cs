/*
 * Status values with fixed numbers, from Init at zero to Commited at four.
 */
namespace EBooking.EServices
{
    public enum AsyncStatus
    {
        Init = 0,
        Pending = 1,
        Done = 2,
        Error = 3,
        Commited = 4,
    }
}
