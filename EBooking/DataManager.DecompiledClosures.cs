using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EBooking
{
	public partial class DataManager : ICalendarsManagement, IClientPermissionManager, IPatientSummaryDataManager, IPatientSearchDataManager, IImplementationFormModelDataManager, IServerVersion, IClickDocDataManager, IEsSummaryDataManager, ISummaryEmbededDataManager, IAppointmentEmbededDataManager, IAppointmentEventsDataManager, ICategoryTypesDataManager, IHolidayDefinitionDataManager, IWorkingHoursDataManager, ICursorLabelControlDataManager, IActivePatientAppSummaryDataManager, IDisposable, EServices.IEservicesServer, EServices.IHolidayServer, EServices.IEservicesModelCoreParent, IPermissionManagerWrapperAisInfo, eMessage.IEMessageManagerParent, eMessage.IEMessageManagerServerParent, IDayNoteModelDataManager, IDayNoteFormModelDataManager, IPatientNoteModelDataManager, IPatientNoteFormModelDataManager, IServiceFunctionsDataManager, IPrintDataManager, IWHExceptionsModelDataManager, WorkingHours.IWHMainModelDataManager, WorkingHours.IWorkingHoursModelDataManager, WorkingHours.IActivityModelDataManager, WorkingHours.IEsUsersModelDatamanager, WorkingHours.IClickDocCalsModelDatamanager, G2Contract.IPrehledTerminuPacientaBuilderParent, IAvatarsModelDataManager, WorkingHours.IMigrationModelDatamanager, Import.IImportModelDataManager, ICalendarsGroupsManagement
	{
		// Decompiler closure fragments (fx, gd, hc) referring to members and generic types (ao, an, aq, ar) that exist nowhere: kept out of the build.
#if DATAMANAGER_DECOMPILED_CLOSURES
		private sealed partial class fx
		{
			internal IObservable<cz.valvivex.com.EBooking.TimeSegment[]> bhp()
			{
				return Observable.FromAsyncPattern<cz.valvivex.com.EBooking.DateSegmentRef[], cz.valvivex.com.EBooking.TimeSegment[]>(bho.server.BeginGetWorkingHours, bho.server.EndGetWorkingHours).Invoke(rqCalenSegments.NotCachedSegments);
			}

			internal cz.valvivex.com.EBooking.TimeSegment[] bhq(cz.valvivex.com.EBooking.TimeSegment[] timeSegmentsFromServer)
			{
				Dictionary<cz.valvivex.com.EBooking.DateSegmentRef, cz.valvivex.com.EBooking.TimeSegment[]> dictionary = timeSegmentsFromServer.GroupBy((cz.valvivex.com.EBooking.TimeSegment a) => new cz.valvivex.com.EBooking.DateSegmentRef(a.CalendarId, a.Date)).ToDictionary((IGrouping<cz.valvivex.com.EBooking.DateSegmentRef, cz.valvivex.com.EBooking.TimeSegment> g) => g.Key, (IGrouping<cz.valvivex.com.EBooking.DateSegmentRef, cz.valvivex.com.EBooking.TimeSegment> g) => g.ToArray());
				Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|timeSegmentsFromServerByRef.Keys|{DateTime.Now:o}|{string.Join("$", dictionary.Keys)}");
				cz.valvivex.com.EBooking.DateSegmentRef[] notCachedSegments = rqCalenSegments.NotCachedSegments;
				foreach (cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef in notCachedSegments)
				{
					cz.valvivex.com.EBooking.TimeSegment[] value;
					if (!dictionary.TryGetValue(dateSegmentRef, out value))
					{
						value = new cz.valvivex.com.EBooking.TimeSegment[0];
					}
					bho.Cache.SetTimeSegmentsForDateSegmentRef(dateSegmentRef, new EBooking.TimeSegmentsForDateSegmentRef(value));
				}
				return rqCalenSegments.CachedTimeSegments.Union(timeSegmentsFromServer).ToArray();
			}
		}

		private sealed class gd
		{
			public ao<an<cz.valvivex.com.EBooking.GlobalActivityDef, IEnumerable<cz.valvivex.com.EBooking.UserActivityDef>>, cz.valvivex.com.EBooking.UserActivityDef> bhx;

			public gd()
			{
			}

			internal bool bhy(Guid actID)
			{
				return actID == bhx.ue().globalAct.ID;
			}
		}

		private sealed class hc
		{
			public aq<cz.valvivex.com.EBooking.Calendar[], cz.valvivex.com.EBooking.Calendar> calInfo;

			public hc()
			{
			}

			internal ar<aq<cz.valvivex.com.EBooking.Calendar[], cz.valvivex.com.EBooking.Calendar>, cz.valvivex.com.EBooking.AppointmentCli[]> bkn(cz.valvivex.com.EBooking.AppointmentCli[] apps)
			{
				return new ar<aq<cz.valvivex.com.EBooking.Calendar[], cz.valvivex.com.EBooking.Calendar>, cz.valvivex.com.EBooking.AppointmentCli[]>(calInfo, apps);
			}
		}
#endif

		public delegate void ActivePatientChangedCallback(cz.valvivex.com.EBooking.Patient oldActivePatient, cz.valvivex.com.EBooking.Patient newActivePatient);
	}
}
