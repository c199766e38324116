/*
 * Holds a standalone copy of an appointment's data taken from an IAppointment. The internal
 * constructor reads every value it needs from the source once. Most setters are internal or
 * private, so code outside this assembly can only change Label, MaxPatientNum, PresenceState and
 * EventSms afterwards. The event-kind flags and the SMS participation reply sit in private fields
 * that have getters only, so they are fixed once the object is built.
 */
using cz.valvivex.com.EBooking;
using CxLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CalendarCntlTypes;
using CalendarCntl.Contract;

namespace CalendarCntl
{
  public class Appointment : IAppointment, IDocument, IDateSegmentRef
  {
    /// <summary>
    /// Backing flags for the IsEvent* properties. Only the constructor assigns them, and no setter
    /// exists.
    /// </summary>
    private bool isEventEmail;
    private bool isEventNote;
    private bool isEventSms;
    private bool isEventTodoTask;
    private bool isEventFromClickDoc;
    /// <summary>
    /// The constructor always overwrites this, so Unknown is only the value a field initializer
    /// gives before the copy runs.
    /// </summary>
    private ParticipationBySmsReply participationBySmsReply = ParticipationBySmsReply.Unknown;

    /// <summary>
    /// The source must be non-null because it is dereferenced at once. Patients is copied into a
    /// new list with ToList, so adding to or removing from the source collection later does not
    /// change this list. A null source list leaves Patients null. Duration and UnitTime are not
    /// read from the source, so they start at 0.
    /// </summary>
    internal Appointment(IAppointment iapp)
    {
      this.CalendarId = iapp.CalendarId;
      this.Id = iapp.Id;

      this.FreeAppointment = iapp.FreeAppointment;

      this.Date = iapp.Date;
      // time
      this.BeginTime = iapp.BeginTime;
      this.EndTime = iapp.EndTime;

      this.Activity = iapp.Activity;
      this.Note = iapp.Note;

      this.Color = iapp.Color;
      this.Source = iapp.Source;

      this.PrivateEvent = iapp.PrivateEvent;
      this.Label = iapp.Label;

      this.MaxPatientNum = iapp.MaxPatientNum;

      this.WebSynchronized = iapp.WebSynchronized;
      this.PreAppointment = iapp.PreAppointment;
      this.ClickDocNotifyOff = iapp.ClickDocNotifyOff;

      // patients
      if (iapp.Patients != null)
        this.Patients = iapp.Patients.ToList();

      this.PresenceState = iapp.PresenceState;
      this.PresenceStateDate = iapp.PresenceStateDate;

      this.ParticipationConfirmed = iapp.ParticipationConfirmed;
      this.participationBySmsReply = iapp.ParticipationBySmsReply;

      this.isEventSms = iapp.IsEventSms;
      this.isEventEmail = iapp.IsEventEmail;
      this.isEventNote = iapp.IsEventNote;

      this.isEventTodoTask = iapp.IsEventTodoTask;
      this.isEventFromClickDoc = iapp.IsEventFromClickDoc;

      Email = iapp.Email;
      Phone = iapp.Phone;
    }

    // aktivita
    public string Activity { get; internal set; }

    // zacatek casu
    public TimeSpan BeginTime { get; internal set; }

    // identifikator kalendare
    public Guid CalendarId { get; internal set; }

    // barva
    public AppointmentFace Color { get; internal set; }

    // aktuální datum
    public DateTime Date { get; internal set; }

    // délka termínu
    public int Duration { get; internal set; }

    /// <summary>
    /// Email has a private setter, so only the constructor sets it.
    /// </summary>
    public string Email { get; private set; }

    // konec casu
    public TimeSpan EndTime { get; internal set; }

    /// <summary>
    /// EventSms is a separate public flag that the constructor does not set, so it starts false and
    /// does not track IsEventSms.
    /// </summary>
    public bool EventSms { get; set; }

    // jde o volný termín
    public bool FreeAppointment { get; internal set; }

    // jednoznacny identifikator 'appointmentu'
    public Guid Id { get; internal set; }

    public bool IsEventEmail { get { return isEventEmail; } }

    public bool IsEventNote { get { return isEventNote; } }

    public bool IsEventSms { get { return isEventSms; } }

    public bool IsEventTodoTask { get { return isEventTodoTask; } }

    public bool IsEventFromClickDoc { get { return isEventFromClickDoc; } }

    // stitek
    public string Label { get; set; }

    // maximalni pocet pacientu
    public int MaxPatientNum { get; set; }

    // poznamka
    public string Note { get; internal set; }

    // seznam pacientu
    public IList<IPatient> Patients { get; internal set; }

    public string Phone { get; private set; }

    public bool PreAppointment { get; internal set; }

    public bool ClickDocNotifyOff { get; internal set; }

    // zobecnena stav pritomnosti klienta
    public PresenceState PresenceState { get; set; }

    /// <summary>
    /// PresenceState has a public setter but this date does not, so setting the state from outside
    /// does not update the date here.
    /// </summary>
    public DateTime PresenceStateDate { get; internal set; }

    public bool ParticipationConfirmed { get; internal set; }

    /// <summary>
    /// Read-only view of the value copied from the source; it has no setter.
    /// </summary>
    public ParticipationBySmsReply ParticipationBySmsReply
    {
      get { return participationBySmsReply; }
    }

    // status soukromi
    public bool PrivateEvent { get; internal set; }

    // zdroj termínu
    public AppointmentSource Source { get; internal set; }

    // jednotkovy cas
    public int UnitTime { get; internal set; }

    // synchronizovaný termín z alternativní webové aplikace
    public bool WebSynchronized { get; internal set; }
  }
}
