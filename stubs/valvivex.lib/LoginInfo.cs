// Stand-in for the vendor's valvivex.lib login-info interfaces: who calls (practice database, user, client), as the server reads it
// from the X-VALVIVEX-* headers and the client sends it. Only the members this product calls.
using System;

namespace valvivex.lib.service
{
    public interface ILoginInfo
    {
        Guid AisDbId { get; }
        int AisUserId { get; }
        string AisAuthUserId { get; }
        string CompName { get; }
        string ClientId { get; }
        string G2ExtendedInfo { get; }
    }

    public interface ILoginInfoServerSide : ILoginInfo, valvivex.lib.evrovio.IEvrovioInvokerCore2
    {
        string ClientVer { get; }
        string ConnectionId { get; }
        string SOAPAction { get; }
    }

    public interface ILoginInfoServerSide2 : ILoginInfoServerSide
    {
    }
}

namespace valvivex.lib.evrovio
{
    public interface IEvrovioInvokerCore2
    {
        string AisType { get; }
        string AisUrl { get; }
    }
}
