/*
 * Contracts for invoking a named G2 function with JSON input and getting a JObject back, with a
 * disposable factory that builds such an invoker for each database.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EBooking
{
    public interface IG2Interface : IDisposable
    {
        JObject Invoke(string g2Func, JContainer inputJson);
    }

    public interface IG2Interface2 : IG2Interface
    {
        string AisType { get; }
    }

    public interface IG2ConnectorFactory : IDisposable
    {
        IG2Interface2 CreateG2Interface(valvivex.lib.IDatabaseAisInfo db);
    }
}
