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
using EbookingContract.Filtering;
using EbookingContract.Notifications;
using EbookingContract.Paging;

using MSQL;


using CalendarCntlTypes;

using VALVIVEX.Tools.Utils;

using cz.valvivex.com;

using cz.valvivex.com.EBooking;
using MSQLsrvo;
using cz.valvivex.com.EBooking.Expressions;
using cz.valvivex.com.EBooking.ReferenceBooking.Exceptions;
using cz.valvivex.com.EBooking.Slots;
using cz.valvivex.com.ElectronicficialBoard.Data.Filters;
using cz.valvivex.com.ElectronicficialBoard.Data.Pagging;
using cz.valvivex.com.ElectronicficialBoard.Servicing.ClickDocV3;

using EBooking.Logs;
using EbookingContract.Filtering.Expressions;
using Newtonsoft.Json;

using Npgsql;
using EBooking.Utils;

namespace EBookingServer
{
    /// <summary>
    /// The data manager server.
    /// </summary>
    public partial class DataManagerServerRaw : IChangeLogAppointmentConfig, IDataManagerServerRaw
    {
    }
}
