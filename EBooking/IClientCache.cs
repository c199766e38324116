/*
 * Two server identity strings exposed to the client.
 */
namespace EBooking {
    public interface IClientCache {
        string ServerVersion { get; }
        string ServiceInstanceID { get; }
    }
}
