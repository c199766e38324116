/*
 * Helper logic for the booking data manager: building the XML that starts a session with the
 * patient information system, resolving user redirection chains, week and date formatting, loading
 * calendars and calendar groups from the server, enriching appointments with full patient records,
 * and sending calendar edits to the server only when something changed. Most helpers write entry
 * lines marked + and exit lines marked - to the trace when the class switch is on. The wait-list
 * observable is the one asynchronous path. It chains a calendar fetch, an appointment fetch and
 * daily-queue generation, and it does nothing until it is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Linq;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Data;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using ebc = cz.valvivex.com.EBooking;
using EbookingContract;
using cz.valvivex.com.EBooking;
using EBooking.eMessage;

namespace EBooking
{
	public partial class DataManager : ICalendarsManagement,
		IClientPermissionManager,
		IPatientSummaryDataManager,
		IPatientSearchDataManager,
		IImplementationFormModelDataManager,
		IClickDocDataManager,
		EServices.IEservicesServer,
        IPatientNoteModelDataManager,
        IPatientNoteFormModelDataManager,
		IEsSummaryDataManager,
		ISummaryEmbededDataManager,
		IAppointmentEmbededDataManager,
		IAppointmentEventsDataManager,
		ICategoryTypesDataManager,
		IHolidayDefinitionDataManager,
		IWorkingHoursDataManager,
		EBooking.WorkingHours.IMigrationModelDatamanager,
		IActivePatientAppSummaryDataManager,
		ICursorLabelControlDataManager,
		Import.IImportModelDataManager,
		IPrintDataManager,
		IDayNoteModelDataManager, 
		IDayNoteFormModelDataManager,
		IWHExceptionsModelDataManager,
		IAvatarsModelDataManager,
		EBooking.G2Contract.IPrehledTerminuPacientaBuilderParent,
		IDisposable,
		EBooking.WorkingHours.IWHMainModelDataManager,
		EBooking.WorkingHours.IWorkingHoursModelDataManager,
		EBooking.WorkingHours.IActivityModelDataManager,
		EBooking.WorkingHours.IEsUsersModelDatamanager,
		EBooking.WorkingHours.IClickDocCalsModelDatamanager,
		EBooking.IServerVersion,
		EBooking.IPermissionManagerWrapperAisInfo,
		EBooking.EServices.IHolidayServer,
		EBooking.IServiceFunctionsDataManager,
		EBooking.EServices.IEservicesModelCoreParent,
		EBooking.eMessage.IEMessageManagerParent,
		EBooking.eMessage.IEMessageManagerServerParent,
		EBooking.ICalendarsGroupsManagement
	{
		#region tracing
		/// <summary>
		/// Trace switch named after the lower-cased class name, with a default value of "1", so it
		/// is enabled unless configuration sets it otherwise; every trace call in these helpers
		/// checks it.
		/// </summary>
		static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DataManager).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DataManager).ToString(), "1");
		#endregion

		#region Initialization

		/// <summary>
		/// Builds a stand-alone InitializeDoc element. It contains AisDbid, a deep import of the
		/// manifest, NetType only for PCDOKTOR, and then ServerName and ServerPort, in that order.
		/// </summary>
		private static XmlElement GenerateInitializeElement(string aisDbId, XmlElement manifest, string aisType, string aisUrl, string serverName, string serverPort, bool isMissingComMsmHandle)
		{
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GenerateInitializeElement|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			XmlElement result = null;

			XmlDocument initializeDoc = new XmlDocument();
			// With no resolver, the document never fetches external entities or DTDs.
			initializeDoc.XmlResolver = null;
			initializeDoc.AppendChild(initializeDoc.CreateElement("InitializeDoc"));
			initializeDoc.DocumentElement.AppendChild(initializeDoc.CreateElement("AisDbid")).InnerText = aisDbId;
			// ImportNode is required because manifest belongs to another XmlDocument and cannot be
			// appended directly.
			initializeDoc.DocumentElement.AppendChild(initializeDoc.ImportNode(manifest, true));
			if (aisType == "PCDOKTOR")
			{
				string pcDoktorNetType;
				if (aisUrl.StartsWith("cache://"))
				{
					pcDoktorNetType = "1";
				}
				else if (aisUrl.StartsWith("dcom://"))
				{
					if (isMissingComMsmHandle)
					{
						pcDoktorNetType = "0";
					}
					else
					{
						pcDoktorNetType = "2";
					}
				}
				else
				{
					throw new ArgumentException(String.Format("url {0} není podporováno", aisUrl));
				}
				initializeDoc.DocumentElement.AppendChild(initializeDoc.CreateElement("NetType")).InnerText = pcDoktorNetType;
			}
			initializeDoc.DocumentElement.AppendChild(initializeDoc.CreateElement("ServerName")).InnerText = serverName;
			initializeDoc.DocumentElement.AppendChild(initializeDoc.CreateElement("ServerPort")).InnerText = serverPort;
			result = initializeDoc.DocumentElement;
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GenerateInitializeElement|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), (result != null ? result.OuterXml : String.Empty)));
			return result;
		}
		#endregion
		
		#region Logic

		#region Reduction of XmlFiles

		/// <summary>
		/// Recursively rebuilds the tree using local names only, so later queries can match
		/// elements and attributes without namespaces.
		/// </summary>
		private static XElement RemoveAllNamespaces(XElement xmlDocument)
		{
			// Leaf branch: copies the text value and each attribute under its local name.
			if (!xmlDocument.HasElements)
			{
				XElement xElement = new XElement(xmlDocument.Name.LocalName);
				xElement.Value = xmlDocument.Value;

				foreach (XAttribute attribute in xmlDocument.Attributes())
					xElement.Add(new XAttribute(attribute.Name.LocalName, attribute.Value));

				return xElement;
			}
			// Element branch: drops namespace declarations, keeps other attributes by local name
			// and recurses into child elements; text mixed in alongside the children is not
			// carried over.
			return new XElement(xmlDocument.Name.LocalName, xmlDocument.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)), xmlDocument.Elements().Select(el => RemoveAllNamespaces(el)));
		}
		#endregion

		#region Redirected users

		/// <summary>
		/// Vezme přihlášeného uživatele ve formě jeho aisId.
		/// Osvědčí, jestli je nalezen mezi uživateli serveru.
		/// Pokud je v nalezen, podívá se, jestli aktuální stav 
		/// indikuje pouhou redirekci na jiného uživatele, 
		/// pokud ano, aktualizuje aisId, na ID aktuálního uživatelského účtu.
		/// </summary>
		/// <param name="aisId">RW, aisId uzivatele, ev. aisId skutecneho redirected uzivatele</param>
		/// <param name="users">seznam uzivatelu z DB</param>
		/// <returns>True pokud byly provedeny nejake zmeny</returns>
		private static bool TryUpdateRedirectedAisId(ref int aisId, List<cz.valvivex.com.EBooking.User> users)
		{
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+TryUpdateRedirectedAisId|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisId));

			bool hasChanged = false;

			// The ref parameter cannot be captured by the lambda, so the value is copied into a
			// local first.
			int requestedAisId = aisId;
			cz.valvivex.com.EBooking.User u = users.FirstOrDefault(user => (user.AisId == requestedAisId));
			if ((u != null) && !string.IsNullOrWhiteSpace(u.RedirectedTo))
			{
				// The redirect target is split on underscores and the second part is parsed as the
				// new id, so a value such as abc_42 yields 42. If that part is not an integer,
				// aisId stays unchanged and false is returned.
				string[] redirectedToParts = u.RedirectedTo.Split(new char[] { '_' });
				int newId;
				if(int.TryParse(redirectedToParts[1], out newId))
				{
					Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|TryUpdateRedirectedAisId - REDIRECTED USER|{1}|{2}->{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisId, newId));
					aisId = newId;
					hasChanged = true;
				}
			}
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-TryUpdateRedirectedAisId|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisId, hasChanged));
			return hasChanged;
		}

		#endregion

		#region Date time

		/// <summary>
		/// Vraci prvni den (pondeli) v tydnu
		/// </summary>
		/// <param name="date">Datum, pro ktere chci najit prvni den v tydnu</param>
		/// <returns>Datum prvniho dne v tydnu, ve kterem je date</returns>
		private DateTime beginOfWeek(DateTime date)
		{
			// DayOfWeek runs from Sunday=0 to Saturday=6. Sunday is remapped to 7 so weeks start
			// on Monday. Wednesday (3) becomes 2 and steps back two days, and Sunday becomes 6 and
			// steps back six days. The time of day is preserved.
			int dayOfWeek = (int)date.DayOfWeek;
			if (dayOfWeek == 0)
			{ // 0 = nedele
				dayOfWeek = 7;
			}
			dayOfWeek--;
			date = date.AddDays(-dayOfWeek);
			return date;

		}

		/// <summary>
		/// Date is truncated to midnight so segments for the same day compare equal whatever the
		/// time.
		/// </summary>
		private DateSegmentDescription createDateSegment(DateTime date, Calendar calen)
		{
			return new DateSegmentDescription
			{
				CalendarId = calen.Id,
				CalendarName = calen.Name,
				CalendarShortName = calen.ShortName,
				Date = date.Date
			};
		}

		/// <summary>
		/// DB vyzaduje datum ve formatu YYYY-MM-DD 00:00:00.
		/// </summary>
		private string dateToDbFormat(DateTime date)
		{
			// Day and month are padded to two digits by hand, so day 5 and month 3 become 05 and
			// 03; the time part is always the literal midnight.
			string day = date.Day.ToString();
			string month = date.Month.ToString();
			string year = date.Year.ToString();

			if (day.Length == 1)
				day = "0" + day;

			if (month.Length == 1)
				month = "0" + month;

			return year + "-" + month + "-" + day + " 00:00:00";
		}
		#endregion

		#region Common Logic
		/// <summary>
		/// Lazy pipeline. Defer issues a fresh asynchronous GetCalendars call for each
		/// subscription, and Retry(3) allows at most three attempts in all. Each failure stage is
		/// turned into an empty sequence, so the subscriber then just sees completion with no
		/// element. It also emits nothing when no calendar matches zamid.
		/// </summary>
		private IObservable<XmlElement> GenerateObservableForWaitList(int zamid, DateTime date)
		{
			var obs1 = Observable.Defer(() => 
				Observable.FromAsyncPattern<ebc.Calendar[]>(((ebc.IDataManagerServerAsync)Server).BeginGetCalendars, ((ebc.IDataManagerServerAsync)Server).EndGetCalendars)()
			)
			.Retry(3)
			.Catch((Exception ex) =>
			{
				Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|GenerateObservableForWaitList - WAITLIST GETCALENDARS FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
				return Observable.Empty<ebc.Calendar[]>();
			})
			.Select((Calendar[] calens) =>
			{
				return new
				{
					Calens = calens,
					Calen = GetCalendarByAisId(zamid)
				};
			})
			.Where((calInfo) =>
			{
				return calInfo.Calen != null;
			})
			.SelectMany(calInfo =>
			{
				// Appointments are requested for the single calendar belonging to zamid on the
				// given date; the full calendar list is carried along for queue generation.
				return GetAppointmentsObservable(new DateSegmentRef[] { new DateSegmentRef { CalendarId = calInfo.Calen.Id, Date = date } })
				.Catch((Exception ex) =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|GenerateObservableForWaitList - WAITLIST GETAPPOINTMENTS FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
					return Observable.Empty<cz.valvivex.com.EBooking.AppointmentCli[]>();
				})
				.Select(appointments =>
				{
					return new
					{
						Appointments = appointments,
						CalInfo = calInfo
					};
				});
			})
			.Select(res =>
			{
				DailyPatientQueue daily = new DailyPatientQueue();
				// The queue XML is built from that one segment, its appointments and all
				// calendars; only its root element is emitted.
				return GenerateDailyPatientQueue(new DateSegmentRef[] { new DateSegmentRef { CalendarId = res.CalInfo.Calen.Id, Date = date } }, res.Appointments, res.CalInfo.Calens, null, null).DocumentElement;
			});

			return obs1;
		}

		/// <summary>
		/// Logika načtení kalendáře dle Id
		/// </summary>
		private cz.valvivex.com.EBooking.Calendar GetCalendarByIdLogic(Guid id)
		{
			// Returns the first calendar with a matching id, or null when none matches.
			return Calendars.Where(x => x.Id == id).FirstOrDefault();
		}

		/// <summary>
		/// Vrací seznam všech dostupných kalendářů.
		/// </summary>
		/// <returns>Seznam kalendářů seřazený podle zkratky</returns>
		private List<ebc.Calendar> getCalendars()
		{
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+getCalendars|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			List<ebc.Calendar> result = new List<Calendar>(server.GetCalendars());

			// Sorted by ShortName with String.Compare, which is culture-sensitive and places null
			// short names first.
			result.Sort((x, y) => String.Compare(x.ShortName, y.ShortName));
			return result;
		}

		/// <summary>
		/// Loads all calendars groups.
		/// </summary>
		/// <returns>List of CalendarsGroup</returns>
		private List<ebc.CalendarsGroup> getCalendarsGroups()
		{
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+getCalendarsGroups|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			List<ebc.CalendarsGroup> result = new List<CalendarsGroup>();

            result = server.GetCalendarsGroups().ToList();

			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-getCalendarsGroups|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			return result;
		}

		private void loadContactsForApps (List<AppointmentCli> result)
		{
			// Reassigning the parameter only drops nulls locally. The appointment objects
			// themselves are changed in place, so the caller sees the new patient lists.
			result = result.Where(x => x != null).ToList();
			// Collects distinct patient ids from every appointment, skipping null patients, null
			// ids and ids that do not parse to a nonzero integer; when none remain, no patient
			// lookup is made.
			int[] patientsIds = (
				from app in result
				from pat in app.Patients ?? Enumerable.Empty<Patient>()
				where pat != null
				select pat.PatientAisId
				into pacid
				where pacid != null
				select pacid into pid
				select
				Int32.TryParse(pid, out int x) ? x : 0 into pid
				where pid != 0
				select pid
			).Distinct().ToArray();
			if (patientsIds.Length > 0)
			{
				Patient[] patientsInfo = GetPatientsInfo(patientsIds);
				foreach (AppointmentCli app in result)
				{
					if (app.Patients != null && app.Patients.Count > 0)
					{
						List<Patient> patients = new List<Patient>();
						foreach (Patient currentPatient in app.Patients)
						{
							int patId = 0;
							Int32.TryParse(currentPatient.PatientAisId, out patId);
							// Matching uses the parsed number turned back to text, so an id "007"
							// finds the record with id "7". Patients without a returned record
							// keep their original object, so list length and order are preserved.
							Patient patientInfo = patientsInfo.Where(x => x.PatientAisId == patId.ToString()).FirstOrDefault();
							if (patientInfo != null)
							{
								patients.Add(patientInfo);
							}
							else
							{
								patients.Add(currentPatient);
							}
						}
						app.Patients = patients;
					}
				}
			}
		}

        private int LookupRealRedirectedUserAisId(int aisId)
        {
			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+LookupRealRedirectedUserAisId|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisId));
			
			int usedAisId = aisId;
			
			List<cz.valvivex.com.EBooking.User> users = GetUsers();
			
			// Follows redirects until one fails or an id repeats. For a cycle 1→2→1, the set
			// starts as {1}, 2 is added, then adding 1 fails, and the loop stops returning 1.
			HashSet<int> visitedAisIds = new HashSet<int> { aisId };
			while (TryUpdateRedirectedAisId(ref usedAisId, users) && visitedAisIds.Add(usedAisId));

			Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-LookupRealRedirectedUserAisId|{1}|{2}->{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisId, usedAisId));
			return usedAisId;
		}

		/// <summary>
		/// Logic for updating calendar
		/// </summary>
		/// <param name="calen">calen for updation</param>
		/// <param name="origCalen">Original details about calen. If null there is needed to update server.</param>
		private void setCalendarLogic(ebc.Calendar calen, ebc.Calendar origCalen)
		{
			// The server is called only when there is no original or one of the listed fields
			// differs. Changes to fields outside this list alone never reach the server.
			if ((origCalen == null) || (
				calen.Abbrev != origCalen.Abbrev ||
				calen.Canceled != origCalen.Canceled ||
                calen.EServicesActive != origCalen.EServicesActive ||
                calen.ResourceType != origCalen.ResourceType ||
				calen.Id != origCalen.Id ||
				calen.Name != origCalen.Name ||
				calen.OwnerAisId != origCalen.OwnerAisId ||
				calen.OwnerType != origCalen.OwnerType ||
				calen.ShortName != origCalen.ShortName ||
				calen.ContactPhone != origCalen.ContactPhone ||
				calen.SmsTemplateId != origCalen.SmsTemplateId
			))
			{
				// The current user id and machine name are sent along with both versions of the
				// calendar.
				server.SetCalendar(calen, origCalen, aisUserId, Environment.MachineName);
			}
		}
		#endregion
		#endregion
	}
}
