// Stand-in for the vendor's valvivex.lib description of a practice database in the EvroVio PostgreSQL cluster and the cluster's
// look-up interface. Only the members this product calls.
using System;
using System.Collections.Generic;

namespace valvivex.lib
{
    public interface IDatabaseAisInfo
    {
        string AisType { get; }
        Uri AisUrl { get; }
        Guid Dbid { get; }
    }

    public interface IDatabaseClusterManager
    {
        IDatabaseAisInfo GetDatabaseAisInfoByDbId(IEvroVioConfig serverConfig, Guid dbid);
        IEnumerable<IDatabaseAisInfo> GetDatabaseAisInfos(IEvroVioConfig serverConfig);
    }
}
