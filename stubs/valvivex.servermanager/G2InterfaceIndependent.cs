// Stand-in for the vendor's ixberen "independent" G2 interface: a G2 connection handed on without the EBooking interface types.
using System;
using EBooking;
using Newtonsoft.Json.Linq;
using valvivex.lib;

namespace ixberen
{
    public interface IG2InterfaceIndependent : IDisposable
    {
        string AisType { get; }
        JObject Invoke(string g2Func, JContainer inputJson);
    }

    public interface IG2ConnectorIndependentFactory
    {
        IG2InterfaceIndependent Create(IDatabaseAisInfo db);
    }

    public class G2InterfaceIndependentWrapper : IG2InterfaceIndependent
    {
        private readonly IG2Interface2 inner;

        public G2InterfaceIndependentWrapper(IG2Interface2 inner)
        {
            this.inner = inner;
        }

        public string AisType => inner.AisType;

        public JObject Invoke(string g2Func, JContainer inputJson) => inner.Invoke(g2Func, inputJson);

        public void Dispose() => inner.Dispose();
    }
}
