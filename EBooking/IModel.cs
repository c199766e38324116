/*
 * Initialises a model with a WPF Dispatcher, the object that runs work on its UI thread.
 */
namespace EBooking {
    public interface IModel {
        void Init(System.Windows.Threading.Dispatcher dispatcher);
    }
}
