/*
 * Turns a set of "Property=value" change strings into readable Czech change records while writing
 * the new values into an appointment. The constructor takes the appointment plus calendar and
 * category arrays, which serve as lookups that turn calendar ids and colour values into names.
 * GetChanges first resets its outputs. Then, for each change, it builds a label, a readable new
 * value and the current value before overwriting the property, so the appointment holds the new
 * state when the loop ends. After the loop it chooses ShortText, EventTypeChanges and Description
 * from the action type, the appointment's source and the changed property names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EBooking.ClickDoc;
using cz.valvivex.com.EBooking;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EbookingContract
{
    public class AppointmentChangeManager
    {
        /// <summary>
        /// Short texts for the protocol entry. GetChanges picks one of them, or joins several of
        /// the modification texts, depending on the action type, the source and the changed
        /// property names.
        /// </summary>
        private const string ACCEPT_CLICKDOC = "potvrzení objednávky z CLICKDOC";
        private const string ACCEPT_ES = "potvrzení objednávky z eSERVICES";
        private const string CREATE_APP = "vytvoření objednávky";
        private const string EDIT_CATEGORY = "změna činnosti";
        private const string EDIT_DATE = "změna data";
        private const string EDIT_GENERAL = "změna objednávky";
        private const string EDIT_NOTE = "změna poznámky";
        private const string EDIT_TIME = "změna času";
        private const string MOVE_APP = "přesun objednávky";
        private const string PRESENCE_CHANGED = "změna docházky";
        private const string RECEIVE_CLICKDOC = "doručení objednávky z CLICKDOC";
        private const string RECEIVE_ES = "doručení objednávky z eSERVICES";
        private const string EDIT_CLICKDOC_NOTIFY_OFF = "změna vypnutí CDC připomínek";
        private const string EDIT_PARTICIPAT_CONFIRM = "změna v potvrzení účasti";
        /// <summary>
        /// Target of every write in SetNewValueToProperty. It is also read for old values and for
        /// the description, so it must hold the state from before the changes when GetChanges
        /// starts.
        /// </summary>
        private Appointment _app;
        /// <summary>
        /// Lookup for ConvertValueToReadable: a CalendarId value is shown as the Name of the
        /// calendar with that Guid.
        /// </summary>
        private Calendar[] _calendars;
        /// <summary>
        /// Lookup for ConvertValueToReadable: a Color value is shown as the Label of the category
        /// whose Id text matches.
        /// </summary>
        private Category[] _categories;
        private string _description;
        /// <summary>
        /// Clear resets this to AppHistory. Only Web or ClickDoc creations and PreAppointment
        /// modifications set another type, so every other path reports AppHistory.
        /// </summary>
        private ProtocolType _eventtype;
        private string _shortText;

        private List<string> ignoredProperties = new List<string>()
            {
                "Patient+",
                "Patient-"
            };

        /// <summary>
        /// Keeps the given appointment and lookup arrays; nothing is computed until GetChanges
        /// runs.
        /// </summary>
        public AppointmentChangeManager(Appointment app, Calendar[] calendars, Category[] categories)
        {
            _app = app;
            _calendars = calendars;
            _categories = categories;
        }

        /// <summary>
        /// Returns the appointment as it stands after the writes made by GetChanges.
        /// </summary>
        public Appointment Appointment
        {
            get { return this._app; }
        }

        /// <summary>
        /// Filled only for ActionType.Create. Clear leaves it empty, so after a Modify or any other
        /// action it is an empty string.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Protocol type chosen by the most recent GetChanges call.
        /// </summary>
        public ProtocolType EventTypeChanges
        {
            get { return _eventtype; }
        }

        public string ShortText
        {
            get { return _shortText; }
        }

        /// <summary>
        /// Resets the three outputs. GetChanges calls it first so values from an earlier call never
        /// carry into the next.
        /// </summary>
        public void Clear()
        {
            _eventtype = ProtocolType.AppHistory;
            _shortText = string.Empty;
            _description = string.Empty;
        }

        /// <summary>
        /// Applies the changes in order and returns one ChangeItem per element, in input order. A
        /// property listed twice is reported twice, and the second item's old value is the value
        /// the first one wrote. A parse failure in the readable conversion or in the setter
        /// propagates and stops the loop, and the earlier changes stay written to the appointment.
        /// </summary>
        public List<ChangeItem> GetChanges(string[] changes, ActionType at)
        {
            Clear();
            var chl = new List<ChangeItem>();
            var changeList = new List<string>();
            foreach (var ch in changes)
            {
                // The limit of 2 keeps any further '=' inside the value, so "Note=a=b" gives name
                // "Note" and value "a=b". An element with no '=' has no index 1 and throws.
                var _currentChange = ch.Split(new[] { '=' }, 2);
                var changedProperty = _currentChange[0];
                // Only names are collected. The switch below tests membership, not values, so a
                // PreAppointment change counts whether it was set to true or false.
                changeList.Add(changedProperty);
                // A name without a case gets an empty label here and an empty old value below, and
                // the setter ignores it, yet a ChangeItem is still added.
                var fieldName = GetTextByPropertyName(changedProperty);
                // Converted before the setter runs. CalendarId, time, Date and PresenceState
                // values are parsed here, so a malformed one throws before this element touches
                // the appointment.
                var newValue = ConvertValueToReadable(changedProperty, _currentChange[1]);
                // Must be read before the write on the next line; swapping the two calls would
                // make the old value equal the new one.
                var oldValue = GetAppValueByPropertyName(changedProperty);
                SetNewValueToProperty(_currentChange);
                chl.Add(new ChangeItem(fieldName, newValue, oldValue));
            }

            // Runs after the loop, so the description built below shows the appointment with all
            // changes applied.
            switch (at)
            {
                case ActionType.Create:
                    if (_app.Source == AppointmentSource.Web)
                    {
                        var prereview = false;

                        // For a Web source, whether a ClickDoc request is present decides between
                        // the eServices and the ClickDoc texts.
                        if (_app.ClickDocAppointmentRequest == null)
                        {
                            _shortText = RECEIVE_ES;
                            _eventtype = ProtocolType.AppEServices;
                        }
                        else
                        {
                            _shortText = RECEIVE_CLICKDOC;
                            _eventtype = ProtocolType.AppClickDoc;
                            // The reminder flag only adds the SMS reminder line to the
                            // description.
                            prereview = new ClickDocAppointmentRequest(_app.ClickDocAppointmentRequest).SendSMSReminder;
                        }

                        // Web and ClickDoc creations leave the note out of the description.
                        _description = GetAppointmentDescription(false, prereview);
                    }
                    else if (this._app.Source == AppointmentSource.ClickDoc)
                    {
                        this._shortText = RECEIVE_CLICKDOC;
                        this._eventtype = ProtocolType.AppClickDoc;

                        // The null test comes first so the wrapper is only built from an existing
                        // request; without one, the SMS line is omitted.
                        if (this._app.ClickDocAppointmentRequest != null &&
                            new ClickDocAppointmentRequest(this._app.ClickDocAppointmentRequest).SendSMSReminder)
                        {
                            this._description = GetAppointmentDescription(false, true);
                        }
                        else
                        {
                            this._description = GetAppointmentDescription(false, false);
                        }
                    }
                    else
                    {
                        // Any other source keeps event type AppHistory and includes the note in
                        // the description.
                        _shortText = CREATE_APP;
                        _description = GetAppointmentDescription(true, false);
                    }
                    break;
                case ActionType.Modify:
                    // A PreAppointment change overrides all other changes in the list and produces
                    // an acceptance text. Any source other than ClickDoc, Web included, gets the
                    // eServices text.
                    if (changeList.Contains("PreAppointment"))
                    {
                        if (_app.Source == AppointmentSource.ClickDoc)
                        {
                            _shortText = ACCEPT_CLICKDOC;
                            _eventtype = ProtocolType.AppClickDoc;
                        }
                        else
                        {
                            _shortText = ACCEPT_ES;
                            _eventtype = ProtocolType.AppEServices;
                        }
                    }
                    else
                    {
                        // Texts are added in this fixed order, whatever the order of the incoming
                        // changes.
                        var srt = new List<string>();
                        if (changeList.Contains("Note"))
                            srt.Add(EDIT_NOTE);
                        if (changeList.Contains("PresenceState"))
                            srt.Add(PRESENCE_CHANGED);
                        if (changeList.Contains("ParticipationConfirmed"))
                            srt.Add(EDIT_PARTICIPAT_CONFIRM);
                        if (changeList.Contains("CalendarId"))
                            srt.Add(MOVE_APP);
                        if (changeList.Contains("Activity"))
                            srt.Add(EDIT_CATEGORY);
                        // A Date change hides time changes: when Date is present, BeginTime,
                        // EndTime or Duration add no time text.
                        if (changeList.Contains("Date"))
                            srt.Add(EDIT_DATE);
                        else if (changeList.Contains("BeginTime") || changeList.Contains("EndTime") ||
                                 changeList.Contains("Duration"))
                            srt.Add(EDIT_TIME);

                        if (changeList.Contains("ClickDocNotifyOff"))
                            srt.Add(EDIT_CLICKDOC_NOTIFY_OFF);

                        // When none of the listed names changed, for example only Label or Color,
                        // the generic modification text is used.
                        if (srt.Count() == 0)
                            _shortText = EDIT_GENERAL;
                        else
                        {
                            // Joins with ", " and turns the last separator into " a ". Removing
                            // the comma at that index leaves its space, and inserting " a" before
                            // it gives "A, B a C" for three texts or "A a B" for two.
                            var temp = string.Join(", ", srt);
                            if (srt.Count() > 1)
                            {
                                var index = temp.LastIndexOf(", ");
                                temp = temp.Remove(index, 1);
                                temp = temp.Insert(index, " a");
                            }
                            _shortText = temp;
                        }
                    }

                    break;
                // Other action types yield an empty short text, AppHistory and an empty
                // description.
                default:
                    _shortText = string.Empty;
                    break;
            }

            return chl;
        }


        /// <summary>
        /// Maps a raw change value to its display text; property names without a case return the
        /// value unchanged. The result is always trimmed.
        /// </summary>
        private string ConvertValueToReadable(string changedProperty, string value)
        {
            string result;
            switch (changedProperty)
            {
                case "CalendarId":
                    // new Guid throws FormatException for text that is not a Guid. A valid Guid
                    // with no matching calendar shows a not-found text instead.
                    var calendar = _calendars.Where(cal => cal.Id == new Guid(value)).FirstOrDefault();
                    if (calendar != null)
                        result = calendar.Name;
                    else
                        result = "kalendář se nenašel";
                    break;
                case "Color":
                    // Upper-cases the value and strips "FACE", so "face12" becomes "12". That text
                    // is compared case-sensitively with each category Id's text.
                    var id = value.ToUpper().Replace("FACE", "");
                    var category = _categories.Where(cat => cat.Id.ToString() == id).FirstOrDefault();
                    if (category != null)
                        result = category.Label;
                    else
                        result = "kategorie se nenašla";
                    break;
                case "EndTime":
                case "BeginTime":
                    // Expects the invariant "c" TimeSpan form, such as "08:30:00", and keeps hours
                    // and minutes, giving "08:30". Seconds and any day part are dropped.
                    result = TimeSpan.ParseExact(value, "c", CultureInfo.InvariantCulture).ToString(@"hh\:mm");
                    break;
                case "FreeAppointment":
                    // Only a case-insensitive "true" gives "ano"; any other text gives "ne".
                    result = value.ToUpper() == "TRUE" ? "ano" : "ne";
                    break;
                case "Date":
                    // Tries the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) first. On any failure
                    // it falls back to a current-culture parse, and a failure there propagates.
                    // The output is formatted as day.month.year.
                    try
                    {
                        result = DateTime.ParseExact(value, "s", CultureInfo.InvariantCulture).ToString("dd.MM.yyyy");
                    }
                    catch (Exception)
                    {
                        result = DateTime.Parse(value, CultureInfo.CurrentCulture).ToString("dd.MM.yyyy");
                    }
                    break;
                case "PresenceState":
                    // Enum.Parse accepts the member name and throws ArgumentException for an
                    // unknown one. The state is mapped to its id and then to a lower-cased
                    // description.
                    result = PresenceConstants.GetPresenceDescriptionByID(
                        PresenceConstants.GetPresenceStateID((PresenceState) Enum.Parse(typeof (PresenceState), value)))
                                              .ToLower();
                    break;
                default:
                    result = value;
                    break;
            }
            return result.Trim();
        }

        /// <summary>
        /// Builds a multi-line text from the appointment's current values. Patient and calendar
        /// each get their own line. Activity and category share a line, as do date, begin, end and
        /// duration, with two spaces between pairs. withnote adds the note line, and the second
        /// flag adds a fixed ClickDoc SMS reminder line.
        /// </summary>
        private string GetAppointmentDescription(bool withnote, bool withClickDocSMSReminderInfo)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(GetTextByPropertyName("Label") + ": " + GetAppValueByPropertyName("Label"));
            sb.AppendLine(GetTextByPropertyName("CalendarId") + ": " + GetAppValueByPropertyName("CalendarId"));
            sb.Append(GetTextByPropertyName("Activity") + ": " + GetAppValueByPropertyName("Activity") + "  ");
            sb.AppendLine(GetTextByPropertyName("Color") + ": " + GetAppValueByPropertyName("Color"));
            sb.Append(GetTextByPropertyName("Date") + ": " + GetAppValueByPropertyName("Date") + "  ");
            sb.Append(GetTextByPropertyName("BeginTime") + ": " + GetAppValueByPropertyName("BeginTime") + "  ");
            sb.Append(GetTextByPropertyName("EndTime") + ": " + GetAppValueByPropertyName("EndTime") + "  ");
            sb.AppendLine(GetTextByPropertyName("Duration") + ": " + GetAppValueByPropertyName("Duration"));

            if (withnote)
                sb.AppendLine(GetTextByPropertyName("Note") + ": " + GetAppValueByPropertyName("Note"));

            if (withClickDocSMSReminderInfo)
                sb.AppendLine("SMS připomínka z CLICKDOC");

            return sb.ToString();
        }

        /// <summary>
        /// Reads the appointment's present value of a property in the same display form used for
        /// the description and old values. CalendarId and Color go through ConvertValueToReadable
        /// so that they show names. Names without a case return an empty string.
        /// </summary>
        private string GetAppValueByPropertyName(string changedProperty)
        {
            var value = string.Empty;
            switch (changedProperty)
            {
                case "Label":
                    value = _app.Label;
                    break;
                case "CalendarId":
                    value = ConvertValueToReadable(changedProperty, _app.CalendarId.ToString());
                    break;
                case "Activity":
                    value = _app.Activity;
                    break;
                case "Color":
                    value = ConvertValueToReadable(changedProperty, _app.Color.ToString());
                    break;
                case "Date":
                    value = _app.Date.ToString("dd.MM.yyyy");
                    break;
                case "BeginTime":
                    value = _app.BeginTime.ToString(@"hh\:mm");
                    break;
                case "EndTime":
                    value = _app.EndTime.ToString(@"hh\:mm");
                    break;
                case "Note":
                    value = _app.Note;
                    break;
                case "FreeAppointment":
                    value = _app.FreeAppointment.ToString();
                    break;
                case "Source":
                    value = _app.Source.ToString();
                    break;
                case "MaxPatientNum":
                    value = _app.MaxPatientNum.ToString();
                    break;
                case "PrivateEvent":
                    value = _app.PrivateEvent.ToString();
                    break;
                case "PreAppointment":
                    value = _app.PreAppointment.ToString();
                    break;
                case "ClickDocNotifyOff":
                    value = _app.ClickDocNotifyOff.ToString();
                    break;
                case "WebSynchronized":
                    value = _app.WebSynchronized.ToString();
                    break;
                case "Duration":
                    value = _app.Duration.ToString();
                    break;
                case "PresenceState":
                    value =
                        PresenceConstants.GetPresenceDescriptionByID(
                            PresenceConstants.GetPresenceStateID(_app.PresenceState)).ToLower();
                    break;
                case "ParticipationConfirmed":
                    value = _app.ParticipationConfirmed.ToString();
                    break;
            }
            return value.Trim();
        }

        /// <summary>
        /// Czech display label for a property name; names without a case give an empty string.
        /// </summary>
        private string GetTextByPropertyName(string changedProperty)
        {
            var label = string.Empty;
            switch (changedProperty)
            {
                case "CalendarId":
                    label = "Kalendář";
                    break;
                case "Date":
                    label = "Datum";
                    break;
                case "BeginTime":
                    label = "Čas od";
                    break;
                case "EndTime":
                    label = "Čas do";
                    break;
                case "Label":
                    label = "Pacient";
                    break;
                case "Activity":
                    label = "Činnost";
                    break;
                case "Color":
                    label = "Kategorie";
                    break;
                case "Note":
                    label = "Poznámka";
                    break;
                case "FreeAppointment":
                    label = "Volná objednávka";
                    break;
                case "Source":
                    label = "Zdroj objednávky";
                    break;
                case "MaxPatientNum":
                    label = "Počet pacientů";
                    break;
                case "PrivateEvent":
                    label = "Soukromá událost";
                    break;
                case "PreAppointment":
                    label = "Potvrzení objednávky";
                    break;
                case "ClickDocNotifyOff":
                    label = "Vyp. CDC připomínek";
                    break;
                case "WebSynchronized":
                    label = "Synchronizovaná objednávka";
                    break;
                case "Duration":
                    label = "Trvání";
                    break;
                case "PresenceState":
                    label = "Docházka";
                    break;
                case "ParticipationConfirmed":
                    label = "Účast potvr.";
                    break;
            }
            return label;
        }

        /// <summary>
        /// Parses _currentChange[1] into the matching appointment property and ignores unknown
        /// names. Date, BeginTime and EndTime use DateTime.Parse with the invariant culture, and
        /// the two times keep only TimeOfDay. Booleans become true only for a case-insensitive
        /// "true". Enum.Parse and int.Parse throw on text they cannot read.
        /// </summary>
        private void SetNewValueToProperty(string[] _currentChange)
        {
            switch (_currentChange[0])
            {
                case "CalendarId":
                    _app.CalendarId = new Guid(_currentChange[1]);
                    break;
                case "Date":
                    _app.Date = DateTime.Parse(_currentChange[1], CultureInfo.InvariantCulture);
                    break;
                case "BeginTime":
                    _app.BeginTime = DateTime.Parse(_currentChange[1], CultureInfo.InvariantCulture).TimeOfDay;
                    break;
                case "EndTime":
                    _app.EndTime = DateTime.Parse(_currentChange[1], CultureInfo.InvariantCulture).TimeOfDay;
                    break;
                case "Label":
                    _app.Label = _currentChange[1];
                    break;
                case "Activity":
                    _app.Activity = _currentChange[1];
                    break;
                case "Color":
                    _app.Color = (AppointmentFace) Enum.Parse(typeof (AppointmentFace), _currentChange[1]);
                    break;
                case "Note":
                    _app.Note = _currentChange[1];
                    break;
                case "FreeAppointment":
                    _app.FreeAppointment = _currentChange[1].ToUpper() == "TRUE" ? true : false;
                    break;
                case "Source":
                    _app.Source = (AppointmentSource) Enum.Parse(typeof (AppointmentSource), _currentChange[1]);
                    break;
                case "MaxPatientNum":
                    _app.MaxPatientNum = int.Parse(_currentChange[1]);
                    break;
                case "PrivateEvent":
                    _app.PrivateEvent = _currentChange[1].ToUpper() == "TRUE" ? true : false;
                    break;
                case "PreAppointment":
                    _app.PreAppointment = _currentChange[1].ToUpper() == "TRUE" ? true : false;
                    break;
                case "ClickDocNotifyOff":
                    _app.ClickDocNotifyOff = _currentChange[1].ToUpper() == "TRUE" ? true : false;
                    break;
                case "WebSynchronized":
                    _app.WebSynchronized = _currentChange[1].ToUpper() == "TRUE" ? true : false;
                    break;
                case "Duration":
                    _app.Duration = int.Parse(_currentChange[1]);
                    break;
                case "PresenceState":
                    _app.PresenceState = (PresenceState) Enum.Parse(typeof (PresenceState), _currentChange[1]);
                    break;
                case "ParticipationConfirmed":
                    _app.ParticipationConfirmed = _currentChange[1].ToUpper() == "TRUE" ? true : false;
                    break;
            }
        }
    }
}
