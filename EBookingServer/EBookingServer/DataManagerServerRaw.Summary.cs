using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.ServiceModel;

using valvivex.lib.service;

using valvivex.servermanager;

using EBooking;
using EBooking.ClickDoc;

using EbookingContract;

using MSQL;


using CalendarCntlTypes;


using cz.valvivex.com;

using cz.valvivex.com.EBooking;

using Newtonsoft.Json;

using Npgsql;

namespace EBookingServer
{
    /// <summary>
    /// The data manager server.
    /// </summary>
    public partial class DataManagerServerRaw : IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
    }
}
