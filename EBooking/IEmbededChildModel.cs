/*
 * Callback invoked on a child model when it is registered.
 */
namespace EBooking {
    public interface IEmbededChildModel {
        void ChildModelRegistered();
    }
}
