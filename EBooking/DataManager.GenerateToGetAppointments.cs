/*
 * Builds a printable daily patient queue and otherwise forwards calls to `server`, turning server
 * `Appointment` objects into `AppointmentCli` objects through App2AppCli or AppToAppCli with a
 * config. Several methods write a "+" trace line on entry and a "-" line on exit, with timestamps,
 * when ssIntf.Enabled is set. User lookups read Cache first and fall back to the server, and they
 * revoke cached calendars when usersHash reports that the user set changed. The observable
 * variants wrap Begin/End server pairs in Rx, and the protocol method picks its data path from
 * ServerVersion.
 */
using CalendarCntl;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EBooking.eMessage;
using EBooking.Import;
using EBooking.WorkingHours;
using EbookingContract;
using EbookingContract.ESERVICES;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Reactive.Linq;
using Appointment = cz.valvivex.com.EBooking.Appointment;

namespace EBooking
{
    public partial class DataManager : ICalendarsManagement,
		IClientPermissionManager,
		IPatientSummaryDataManager,
		IPatientSearchDataManager, 
		IImplementationFormModelDataManager, 
		IServerVersion,
		IClickDocDataManager,
		IEsSummaryDataManager,
		ISummaryEmbededDataManager,
		IAppointmentEmbededDataManager,
		IAppointmentEventsDataManager,
		ICategoryTypesDataManager,
		IHolidayDefinitionDataManager,
		IWorkingHoursDataManager,
		ICursorLabelControlDataManager,
		IActivePatientAppSummaryDataManager,
		IDisposable,
		IEservicesServer,
		IHolidayServer,
		IEservicesModelCoreParent,
		IPermissionManagerWrapperAisInfo,
		IEMessageManagerParent,
		IEMessageManagerServerParent,
		IDayNoteModelDataManager,
		IDayNoteFormModelDataManager,
		IPatientNoteModelDataManager,
		IPatientNoteFormModelDataManager,
		IServiceFunctionsDataManager,
		IPrintDataManager,
		IWHExceptionsModelDataManager,
		IWHMainModelDataManager,
		IWorkingHoursModelDataManager,
		IActivityModelDataManager, IEsUsersModelDatamanager,
		IClickDocCalsModelDatamanager,
		G2Contract.IPrehledTerminuPacientaBuilderParent,
		IAvatarsModelDataManager,
		IMigrationModelDatamanager, IImportModelDataManager, ICalendarsGroupsManagement
	{
		/// <summary>
		/// Mutates the caller's array (labels and order) before building the printout. dateRef must
		/// hold at least one element, because First and Last throw on an empty sequence.
		/// </summary>
		public XmlDocument GenerateDailyPatientQueue(DateSegmentRef[] dateRef, AppointmentCli[] appointmentsArray, Calendar[] calendars, string header, string patientName)
		{
			// Only empty labels fall back to the activity text; a null label fails the comparison
			// and stays null.
			Array.ForEach(appointmentsArray, a => { if (a.Label == string.Empty) { a.Label = a.Activity; } });
			// Sorts in place by Date and then by BeginTime. For example, two appointments on the
			// same day at 9:00 and 8:30 end up with 8:30 first.
			Array.Sort(appointmentsArray, (x, y) =>
			{
				int r = x.Date.CompareTo(y.Date);
				if (r == 0)
				{
					r = x.BeginTime.CompareTo(y.BeginTime);
				}
				return r;
			});

			// Each presenter gets the ShortName of the first calendar whose Id matches, or "?"
			// when no calendar matches.
			AppointmentPrintPresenter[] ap = appointmentsArray
				.Select(item => new AppointmentPrintPresenter(
					AppCli2App(item), null, calendars.Where(x => x.Id == item.CalendarId).Count() > 0 ? calendars.Where(x => x.Id == item.CalendarId).First().ShortName : "?"
				))
				.ToArray()
			;

			DenniRozpis fl = new DenniRozpis();
			// The printed range comes from the first and last segment, so the segments are
			// expected to be in date order.
			fl.Datum = dateRef.First().Date;
			fl.DatumEnd = dateRef.Last().Date;
			fl.Appointments = AppCliToApp(appointmentsArray);

			// GroupBy keeps the source order inside each group, so the time sort above carries
			// into every day's list. The days themselves are then ordered ascending.
			fl.AppointmentsByDateCollection = ap
				.GroupBy(a => a.Date)
				.Select(g => new AppointmentsByDate
				{
					Datum = g.Key,
					DatumText = PrintToolbox.GetDateString(g.Key),
					Appointments = g.ToArray()
				})
				.OrderBy(b => b.Datum)
			.ToArray();

			fl.Header = header;
			fl.PatientName = patientName;

			// The name comes only from the first segment's calendar. If no calendar matches it,
			// CalendarName is left unset.
			foreach (Calendar e in calendars)
			{
				if (e.Id == dateRef.First().CalendarId)
				{
					fl.CalendarName = e.Name;
					break;
				}
			}

			System.Diagnostics.Trace.WriteLine(appointmentsArray);
			return DailyPatientQueue.DumpToStream(fl);
		}

		public List<Holiday> GenerateRemoteHolidays(string vxInstitutionId, int defPeriodYears)
		{
			return server.GenerateRemoteHolidays(vxInstitutionId, defPeriodYears);
		}

		/// <summary>
		/// Returns the requested global activities, merged with the user's own definitions when a
		/// user id is given.
		/// </summary>
		public Activity[] GetActivities(Guid[] activityIDs, string userid)
		{
			Activity[] actsArr = new Activity[0];
			// FirstOrDefault yields Guid.Empty when no requested ID matches, so Guid.Empty serves
			// as the "not requested" marker in this filter.
			GlobalActivityDef[] globalActsArr = GetGlobalActivities()
				.Where(globalAct => activityIDs.FirstOrDefault(actID => actID == globalAct.ID) != Guid.Empty)
				.ToArray()
			;
			if (string.IsNullOrEmpty(userid))
			{
				// Without a user, every activity carries a null user definition.
				actsArr = globalActsArr.Select(globalAct => new Activity(globalAct, null)).ToArray();
			}
			else
			{
				UserActivityDef[] userActsArr = GetUserActivities(userid);

				// Left outer join. A global activity with no user definition yields one Activity
				// with a null user. One with two matching user definitions yields two Activity
				// entries.
				actsArr = globalActsArr
					.GroupJoin(
						userActsArr,
						globalAct => globalAct.ID,
						userAct => userAct.GlobalActivityID,
						(globalAct, globUserActJoin) => new { globalAct, globUserActJoin })
					.SelectMany(
						a => a.globUserActJoin.DefaultIfEmpty(),
						(a, user) => new { a, user })
					.Select(a => new Activity(a.a.globalAct, a.user))
					.ToArray()
				;
			}

			return actsArr;
		}

		/// <summary>
		/// Returns every global activity with no user-specific data attached.
		/// </summary>
		public Activity[] GetActivities()
		{
			GlobalActivityDef[] globalActivitiesArray = GetGlobalActivities();
			Activity[] actsArr = globalActivitiesArray.Select(globalAct => new Activity(globalAct, null)).ToArray();

			return actsArr;
		}

		public cz.valvivex.com.EBooking.Calendar[] GetAllCalendars()
		{
			// The exit trace line adds the number of calendars returned.
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAllCalendars|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			Calendar[] calendars = server.GetAllCalendars();
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAllCalendars|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendars.Length));
			return calendars;
		}

		public FreeTimeBlock[] GetAllFreeTimeBlocks()
		{
			return FreeTimeBlock.GenerateFreeTimeBlocks();
		}

		public List<User> GetAllUsers()
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUsers|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			List<User> usersList = GetAllUsersDictionary().Values.ToList();
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUsers|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			return usersList;
		}

		/// <summary>
		/// Cache.GetAllUsers returning null is treated as "not loaded yet", which triggers a server
		/// fetch and cache fill.
		/// </summary>
		public IDictionary<int, User> GetAllUsersDictionary()
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAllUsersDictionary|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			IDictionary<int, User> usersDictionary = Cache.GetAllUsers();

			if (usersDictionary == null)
			{
				cz.valvivex.com.EBooking.User[] arr = server.GetAllUsers();
				// When the fetched users differ from the hashed set, cached calendars are revoked
				// before the new users are stored.
				if (usersHash.UsersChanged(arr, false))
				{
					Cache.RevokeCalendars();
				}

				Cache.SetAllUsers(arr);
				// Keyed by AisId; ToDictionary throws if two users share an AisId.
				usersDictionary = arr.ToDictionary(u => u.AisId);
			}

			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAllUsersDictionary|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), usersDictionary.Count));

			return usersDictionary;
		}

		public AppointmentCli GetAppointmentById(Guid appointmentId)
		{
			// Uses the initial login user id and the shared Config, not a caller-supplied config.
			return App2AppCli(server.GetAppointmentById(appointmentId, InitialAisUserId), Config);
		}
		
		public IObservable<List<object>> GetAppointmentProtocolDocument(Guid appguid)
		{
			IObservable<List<object>> ret; 
			// Version.CompareTo returning 0 or less means ServerVersion is at least 1.1.746.0.
			// Such servers return protocol documents directly; older servers only give raw events,
			// which are enriched here.
			if (new Version("1.1.746.0").CompareTo(ServerVersion) <= 0)
			{
				// Invoking the FromAsyncPattern function starts the request at once, while this
				// method runs, rather than on subscription.
				ret = Observable.FromAsyncPattern<Guid, EbookingContract.DocType, object[]>(
					server.BeginGetProtocolDocument,
					server.EndGetProtocolDocument)(appguid, DocType.eBooking_Appointment)
					.Select(x => x.ToList());
			}
			else
			{
				List<object> mergedList = new List<object>();
				GetEventsBySourceRequest req = new GetEventsBySourceRequest { SourceId = appguid, SourceType = "appointment" };
				// Fetches the appointment's events through the streamed invoke, using the
				// operation name as a string key.
				var AnyEventTypes = StreamedInvoke<GetEventsBySourceRequest, GetEventsBySourceResponse>(InitialAisUserId, StreamedInvokes.GetEventsBySource.ToString(), req);
				if (AnyEventTypes.events.Count() > 0)
				{
					List<EventData> events = new List<EventData>();
					// Events without a UserId keep their Author untouched. Events whose user is
					// not found get an empty author name.
					var users = GetUsers(InitialAisUserId, Environment.MachineName);
					foreach (var eventItem in AnyEventTypes.events)
					{
						if (eventItem.UserId.HasValue)
						{
							User author = users.FirstOrDefault(u => u.AisId == eventItem.UserId.Value);
							eventItem.Author = author != null ? author.Name : string.Empty;
						}
						// The time goes through its string form, so parsing depends on the current
						// culture's date format.
						eventItem.ProtocolDateTime = DateTime.Parse(eventItem.Time.ToString());
						eventItem.ShortText = EventConstants.GetEventDescription(eventItem.EventTypeId);
						// Event categories 1 and 2 map to the matching protocol types; any other
						// category maps to None.
						if (EventConstants.GetEventCategory(eventItem.EventTypeId) == EventConstants.EventCategory.Category_1)
						{
							eventItem.ProtocolType = ProtocolType.Category_1;
						}
						else if (EventConstants.GetEventCategory(eventItem.EventTypeId) == EventConstants.EventCategory.Category_2)
						{
							eventItem.ProtocolType = ProtocolType.Category_2;
						}
						else
						{
							eventItem.ProtocolType = ProtocolType.None;
						}
						events.Add(eventItem);
					}
					mergedList.AddRange(events);
				}

				// All work above has already run, and Return replays the finished list to each
				// subscriber.
				ret = Observable.Return(mergedList);
			}
			return ret;
		}

		/// <summary>
		/// Copies each segment into a concrete DateSegmentRef so the server receives an array in
		/// the caller's order. includeDeleted is passed through unchanged, null included.
		/// </summary>
		public List<AppointmentCli> GetAppointments(IEnumerable<IDateSegmentRef> dateSegments, IConfig config, bool? includeDeleted)
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			List<AppointmentCli> resList = new List<AppointmentCli>();
			Queue<DateSegmentRef> refQueue = new Queue<DateSegmentRef>();

			foreach (IDateSegmentRef e in dateSegments)
			{
				refQueue.Enqueue(new DateSegmentRef(e));
			}

			foreach (Appointment item in server.GetAppointments(refQueue.ToArray(), InitialAisUserId, includeDeleted))
			{
				resList.Add(App2AppCli(item, config));
			}

			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			return resList;
		}

		/// <summary>
		/// Returns raw server appointments without any client-side conversion.
		/// </summary>
		public Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps)
		{
			return Server.GetAppointmentsByLabel(labelFragment, calendars, onlyFutureApps);
		}

		public System.IObservable<AppointmentCli[]> GetAppointmentsByLabelObservable(string labelFragment, Guid[] calendars, bool onlyFutureApps)
		{
			// Defer makes each subscription issue its own server request. Nothing is sent until
			// something subscribes.
			var func = Observable.Defer(() =>
			{
				return Observable.FromAsyncPattern<string, Guid[], bool, Appointment[]>(new Func<string, Guid[], bool, AsyncCallback, object, IAsyncResult>(server.BeginGetAppointmentsByLabel), new Func<IAsyncResult, Appointment[]>(server.EndGetAppointmentsByLabel))(labelFragment, calendars, onlyFutureApps);
			});

			// Results are converted with the shared Config after the server call completes.
			IObservable<AppointmentCli[]> obs = func.Select(apps => AppToAppCli(apps, Config));
			return obs;
		}

		public AppointmentCli[] GetAppointmentsByXml(XmlElement xmlParam)
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByXml|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			var rsp = server.GetAppointmentsByXml(xmlParam, InitialAisUserId);
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByXml|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			return AppToAppCli(rsp, Config);
		}

		/// <summary>
		/// Sends the initial login user id with the XML query.
		/// </summary>
		public System.IObservable<AppointmentCli[]> GetAppointmentsByXmlAsync(XmlElement xmlParam)
		{
			var func = Observable.Defer(() =>
			{
				return Observable.FromAsyncPattern<XmlElement, int, Appointment[]>(new Func<XmlElement, int, AsyncCallback, object, IAsyncResult>(server.BeginGetAppointmentsByXml), new Func<IAsyncResult, Appointment[]>(server.EndGetAppointmentsByXml))(xmlParam, InitialAisUserId);
			});

			IObservable<AppointmentCli[]> obs = func.Select(apps => AppToAppCli(apps, Config));
			return obs;
		}

		/// <summary>
		/// Unlike the Async variant, this one sends loginInfo.AisUserId as the user id.
		/// </summary>
		public IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam)
		{
			var func = Observable.Defer(() =>
			{
				return Observable.FromAsyncPattern<XmlElement, int, Appointment[]>(new Func<XmlElement, int, AsyncCallback, object, IAsyncResult>(server.BeginGetAppointmentsByXml), new Func<IAsyncResult, Appointment[]>(server.EndGetAppointmentsByXml))(xmlParam, loginInfo.AisUserId);
			});

			IObservable<AppointmentCli[]> obs = func.Select(apps => AppToAppCli(apps, Config));
			return obs;
		}
	}
}
