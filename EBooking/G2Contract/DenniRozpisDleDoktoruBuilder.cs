/*
 * Produces a stream of XML daily schedules for today, with appointments grouped by calendar owner.
 * A published pipeline rebuilds the schedule on a 15-second timer, on a throttled invalidation of
 * one of today's date segments, and on each GetObserver call. Each rebuild revokes cached
 * appointments for every calendar and fetches fresh ones. It then attaches manual-queue items,
 * optionally drops appointments that have none, and serializes a DenniRozpisDleDoktoru document.
 * The constructor connects the pipeline immediately and Dispose disconnects it. Subscribers of
 * GetObserver see only documents whose content differs from the previous one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;
using EbookingContract;

namespace EBooking.G2Contract {

  public class DenniRozpisDleDoktoruBuilder : IDisposable {
    /// <summary>
    /// Doctor id that GetDoctorIdOfCalendarOwnerAsString treats as absent: it returns null for it
    /// instead of "4242".
    /// </summary>
    public const int CALENDAR_NO_OWNER_MAGIC_INT = 4242;

    private IDisposable connection;
    private DataManager dataManager;
    /// <summary>
    /// Reassigned at the start of every rebuild and read both by the invalidation filter and for
    /// the document's Datum.
    /// </summary>
    private DateTime day;
    /// <summary>
    /// Lets GetObserver force an immediate rebuild by pushing a tick into the merged trigger
    /// stream.
    /// </summary>
    private ISubject<long> windowOpenSubject = new Subject<long>();
    /// <summary>
    /// Hot published stream shared by all subscribers, so one fetch serves every observer;
    /// documents produced before a subscription are not replayed.
    /// </summary>
    private IConnectableObservable<XmlDocument> refreshQueueTimer;
    private XmlDocumentComparer xmlDocumentComparer = new XmlDocumentComparer();

    public DenniRozpisDleDoktoruBuilder(DataManager dataManager) {
      this.dataManager = dataManager;
      this.day = DateTime.Today;

      // Only invalidations that contain a segment dated today count. A burst collapses into one
      // tick once 500 ms pass without another.
      var changeObserver = dataManager.InvalidatedDateSegmentRefs
        .Where(dsrs => dsrs.Where(dsr => dsr.Date == day).FirstOrDefault() != null)
        .Throttle(TimeSpan.FromMilliseconds(500))
        .Select(dummy => 0L);

      // Timer fires at once and then every 15 s. Any tick from it, from invalidations or from
      // window opens starts a full rebuild, and the tick value itself is ignored.
      this.refreshQueueTimer = Observable
        .Timer(TimeSpan.FromMilliseconds(0), TimeSpan.FromSeconds(15))
        .Merge(changeObserver)
        .Merge(windowOpenSubject)
        .Select((tick) => {
          // Re-read on each run, so a pipeline still running after midnight moves on to the new
          // day.
          this.day = DateTime.Today;
          //seek appointments from beginning of the day
          var calendarsDictionary = dataManager.Calendars.ToDictionary(
            cal => cal.Id
          );
          // One segment per calendar for today. Each is revoked in the cache before the fetch
          // below.
          var dsrs = calendarsDictionary.Values.Select(cal => new DateSegmentRef(cal.Id, day)).ToArray();

          foreach (var ds in dsrs)
            dataManager.Cache.RevokeAppointmentsForDateSegmentRef(ds);

          var queueObservable = dataManager
            .FetchAppointments(dsrs, dataManager.Config)
            .Select((apps) => ProcessAppointments(dataManager, calendarsDictionary, apps));
          // Flattened by Switch, so only the newest fetch reaches subscribers and output from an
          // older one still in flight is dropped.
          return queueObservable;
        })
        .Switch()
        .Publish();

      // Starts the timer before any subscriber exists.
      this.connection = this.refreshQueueTimer.Connect();
    }

    //dirty hack
    public static Guid? GetAisDbIdOfCalendarOwner(string calendarOwner) {
      // Parses the part before the first underscore as a Guid. A non-Guid prefix gives null, and
      // so does the whole string when there is no underscore.
      Guid? res = null;
      var parts = calendarOwner.Split('_');
      if (parts.Length > 0) {
        if (Guid.TryParse(parts[0], out Guid id)) {
          res = id;
        }
      }
      return res;
    }

    public static string GetAisDbIdOfCalendarOwnerAsString(string calendarOwner) {
      var id = GetAisDbIdOfCalendarOwner(calendarOwner);
      return id.HasValue ? id.Value.ToString() : null;
    }

    public static int? GetDoctorIdOfCalendarOwner(string calendarOwner) {
      // Parses the second underscore-separated part as an int: "<guid>_17" and "<guid>_17_x" both
      // give 17. A missing or non-numeric part gives null.
      int? res = null;
      var parts = calendarOwner.Split('_');
      if (parts.Length > 1) {
        if (int.TryParse(parts[1], out int doctorId)) {
          res = doctorId;
        }
      }
      return res;
    }

    //dirty hack
    public static string GetDoctorIdOfCalendarOwnerAsString(string calendarOwner) {
      // Same result as text, except 4242 also maps to null, so "<guid>_4242" gives null.
      var id = GetDoctorIdOfCalendarOwner(calendarOwner);
      return id.HasValue ? ((id.Value != CALENDAR_NO_OWNER_MAGIC_INT) ? id.Value.ToString() : null) : null;
    }


    public void Dispose() {
      // Disconnecting stops the timer and any pending fetch for every subscriber; a second call
      // does nothing.
      if (this.connection != null) {
        this.connection.Dispose();
        this.connection = null;
      }
    }

    public IObservable<XmlElement> GetObserver() { 
      // DistinctUntilChanged compares canonical XML hashes, so each subscriber gets a document
      // only when it differs from the one before.
      var feed = this.refreshQueueTimer
        .DistinctUntilChanged(this.xmlDocumentComparer)
        .Select((doc) => doc.DocumentElement);
      // Forces a rebuild that reaches every current subscriber, not only this caller.
      this.windowOpenSubject.OnNext(-1);
      return feed;
    }

    static void DumpAppointmentRozpisPresenters(AppointmentRozpisPresenter[] apps) {
      var x = apps.ToStringUsingDataContractSerializer();
      Trace.WriteLine("<<processAppointments>>");
      Trace.WriteLine(x);
      Trace.WriteLine("<</processAppointments>>");
    }

    static void DumpCalendarsDictionary(Dictionary<Guid, Calendar> calendarsDictionary) {
      Trace.WriteLine("<<calendarsDictionary>>");
      foreach (var c in calendarsDictionary) {
        Trace.WriteLine($"C:{c.Key}\t{c.Value.Id}\t{c.Value.Name}\t{c.Value.OwnerAisId}");
      }
      Trace.WriteLine("<</calendarsDictionary>>");
    }

    static AppointmentRozpisPresenter[] GetAppointmentsFromManualQueue(DataManager dataManager, Appointment[] apps) {
      G2QueueAppointment[] g2QueueApps;
      // A null IsManualQueueing counts as false. Queue records for all appointments are fetched in
      // one call.
      if (dataManager.Config.IsManualQueueing != null && dataManager.Config.IsManualQueueing.Value) {
        var appIds = apps.Select(
          app => app.Id
        ).ToArray();
        g2QueueApps = dataManager.GetG2QueueAppointments(appIds);
      } else {
        g2QueueApps = null;
      }
      var appsRP = apps.Select(
        (app) => {
          G2QueueItem[] g2QueueItems = null;
          if (g2QueueApps != null) {
            var g2QueueApp = g2QueueApps.Where((g2QueueApp_) => g2QueueApp_.AppointmentId == app.Id).FirstOrDefault();
            if (g2QueueApp != null) {
              g2QueueItems = g2QueueApp.QueueItems;
            }
          }
          // Appointments without a matching record, or with queueing off, get an empty array,
          // never null.
          return new AppointmentRozpisPresenter(app, dataManager.Config, g2QueueItems ?? new G2QueueItem[0]);
        }
      ).ToArray();
      return appsRP;
    }

    static AppointmentRozpisPresenter[] RemoveAutoAppointments(DataManager dataManager, AppointmentRozpisPresenter[] appsRP) {
      // Keeps only appointments that received queue items. Because items are attached only under
      // manual queueing, setting this without IsManualQueueing gives an empty list.
      if (dataManager.Config.NoAutoQueueing != null && dataManager.Config.NoAutoQueueing.Value) {
        return appsRP.Where(app => app.G2QueueItems != null && app.G2QueueItems.Length > 0).ToArray();
      } else {
        return appsRP;
      }
    }

    XmlDocument BuildDenniRozpisDleDoktoru(
      DataManager dataManager,
      Dictionary<Guid, Calendar> calendarsDictionary,
      AppointmentRozpisPresenter[] apps
    ) {

      // An appointment whose CalendarId is not among the fetched calendars makes the indexer throw
      // KeyNotFoundException, which ProcessAppointments traces and rethrows into the stream.
      var appsByDoctor = apps.GroupBy(app => calendarsDictionary[app.CalendarId].OwnerAisId);
      var denniRozpis = new DenniRozpisDleDoktoru();
      denniRozpis.Datum = day;
      // Lists every calendar, including those with no appointments, while Doctors holds only
      // owners with at least one appointment.
      denniRozpis.Calendars = calendarsDictionary.Values.ToArray();
      denniRozpis.AisDbId = dataManager.AisDbId;
      // Users are keyed "<AisDbId>_<AisId>", the same shape as owner ids, so each doctor group can
      // find its User. Duplicate keys make ToDictionary throw.
      var users = dataManager.GetUsers()
        .ToDictionary(
          user => $"{dataManager.AisDbId}_{user.AisId}"
        );
      denniRozpis.Doctors = appsByDoctor.Select(
        (g) => new Doctor() {
          Id = g.Key,
          G2DoktorId = GetDoctorIdOfCalendarOwnerAsString(g.Key),
          AisDbId = GetAisDbIdOfCalendarOwnerAsString(g.Key),
          Appointments = g.ToArray(),
          User = getUserById(users, g.Key)
        }
      ).ToArray();

      var xmlResult = new XmlDocument();
      // With a null resolver, Load resolves no external resources.
      xmlResult.XmlResolver = null;
      var xmlNamespaceManager = new XmlNamespaceManager(xmlResult.NameTable);
      xmlNamespaceManager.AddNamespace("t", "http://cz.valvivex.com/");

      using (var ms = new MemoryStream()) {
        // CloseOutput false keeps the MemoryStream usable after the writer; CheckCharacters false
        // lets characters invalid in XML through.
        using (var writer = XmlWriter.Create(ms, new XmlWriterSettings() { OmitXmlDeclaration = true, CloseOutput = false, CheckCharacters = false })) {
          var xmlSerializer = new DataContractSerializer(typeof(DenniRozpisDleDoktoru));
          xmlSerializer.WriteObject(writer, denniRozpis);
          // Flushing before rewinding makes Load read the complete serialized output.
          writer.Flush();
          ms.Flush();
          ms.Seek(0, SeekOrigin.Begin);
          xmlResult.Load(ms);
        }
      }
      return xmlResult;
    }

    User getUserById(Dictionary<string, User> users, string fullUserId) {
      // Returns null for owners with no matching user, so that Doctor gets no User.
      if (users.TryGetValue(fullUserId, out User user)) {
        return user;
      } else {
        return null;
      }
    }

    XmlDocument ProcessAppointments(
      DataManager dataManager,
      Dictionary<Guid, Calendar> calendarsDictionary,
      AppointmentCli[] appsIn
    ) {
      // Runs once per fetch result. It converts and queues the appointments, filters them, traces
      // the calendars and presenters, then builds the document. Any exception is traced and
      // rethrown, which errors the shared stream.
      try {
        var apps = DataManager.AppCliToApp(appsIn);

        var appsRP = GetAppointmentsFromManualQueue(dataManager, apps);
        appsRP = RemoveAutoAppointments(dataManager, appsRP);

        DumpCalendarsDictionary(calendarsDictionary);
        DumpAppointmentRozpisPresenters(appsRP);
        return BuildDenniRozpisDleDoktoru(dataManager, calendarsDictionary, appsRP);
      } catch (Exception ex) {
        Trace.WriteLine("-processAppointments.EX");
        Trace.WriteLine(ex.ToString());
        throw;
      }
    }
  }
}
