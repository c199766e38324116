/*
 * Describes one synchronization operation: the dates it affects, its blacklist value, its Es
 * operation name, and JSON input built per institution uid.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EBooking.EServices
{
    public interface ISynchroParam
    {
        IEnumerable<DateTime> AffectedDates { get; }
        string BlacklistValue { get; }
        string EsOperationName { get; }
        JObject GenerateInputParameter(string vxInstitutionUid);
    }
}
