/*
 * Model of the day note form (DayNoteForm): the user types a date, the note of that day is loaded
 * and can be saved or deleted.
 */
using EbookingContract;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace EBooking
{
    /// <summary>
    /// Holds the typed date text and the loaded note. day is the parsed date that load, save and
    /// delete act on; it stays null until some date parses.
    /// </summary>
    public class DayNoteFormModel : INotifyPropertyChanged, IDisposable
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DayNoteFormModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DayNoteFormModel).ToString(), "1");

        private readonly IDayNoteFormModelParent parent;
        private Dispatcher dispatcher;
        private IDisposable loadSubscription;
        private DateTime? day;
        private string date;
        private string note;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A given day fills both the day and its text, but nothing loads until Init.
        /// </summary>
        public DayNoteFormModel(IDayNoteFormModelParent parent, DateTime? day = null)
        {
            this.parent = parent;
            if (day.HasValue)
            {
                this.day = day.Value.Date;
                this.date = day.Value.ToString("d.M.yyyy", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The day as the user typed it (d.M.yyyy); a valid date loads its note.</summary>
        public string Date
        {
            get { return date; }
            set
            {
                // The raw text is kept even when it does not parse, so the field shows what the
                // user typed, while the day and the note stay on the last valid date.
                date = value;
                DateTime parsed;
                // Accepts day.month with a four-digit year, a two-digit year or no year; the
                // yearless form needs the trailing dot. Surrounding spaces are allowed.
                if (DateTime.TryParseExact(value, new[] { "d.M.yyyy", "d.M.yy", "d.M." }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed))
                {
                    day = parsed.Date;
                    Load();
                }
                OnPropertyChanged(nameof(Date));
            }
        }

        public string Note
        {
            get { return note; }
            set { note = value; OnPropertyChanged(nameof(Note)); }
        }

        /// <summary>
        /// Before Init, load results arrive on whatever thread the data manager uses. From Init on,
        /// they are marshalled to this dispatcher.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            Load();
        }

        public void SaveNoteToDb()
        {
            if (!day.HasValue)
            {
                return;
            }
            // A blank or whitespace-only note deletes the stored note instead of saving an empty
            // one.
            if (string.IsNullOrWhiteSpace(note))
            {
                DeleteNoteFromDb();
                return;
            }
            parent.DayNoteFormModelDataManager.SaveNoteToDb(new DayNote() { Date = day.Value, Note = note });
        }

        public void DeleteNoteFromDb()
        {
            if (!day.HasValue)
            {
                return;
            }
            parent.DayNoteFormModelDataManager.DeleteNoteFromDb(day.Value);
            // Clearing through the property notifies the form.
            Note = null;
        }

        public void Dispose()
        {
            loadSubscription?.Dispose();
            loadSubscription = null;
        }

        private void Load()
        {
            // Dropping the previous subscription stops an older request from filling the note
            // after the date has changed.
            loadSubscription?.Dispose();
            loadSubscription = null;
            if (!day.HasValue)
            {
                return;
            }
            DateTime requested = day.Value;
            IObservable<DayNote[]> notes = parent.DayNoteFormModelDataManager.GetDayNoteByDatesObservable(new[] { requested });
            if (dispatcher != null)
            {
                notes = notes.ObserveOn(dispatcher);
            }
            loadSubscription = notes.Subscribe(
                dn =>
                {
                    // A second guard: a result is applied only while the day is still the one
                    // requested.
                    if (day == requested)
                    {
                        // A null result counts as empty, and a day with no note sets Note to null.
                        // Load errors are only traced and leave Note unchanged.
                        DayNote found = (dn ?? new DayNote[0]).FirstOrDefault(n => n.Date.Date == requested);
                        Note = found != null ? found.Note : null;
                    }
                },
                ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Load FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
