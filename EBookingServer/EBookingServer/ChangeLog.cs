/*
 * Records audit entries for changes to booking documents. A ChangeLog is built before a change so
 * that it can snapshot the stored document for Modify, Cancel, Remove and Copy. LogChange is
 * called after the change: it reloads the document for Create and Modify, builds a change record
 * when both versions exist, and writes a document log entry through the atom's DataManager. For
 * appointments it also collects audit authors and calendar names into an AppointmentChangeInfo,
 * traces it and passes it to the delayed change notifier when one is set.
 */
using System;
using CalendarCntlTypes;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBooking;

using System.Diagnostics;
using System.Threading;
// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class ChangeLog
	{
		/// <summary>
		/// On by default; it controls the trace lines written in setAppointmentLog.
		/// </summary>
		static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ChangeLog).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ChangeLog).ToString(), "1");
		static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(ChangeLog).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(ChangeLog).ToString() + " Data", "0");
		static BooleanSwitch ssIntfVerbose = new BooleanSwitch(typeof(ChangeLog).Name.ToLowerInvariant() + "Verbose", "Protokoluje rozhranni " + typeof(ChangeLog).ToString() + " Verbose", "0");

		private readonly IDataManagerDocument atom;
		private readonly Guid docId;
		private readonly DocType docType;
		private ActionType actionType;
		private object newObject;
		private object originalObject;

		public ChangeLog(ActionType actionType, DocType docType, Guid docId, IDataManagerDocument atom)
		{
			this.docType = docType;
			this.docId = docId;
			this.actionType = actionType;
			this.atom = atom;

			// Only these actions have a stored document before the change, and Create has none
			// yet, so the snapshot must be taken here, before the caller applies the change.
			if ((actionType == ActionType.Modify) || (actionType == ActionType.Cancel) || (actionType == ActionType.Remove) || (actionType == ActionType.Copy))
			{
				originalObject = atom.GetDocument(this.docType, this.docId);
			}
		}

		public object OriginalObject { get { return originalObject; } }

		public void LogChange()
		{
			var changeRecord = string.Empty;

			// nacist novy objekt jen pri vkladani/modifikaci
			if ((actionType == ActionType.Create) || (actionType == ActionType.Modify))
			{
				// Removed, cancelled and copied documents are not reloaded, so newObject stays
				// null for them. With the constructor's rule, both versions exist only for Modify,
				// so a non-empty change record can only come from a Modify; every other action
				// logs an empty string.
				newObject = atom.GetDocument(docType, docId);
			}

			switch (docType)
			{
				case DocType.eBooking_TimeSegmentDef:
					var origTimeSegment = originalObject as TimeSegmentDef;
					var timeSegment = newObject as TimeSegmentDef;
					// Both casts must succeed; if either is null, changeRecord stays empty instead
					// of being diffed against nothing.
					if ((timeSegment != null) && (origTimeSegment != null))
					{
						changeRecord = timeSegment.CrearteChangeRec(origTimeSegment);
					}
					break;

				case DocType.eBooking_Calendar:
					var origCalendar = originalObject as Calendar;
					var calendar = newObject as Calendar;
					if ((calendar != null) && (origCalendar != null))
					{
						changeRecord = calendar.CrearteChangeRec(origCalendar);
					}
					break;

				case DocType.eBooking_ActivityType:
					var origActivityType = originalObject as ActivityType;
					var activityType = newObject as ActivityType;
					if ((activityType != null) && (origActivityType != null))
					{
						changeRecord = activityType.CrearteChangeRec(origActivityType);
					}
					break;

				case DocType.eBooking_Appointment:
					var origApp = originalObject as Appointment;
					var app = newObject as Appointment;
					if ((app != null) && (origApp != null))
					{
						changeRecord = app.CrearteChangeRec(origApp);
					}

					// For appointments the atom must also implement
					// IDataManagerDocumentAppointment, or the direct cast throws
					// InvalidCastException. The notifier is still fed when app or origApp is null,
					// for example on Create (no original) or Remove (no new version).
					var atomWithAppointment = (IDataManagerDocumentAppointment)atom;
					setAppointmentLog(docId, docType, actionType, changeRecord, atomWithAppointment, app, origApp);
					break;

				default:
					break;
			}
			// Every document type gets a log entry, including types that fall to the default
			// branch, and it is written after the appointment notification.
			atom.DataManager.SetDocumentLog(docId, docType, actionType, changeRecord, atom.LoginInfo);
		}

		private static void setAppointmentLog(Guid docId, DocType docType, ActionType actionType,
			string changeRecord, IDataManagerDocumentAppointment atom, Appointment app,
			Appointment origApp)
		{

			var appLog = new AppointmentChangeInfo(atom.LoginInfo)
			{
				newAppointment = app,
				currentTimestamp = DateTime.Now,
				oldAppointment = origApp,
				ActionType = actionType,
			};
			// A Create has no earlier audit trail. For other actions, the last audit entry gives
			// who last touched the appointment and when, and the first entry gives its author.
			if ((actionType != ActionType.Create) && (appLog.oldAppointment != null))
			{
				int? oldUserId;
				DateTime? oldTimestamp;
				atom.DataManagerAppointment.GetLastDocumentAuditEntry(appLog.oldAppointment.Id, out oldUserId, out oldTimestamp);
				appLog.oldUserId = oldUserId;
				appLog.oldTimestamp = oldTimestamp;

				int? authorUserId;
				atom.DataManagerAppointment.GetFirstDocumentAuditEntry(appLog.oldAppointment.Id, out authorUserId);
				appLog.authorUserId = authorUserId;
			}

			if (app != null)
			{
				string ebName;
				string ownerAisId;
				atom.DataManagerAppointment.GetCalendarNameById(app.CalendarId, out ebName, out ownerAisId);
				appLog.NewCalendarEbName = ebName;
				appLog.NewCalendarOwnerAisId = ownerAisId;
			}

			// Old and new calendars are looked up separately, so a move between calendars carries
			// both names.
			if (origApp != null)
			{
				string ebName;
				string ownerAisId;
				atom.DataManagerAppointment.GetCalendarNameById(origApp.CalendarId, out ebName, out ownerAisId);
				appLog.OldCalendarEbName = ebName;
				appLog.OldCalendarOwnerAisId = ownerAisId;
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|g2Connector.LogAppointmentChange|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
			Trace.WriteLineIf(ssIntf.Enabled, appLog.ToString());

			// Notification is optional. Its failures are traced and swallowed, so LogChange still
			// goes on to write the document log entry.
			if (atom.DelayedG2ChangeNotifier != null)
			{
				try
				{
					atom.DelayedG2ChangeNotifier.LogAppointmentChange(atom.LoginInfo, appLog);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(appLog.ToString());
					Trace.WriteLine(ex.ToString());
				}
			}
		}
	}
}
