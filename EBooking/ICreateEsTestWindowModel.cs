/*
 * Factory that returns a model for the ES tester window.
 */
namespace EBooking {
    public interface ICreateEsTestWindowModel {
        EsTester.EsTestWindowModel CreateEsTesterModel();
    }
}
