/*
 * Model of the calendar multi-picker (MultiSelectCalendars): the calendars the owner offers, the
 * ones chosen, and a stream of the chosen calendar ids that the owner follows.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace EBooking
{
    public class MultiSelectCalendarsModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IMultiSelectCalendarsModel parent;
        private readonly string noneTitle;
        private readonly BehaviorSubject<List<Guid>> selectedCalendarGuids = new BehaviorSubject<List<Guid>>(new List<Guid>());

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="noneTitle">Text shown while no calendar is chosen.</param>
        public MultiSelectCalendarsModel(IMultiSelectCalendarsModel parent, string noneTitle)
        {
            this.parent = parent;
            this.noneTitle = noneTitle;
        }

        /// <summary>Ids of the chosen calendars; a new list after every change (the empty start value is not sent).</summary>
        public IObservable<List<Guid>> SelectedCalendarGuids => selectedCalendarGuids.Skip(1);

        /// <summary>Names of the chosen calendars, or the none-text.</summary>
        public string SelectionTitle
        {
            get
            {
                List<Guid> selected = selectedCalendarGuids.Value;
                var names = OfferedCalendars().Where(c => selected.Contains(c.Id)).Select(c => c.Name).ToArray();
                return names.Length > 0 ? string.Join(", ", names) : noneTitle;
            }
        }

        /// <summary>The offered calendars as items of a multi-select list, the chosen ones checked.</summary>
        public IEnumerable<ISelectable> GetSelectableCalendars()
        {
            List<Guid> selected = selectedCalendarGuids.Value;
            return OfferedCalendars()
                .OrderBy(c => c.Name)
                .Select(c => (ISelectable)new SelectableObject(c, c.Name, selected.Contains(c.Id)))
                .ToList();
        }

        public void SetSelectedCalendarGuids(List<Guid> calendarIds)
        {
            Publish(calendarIds != null ? calendarIds.Distinct().ToList() : new List<Guid>());
        }

        /// <summary>Takes the calendars confirmed in the multi-select list.</summary>
        public void SetSelectedCalendars(List<object> calendars)
        {
            Publish((calendars ?? new List<object>()).OfType<Calendar>().Select(c => c.Id).Distinct().ToList());
        }

        public void Dispose()
        {
            selectedCalendarGuids.OnCompleted();
            selectedCalendarGuids.Dispose();
        }

        /// <summary>
        /// All calendars of the owner; without ViewAisUserCalendar the calendars owned by the
        /// owner's AIS user are left out.
        /// </summary>
        private IEnumerable<Calendar> OfferedCalendars()
        {
            IEnumerable<Calendar> calendars = parent.GetAllCalendars() ?? new List<Calendar>();
            int userId;
            if (!parent.ViewAisUserCalendar && int.TryParse(parent.AisUserId, out userId))
            {
                calendars = calendars.Where(c => DataToolbox.ExtractUIdFromComplexUId(c.OwnerAisId) != userId);
            }
            return calendars;
        }

        private void Publish(List<Guid> ids)
        {
            selectedCalendarGuids.OnNext(ids);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectionTitle)));
        }
    }
}
