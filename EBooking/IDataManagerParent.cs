/*
 * Combines the client cache, several login-info interfaces, the invoker cores and the global
 * configuration into one dependency for data managers. It adds connection details for the AIS, the
 * dentist database and the message service.
 */
namespace EBooking {
    public interface IDataManagerParent : EBooking.IClientCache, valvivex.lib.service.ILoginInfoClientSide, valvivex.lib.service.ILoginInfo, valvivex.lib.service.ILoginInfoGlobal, valvivex.lib.evrovio.IEvrovioInvokerCore2, valvivex.lib.evrovio.IEvrovioInvokerCore, valvivex.lib.evrovio.IGlobalApplicationConfiguration {
        System.Guid AisDbId { get; }
        string AisType { get; }
        string AisUrl { get; }
        object AlcatrazService { get; }
        string DentistConnectionString { get; }
        System.Nullable<System.Guid> DentistGuid_ZZ { get; }
        string EMessageUrl { get; set; }
        bool IsMissingComMsmHandle { get; }
    }
}
