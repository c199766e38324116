/*
 * Maintains a cache of appointment hashes per date segment and finds which segments need
 * redrawing. ComputeHashForDateSegmentRef removes stale cache entries and groups appointments by
 * calendar and date into segment keys. It then stores a hash for each group and gives segments
 * without appointments the hash of an empty set. Optionally it also fills a dictionary with the
 * converted appointments. GetInvalidDSR compares the shown and the current appointments segment by
 * segment, and returns the segments whose counts, ids or field values differ. Tracing is governed
 * by a BooleanSwitch named after the class.
 */
namespace EBooking
{
	using CalendarCntl.Contract;
	using cz.valvivex.com.EBooking;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	public class CalendarInvalidator
	{
		/// <summary>
		/// The switch name is the lowercased class name. The default "1" enables tracing unless
		/// configuration overrides it.
		/// </summary>
		static readonly BooleanSwitch ssIntf = new BooleanSwitch(typeof(CalendarInvalidator).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(CalendarInvalidator), "1");

		public static void ComputeHashForDateSegmentRef(IDictionary<DateSegmentRef, String> cachedHashes, IDictionary<DateSegmentRef, AppointmentsForDateSegmentRef> appointmentsForDateSegmentRefs, IEnumerable<DateSegmentRef> refs, AppointmentCli[] appointments, DateSegmentRef[] requestedCalSegments)
		{
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+computeHashForDateSegmentRef|{DateTime.Now:o}");

			if (cachedHashes.Count > 0)
			{
				// Removes the cached keys that are no longer requested, together with every
				// segment in refs, since those are recomputed. ToArray is needed because the
				// dictionary cannot be changed while its Keys are being enumerated. Example: if
				// the cache holds {A,B,C}, the request is {A,B} and refs is {B}, then B and C are
				// removed.
				var forRemoves = cachedHashes.Keys.Except(requestedCalSegments).Union(refs).Distinct().ToArray();   // Sjednocení dvou množin - získáme zastaralé DSR
				Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+computeHashForDateSegmentRef.forRemoves.Length|{DateTime.Now:o}|{forRemoves.Length}");
				foreach (var dsr in forRemoves)
				{
					Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+computeHashForDateSegmentRef.removing|{DateTime.Now:o}|{dsr}");
					cachedHashes.Remove(dsr);
				}
			}

			if (appointmentsForDateSegmentRefs != null)
			{
				foreach (var dsr in refs)
				{
					// Each segment in refs gets an empty placeholder, which is replaced when the
					// segment has appointments. Add throws if a key is already present, so the
					// dictionary must not yet contain these segments.
					appointmentsForDateSegmentRefs.Add(dsr, new AppointmentsForDateSegmentRef(null));
				}
			}

			// Grouping depends on DateSegmentRef equality, so appointments that share a calendar
			// and date fall into one segment.
			var groupByDsr = appointments.GroupBy(a => new DateSegmentRef(a.CalendarId, a.Date));
			// Select is lazy, so this lambda and its writes to both dictionaries run only when
			// missings is enumerated in the loop below. cachedHashes.Add throws for a key that is
			// still cached, so each appointment's segment must have been removed above.
			var processedSegments = groupByDsr.Select(g =>
			{
				// Z AppointmentCli převedeme na Appointment
				var app = new AppointmentsForDateSegmentRef(DataManager.AppCliToApp(g.ToArray()));
				if (appointmentsForDateSegmentRefs != null)
				{
					appointmentsForDateSegmentRefs[g.Key] = app;
				}

				var hash = app.Hash;
				cachedHashes.Add(g.Key, hash);
				return g.Key;
			});


			// These are the segments in refs that produced no appointment group.
			var missings = refs.Except(processedSegments);  // ty dse, pro ktere neexistuji zadne appointmenty.
			// The empty-set hash is computed once and shared by all such segments.
			var hashForMissing = new AppointmentsForDateSegmentRef(null).Hash;
			foreach (var missing in missings)
			{
				cachedHashes.Add(missing, hashForMissing);
			}
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-computeHashForDateSegmentRef|{DateTime.Now:o}");
		}

		/// <summary>
		/// A segment counts as invalid at its first detected difference, and later checks for it
		/// are skipped. Segments are matched by both Date and CalendarId.
		/// </summary>
		public static IEnumerable<IDateSegmentRef> GetInvalidDSR(DateSegmentRef[] dateSegmentRefs, IAppointment[] shownAppointments, IAppointment[] actualAppointments)
		{
			List<DateSegmentRef> invalidDSR = new List<DateSegmentRef>();
			foreach (var dateSegmentRef in dateSegmentRefs)
			{
				var tempShownApps = shownAppointments.Where(x => x.Date == dateSegmentRef.Date && x.CalendarId == dateSegmentRef.CalendarId);
				var tempActualApps = actualAppointments.Where(x => x.Date == dateSegmentRef.Date && x.CalendarId == dateSegmentRef.CalendarId);

				if (tempShownApps.Count() != tempActualApps.Count())
				{
					// puvodni kalendar a novy se lisi v poctu
					invalidDSR.Add(dateSegmentRef);
				}
				else
				{
					foreach (var app in tempShownApps)          // nejaky App. z puvodniho kalendare chybi v novem
					{
						if (tempActualApps.Where(x => x.Id == app.Id).Count() == 0)
						{
							invalidDSR.Add(dateSegmentRef);
							break;
						}
					}
					// A break only leaves the inner loop, so this Contains check stops the next
					// stage from running on a segment already marked invalid.
					if (!invalidDSR.Contains(dateSegmentRef))
					{
						foreach (var app in tempActualApps)     // nejaky App. existuji navic v novem kalendari
						{
							if (tempShownApps.Where(x => x.Id == app.Id).Count() == 0)
							{
								invalidDSR.Add(dateSegmentRef);
								break;
							}
						}
						if (!invalidDSR.Contains(dateSegmentRef))
						{
							foreach (var app in tempShownApps)      // Shodne pocty, shodna id => zkontroluju data
							{
								// This lookup follows the two id checks, so every shown id has a
								// match among the current appointments.
								var actual = tempActualApps.First(x => x.Id == app.Id);
								var beginTimeMinutes = (app.EndTime - app.BeginTime).Minutes;
								var endTimemMinutes = (actual.EndTime - actual.BeginTime).Minutes;
								if (
								(app.Activity == actual.Activity) &&
								(app.BeginTime == actual.BeginTime) &&
								(app.CalendarId == actual.CalendarId)
								)
								{
									// Colors are compared through their string forms.
									if ((app.Color.ToString() == actual.Color.ToString()) &&
									(app.Date == actual.Date) &&
									(beginTimeMinutes == endTimemMinutes) &&
									(app.EndTime == actual.EndTime) &&
									(app.FreeAppointment == actual.FreeAppointment) &&
									(app.Id == actual.Id) &&
									(app.Label == actual.Label) &&
									(app.MaxPatientNum == actual.MaxPatientNum) &&
									(app.Note == actual.Note) &&
									(app.PreAppointment == actual.PreAppointment) &&
									(app.ClickDocNotifyOff == actual.ClickDocNotifyOff) &&
									(app.PrivateEvent == actual.PrivateEvent) &&
									(app.Source == actual.Source) &&
									(app.WebSynchronized == actual.WebSynchronized)
									)
									{
										// jsou navzajem identicke => budu v cyklu pokracovat
									}
									else
									{
										// objevil jsem rozsychronizovane appointmenty => ulozim
										invalidDSR.Add(dateSegmentRef);
										break;
									}
								}
								else
								{
									// objevil jsem rozsychronizovane appointmenty => ulozim
									invalidDSR.Add(dateSegmentRef);
									break;
								}
							}
						}
					}
				}

			}
			return invalidDSR;
		}
	}
}
