/*
 * Extends the open arguments with a string AuthUserId alongside the integer UserId.
 */
namespace EBooking {
    public interface IOpenStruct2 : IOpenStruct {
        string AuthUserId { get; set; }
    }
}
