/*
 * Right part of the working-hours editor: the week of the selected rule, one column per day of the
 * rule (odd and even weeks have their own columns), with the day segments of the rule as entries.
 * In edit mode the segments can be added, changed, moved and removed; saving sends the rule to the
 * server, which validates it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EbookingContract.WorkingHours;

namespace EBooking.WorkingHours
{
    public class CalendarDetailModel : INotifyPropertyChanged, IDisposable, INewDaysegmentModelParent
    {
        private readonly ICalendarDetailParent parent;
        private readonly IDisposable selectedRuleSubscription;
        private WHRuleDefPresenter currentRule;
        private bool isEditMode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The days of the shown rule changed: the view lays them out again.</summary>
        public event Action DaysChanged;

        public CalendarDetailModel(ICalendarDetailParent parent)
        {
            this.parent = parent;
            CalendarDetailEditModeSubject = new Subject<bool>();
            NewDaysegmentModel = new NewDaysegmentModel(this);
            selectedRuleSubscription = parent.SelectedRule.Subscribe(OnRuleSelected);
        }

        /// <summary>Reports every change of the edit mode.</summary>
        public Subject<bool> CalendarDetailEditModeSubject { get; }

        public NewDaysegmentModel NewDaysegmentModel { get; }

        public string RuleTitle => currentRule != null ? string.Format("{0} – {1}", currentRule.UserName, currentRule) : "Vyberte pravidlo";

        public bool IsEditMode
        {
            get { return isEditMode; }
            private set
            {
                if (isEditMode != value)
                {
                    isEditMode = value;
                    CalendarDetailEditModeSubject.OnNext(value);
                    OnPropertyChanged(nameof(IsEditMode));
                    OnPropertyChanged(nameof(CanEdit));
                }
            }
        }

        /// <summary>The rule can be edited: one is shown, it is not edited yet and the user may edit the calendar.</summary>
        public bool CanEdit => currentRule != null && !isEditMode && parent.HasUserWHEditPermission(currentRule.CalendarId);

        /// <summary>Messages of the validation when saving fails.</summary>
        public Action<ValidationError[]> ErrorMessageService { private get; set; }

        #region days and segments for the view

        /// <summary>One column per day of the rule; the column's calendar id stands for the day.</summary>
        public List<DateSegmentDescription> GetDayDescriptions()
        {
            var result = new List<DateSegmentDescription>();
            if (currentRule == null)
            {
                return result;
            }
            DayDefinition[] days = currentRule.DaysDefinitions ?? new DayDefinition[0];
            for (int i = 0; i < days.Length; i++)
            {
                result.Add(new DateSegmentDescription
                {
                    CalendarId = days[i].DayOfWeek.ToCalendarIdGuid(),
                    CalendarName = days[i].DayOfWeek.ToDayOfWeekName(),
                    CalendarShortName = days[i].DayOfWeek.ToDayOfWeekShortName(),
                    Date = DateOfDay(days[i].DayOfWeek),
                    IsFirstInGroup = i == 0,
                    IsLastInGroup = i == days.Length - 1
                });
            }
            return result;
        }

        /// <summary>The day segments of the requested day columns.</summary>
        public List<IAppointment> GetDaySegments(IEnumerable<IDateSegmentRef> refs)
        {
            var result = new List<IAppointment>();
            if (currentRule == null)
            {
                return result;
            }
            var requested = new HashSet<Guid>(refs.Select(r => r.CalendarId));
            foreach (DayDefinition day in currentRule.DaysDefinitions ?? new DayDefinition[0])
            {
                Guid columnId = day.DayOfWeek.ToCalendarIdGuid();
                if (!requested.Contains(columnId))
                {
                    continue;
                }
                foreach (DaySegmentDef segment in day.DaySegments ?? new DaySegmentDef[0])
                {
                    result.Add(new DaySegmentDefPresenter(segment, columnId, DateOfDay(day.DayOfWeek), true, currentRule.UserName));
                }
            }
            return result;
        }

        public DaySegmentDefPresenter FindDaySegment(Guid id)
        {
            return GetDaySegments((currentRule?.DaysDefinitions ?? new DayDefinition[0]).Select(d => (IDateSegmentRef)new DateSegmentRef(d.DayOfWeek.ToCalendarIdGuid(), DateOfDay(d.DayOfWeek))))
                .OfType<DaySegmentDefPresenter>()
                .FirstOrDefault(s => s.Id == id);
        }

        #endregion

        #region editing

        public void Edit()
        {
            if (CanEdit)
            {
                IsEditMode = true;
            }
        }

        /// <summary>Sends the edited rule to the server; on success the editing ends.</summary>
        public bool Save()
        {
            if (currentRule == null || !isEditMode)
            {
                return false;
            }
            if (parent.SaveRule(currentRule, errors => ErrorMessageService?.Invoke(errors)))
            {
                if (NewDaysegmentModel.IsVisible)
                {
                    NewDaysegmentModel.Close();
                }
                IsEditMode = false;
                return true;
            }
            return false;
        }

        /// <summary>Drops the changes of the rule.</summary>
        public void Storno()
        {
            if (currentRule != null)
            {
                currentRule.GoToOriginalState();
            }
            if (NewDaysegmentModel.IsVisible)
            {
                NewDaysegmentModel.Close();
            }
            IsEditMode = false;
            DaysChanged?.Invoke();
        }

        /// <summary>Puts the segment into its day of the rule, replacing the segment with the same id.</summary>
        public void SetDaySegment(DaySegmentDefPresenter daySegmentDefPresenter)
        {
            if (currentRule == null)
            {
                return;
            }
            DayOfWeekInIdentifier dayOfWeek = daySegmentDefPresenter.CalendarId.ToDayOfWeekInDefinition();
            var segment = new DaySegmentDef(daySegmentDefPresenter.Id, daySegmentDefPresenter.StartTime, daySegmentDefPresenter.EndTime,
                daySegmentDefPresenter.ActivityGroup, daySegmentDefPresenter.Type, daySegmentDefPresenter.Color);
            currentRule.DaysDefinitions = (currentRule.DaysDefinitions ?? new DayDefinition[0])
                .Select(day => day.DayOfWeek == dayOfWeek
                    ? new DayDefinition(day.ID, day.DayOfWeek, (day.DaySegments ?? new DaySegmentDef[0]).Where(s => s.ID != segment.ID).Concat(new[] { segment }).OrderBy(s => s.StartTime).ToArray())
                    : day)
                .ToArray();
            DaysChanged?.Invoke();
        }

        /// <summary>A segment moved or resized in the week view keeps its settings and takes the new day and times.</summary>
        public void MoveDaySegment(Guid id, Guid dayColumnId, TimeSpan startTime, TimeSpan endTime)
        {
            DaySegmentDefPresenter segment = FindDaySegment(id);
            if (segment == null)
            {
                return;
            }
            RemoveDaySegment(id, false);
            segment.CalendarId = dayColumnId;
            segment.StartTime = startTime;
            segment.EndTime = endTime;
            SetDaySegment(segment);
        }

        public void RemoveDaySegment(Guid id)
        {
            RemoveDaySegment(id, true);
        }

        #endregion

        #region INewDaysegmentModelParent

        public IAppointmentConfig AppointmentConfig => parent.AppointmentConfig;

        public string CurrenRuleUserID => currentRule != null ? currentRule.UserID : null;

        public bool IsRuleNotOwnedByUniversalWHUser => currentRule != null && currentRule.UserID != UniversalWHUser.ID.ToString();

        public List<Category> GetCategories() => parent.GetCategories();

        public GlobalActivityDef[] GetGlobalActivities() => parent.GetGlobalActivities();

        public UserActivityDef[] GetUserActivities() => parent.GetUserActivities();

        #endregion

        public void Dispose()
        {
            selectedRuleSubscription.Dispose();
            CalendarDetailEditModeSubject.OnCompleted();
        }

        private void RemoveDaySegment(Guid id, bool notify)
        {
            if (currentRule == null)
            {
                return;
            }
            currentRule.DaysDefinitions = (currentRule.DaysDefinitions ?? new DayDefinition[0])
                .Select(day => new DayDefinition(day.ID, day.DayOfWeek, (day.DaySegments ?? new DaySegmentDef[0]).Where(s => s.ID != id).ToArray()))
                .ToArray();
            if (notify)
            {
                DaysChanged?.Invoke();
            }
        }

        /// <summary>The date of the day in the rule's first week (a one-day rule: its own date).</summary>
        private DateTime DateOfDay(DayOfWeekInIdentifier day)
        {
            DateTime start = currentRule.StartDate.Date;
            if (currentRule.Type == WHRuleType.ONE_DAY)
            {
                return start;
            }
            DateTime monday = start.AddDays(-(((int)start.DayOfWeek + 6) % 7));
            int offset = (((int)day.ConvertToDayOfWeek()) + 6) % 7;
            return monday.AddDays(offset);
        }

        private void OnRuleSelected(RuleSelectInfo info)
        {
            if (isEditMode && info.Rule != currentRule)
            {
                // a rule being edited stays until it is saved or dropped
                return;
            }
            currentRule = info.Rule;
            OnPropertyChanged(nameof(RuleTitle));
            OnPropertyChanged(nameof(CanEdit));
            DaysChanged?.Invoke();
            if (info.EditRule)
            {
                Edit();
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
