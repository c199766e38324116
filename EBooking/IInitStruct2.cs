/*
 * Adds a read-only connection string to the writable initialization data.
 */
namespace EBooking {
    public interface IInitStruct2 : IInitStruct, IEmessageInitStruct {
        string ConnectionString { get; }
    }
}
