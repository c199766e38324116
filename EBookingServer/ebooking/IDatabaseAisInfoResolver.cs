/*
 * Resolves the IDatabaseAisInfo for a given database id.
 */
using valvivex.lib;
using System;

namespace EBooking
{
    public interface IDatabaseAisInfoResolver
    {
        IDatabaseAisInfo GetDatabaseAisInfoByDbId(Guid dbId);
    }
}
