/*
 * Adapts a server login, a DataManagerSuperior and an inner DataManagerServerImpl to
 * IEMessageManagerServerParent. Calendar and config reads go to the inner manager, and patient and
 * user reads go to the superior. The file also adds a DistinctBy LINQ extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valvivex.lib;
using valvivex.lib.service;
using valvivex.servermanager;
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.eMessage;
using EbookingContract;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	internal class SmsToolboxParent : IEMessageManagerServerParent
	{
		DataManagerSuperior dataManagerSuperior;
		IDictionary<int, Patient> patients = new Dictionary<int, Patient>();
		DataManagerServerImpl inner;
		ILoginInfoServerSide2 loginInfo;
		private List<User> users;

		public SmsToolboxParent(ILoginInfoServerSide2 loginInfo, DataManagerSuperior g2ConnectorAdaptor, DataManagerServerImpl inner)
		{
			this.loginInfo = loginInfo;
			dataManagerSuperior = g2ConnectorAdaptor;
			this.inner = inner;
		}
		public Guid AisDbId
		{
			get
			{
				return loginInfo.AisDbId;
			}
		}

		public int AisUserId
		{
			get
			{
				return loginInfo.AisUserId;
			}
		}

		public IEMessageManagerConfig EMessageManagerConfig
		{
			get
			{
				// A new ConfigWrapper is built on every read. The user id is formatted with the
				// invariant culture so the string does not depend on the thread culture.
				return new ConfigWrapper(inner.GetConfig(loginInfo.AisDbId, loginInfo.AisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture), loginInfo.CompName), loginInfo.AisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture), loginInfo.CompName);
			}
		}

		public Calendar GetCalendarById(Guid id)
		{
			return inner.GetCalendar(id);
		}

		public Calendar[] GetAllCalendars()
		{
			return inner.GetCalendars();
		}

		public Patient[] GetPatientInfoByFullIds(string[] fullPatientIds)
		{
			// Nulls and duplicate ids are dropped before the single batch call; for example {"5",
			// null, "5", "7"} becomes {"5", "7"}.
			var distinctPatids = fullPatientIds
				.Where(patid => patid != null)
				.Distinct().ToArray();
			return dataManagerSuperior.GetPatientsInfo(distinctPatids);
		}

		public List<User> GetUsers(int aisUserId, string compName)
		{
			// The user list is fetched once per instance and then reused. The aisUserId and
			// compName arguments are ignored, so every caller gets the same cached list.
			if (users == null)
			{
				users = dataManagerSuperior.GetUsers().ToList();
			}
			return users;
		}

		private Patient GetPatientInfoByFullId(string fullPatientId)
		{
			Patient plainPatient = null;
			int patId;
			if (int.TryParse(fullPatientId, out patId) && !patients.TryGetValue(patId, out plainPatient))
			{
				plainPatient = dataManagerSuperior.GetPatientInfo(patId.ToString());
				if (plainPatient != null)
				{
					patients.Add(patId, plainPatient);
				}
			}

			return plainPatient;
		}

	}

	public static class LinqExtensions
	{
		/// <summary>
		/// Lazily yields the first element for each key, in source order, and skips later elements
		/// whose key was already seen. Keys are compared with the key type's default equality.
		/// </summary>
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>
			(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			HashSet<TKey> seenKeys = new HashSet<TKey>();
			foreach (TSource element in source)
			{
				if (seenKeys.Add(keySelector(element)))
					yield return element;
			}
		}
	}
}
