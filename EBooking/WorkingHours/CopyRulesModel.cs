/*
 * Lets the user copy one working-hours rule to other dates in a chosen user's calendar, and
 * validates every chosen date before saving. The constructor asks the parent for users, their
 * calendar definitions and edit permissions, and keeps only users with at least one editable
 * calendar. Choosing a user reloads that user's calendars and selects one. Each change of calendar
 * or of the date list revalidates all dates against a cloned definition. Each SelectedDate holds
 * one date with its errors and deletes itself through the parent. Save creates a rule for each
 * date and copies the source rule's definition into all of them in one call.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

namespace EBooking.WorkingHours
{
    public class CopyRulesModel : INotifyPropertyChanged, ISelectedDateParent
    {
        ICopyRulesModelParent parent;
        WHRuleDefPresenter rule;
        Dictionary<User, CalendarWHDefWrapper[]> usersCalendarsDictionary;

        CalendarWHDefWrapper _selectedCalendar;
        User _selectedUser;

        public CopyRulesModel(ICopyRulesModelParent parent, WHRuleDefPresenter rule)
        {
            this.parent = parent;
            this.rule = rule;
            this.SelectedDates = new ObservableCollection<SelectedDate>();

            // Keeps users whose upper-cased Role is a substring of "VLZ". A role such as "z" or
            // "lz" passes, while an empty or null role does not.
            var users = this.parent.GetUsers().Where(u => !string.IsNullOrEmpty(u.Role) && "VLZ".Contains(u.Role.ToUpper()));
            var cals = this.parent.Calendars;
            // Users whose filtered calendar list is empty are left out, so every key maps to at
            // least one calendar.
            this.usersCalendarsDictionary = users.Select(u => 
                new KeyValuePair<User, CalendarWHDefWrapper[]>(u, 
                    this.parent.GetCalendarWHDefinitionsByUser(u.AisId.ToString()).Where(caldef => this.parent.HasUserWHEditPermission(caldef.CalendarId)).Select(calDef =>
                    {
                        // A calendar definition with no matching Calendar still gets a wrapper,
                        // with a null calendar.
                        Calendar cal = cals.FirstOrDefault(c => c.Id == calDef.CalendarId);
                        return new CalendarWHDefWrapper(calDef, cal);
                    }).ToArray())
                ).Where(kv => kv.Value != null && kv.Value.Length > 0)
                 .ToDictionary(kv => kv.Key, kv => kv.Value);

            this.Users = this.usersCalendarsDictionary.Keys.ToArray();
            // The source rule's user is preferred; otherwise the first user in the list is taken.
            User owner = this.Users.Where(user => user.AisId.ToString() == this.rule.UserID).FirstOrDefault();
            if (owner == null)
                owner = this.Users[0];
            this.SelectedUser = owner;

            this.LoadCalendarsWHDefs();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty date list counts as ready; otherwise every date must be valid.
        /// </summary>
        public bool IsReadyToSave
        { 
            get
            {
                bool isReady = true;
                if (SelectedDates.Count > 0)
                    isReady = SelectedDates.All(d => d.IsValid);
                return isReady;
            }
        }

        public CalendarWHDefWrapper SelectedCalendar 
        { 
            get { return _selectedCalendar; }
            // Every calendar change revalidates all selected dates. The change notification is
            // raised by LoadCalendarsWHDefs, not here.
            set
            {
                _selectedCalendar = value;
                this.ValidateAll();
            }
        }
        public ObservableCollection<SelectedDate> SelectedDates { get; private set; }
        public User SelectedUser
        {
            get { return _selectedUser; }
            // The value must be a key of the user dictionary, because LoadCalendarsWHDefs looks it
            // up directly.
            set
            {
                _selectedUser = value;
                this.LoadCalendarsWHDefs();
            } 
        }
        public CalendarWHDefWrapper[] UserCalendars { get; private set; }
        public User[] Users { get; private set; }

        public void AddDate(DateTime date)
        {
            // Weekly (NORMAL) rules start on a Monday, so the date moves back to that week's
            // Monday. A Thursday, for example, moves back three days.
            if(this.rule.Type == WHRuleType.NORMAL)
            {
                while(date.DayOfWeek != DayOfWeek.Monday)
                    date = date.AddDays(-1);
            }

            // A date already in the list is ignored, so no date appears twice.
            if (!SelectedDates.Any(d => d.Date == date))
            {
                SelectedDate newDate = new SelectedDate(this, date);
                this.SelectedDates.Add(newDate);
                //upozorni uzivatele, ze uz ma na vybranem KC nejaké rule definováno
                this.ValidateAll();
            }
        }

        public void RemoveSelectedDate(SelectedDate selectedDate)
        {
            this.SelectedDates.Remove(selectedDate);
            this.ValidateAll();
        }

        /// <summary>
        /// Does nothing until a calendar is selected. The calendar definition is cloned once, and
        /// each date's new rule is added to that clone before the next date is checked. Later dates
        /// are therefore validated against the rules planned for earlier dates as well as the saved
        /// rules. The clone must hold an entry for the selected user.
        /// </summary>
        void ValidateAll()
        {
            if(this.SelectedCalendar != null)
            {
                String userId = this.SelectedUser.AisId.ToString();


                var calDef = this.SelectedCalendar.CalendarWHDef.CloneUsingDataContractSerializer();


                for (int i = 0; i < this.SelectedDates.Count; i++)
                {
                    SelectedDate dateToCreateRule = this.SelectedDates[i];
                    Queue<ValidationError> errors = new Queue<ValidationError>();

                    var rules = calDef.UsersWHRules[userId].ToList();

                    if (rules.Any(r => r.StartDate == dateToCreateRule.Date && r.Type == this.rule.Type))
                        errors.Enqueue(new ValidationError(ValidationErrorType.RULE_ALREADY_EXISTS, String.Format("Na den {0} již existuje pravidlo/výjimka", dateToCreateRule.Date.ToString("d"))));

                    if(this.rule.Type == WHRuleType.ONE_DAY)
                    {
                        // A one-day rule clashes with a weekly rule whose seven days, StartDate to
                        // StartDate+6, include the date. For example, a weekly rule starting on a
                        // Monday covers the Wednesday of that week.
                        if (rules.Any(r => r.StartDate <= dateToCreateRule.Date && r.StartDate.AddDays(6) >= dateToCreateRule.Date && r.Type == WHRuleType.NORMAL))
                            errors.Enqueue(new ValidationError(ValidationErrorType.RULE_ALREADY_EXISTS, String.Format("Na den {0} již existuje týdenní výjimka", dateToCreateRule.Date.ToString("d"))));
                    }

                    if (this.rule.Type == WHRuleType.NORMAL)
                    {
                        // A weekly rule clashes with any one-day rule that starts within its own
                        // seven days from the chosen Monday.
                        if (rules.Any(r => r.StartDate >= dateToCreateRule.Date && r.StartDate <= dateToCreateRule.Date.AddDays(6) && r.Type == WHRuleType.ONE_DAY))
                            errors.Enqueue(new ValidationError(ValidationErrorType.RULE_ALREADY_EXISTS, String.Format("V týdnu od {0} do {1} již existuje jednodenní výjimka", dateToCreateRule.Date.ToString("d"), dateToCreateRule.Date.AddDays(6).ToString("d"))));
                    }


                    // The candidate rule gets a new id and the chosen date and type. The source
                    // rule's day definitions are attached only to the copy passed to validation,
                    // not to the rule added to the cloned definition.
                    var toSave = new WHRuleDef(calDef.CalendarId, userId, Guid.NewGuid(), dateToCreateRule.Date, this.rule.Type);

                    rules.Add(toSave);
                    calDef.UsersWHRules.Remove(userId);
                    calDef.UsersWHRules.Add(userId, rules.ToArray());
                    var ruleToValidate = toSave.CloneUsingDataContractSerializer();
                    ruleToValidate.DaysDefinitions = rule.DaysDefinitions;

                    if (this.rule.Type == WHRuleType.ONE_DAY)
                    {
                        // With exactly one day definition, the array is cloned before its weekday
                        // is changed, so the source rule's own definitions stay unchanged. The day
                        // is then set to the weekday of the target date.
                        if (ruleToValidate.DaysDefinitions.Length == 1)
                        {
                            ruleToValidate.DaysDefinitions = ruleToValidate.DaysDefinitions.CloneUsingDataContractSerializer();
                            ruleToValidate.DaysDefinitions[0].DayOfWeek = dateToCreateRule.Date.DayOfWeek.ConvertFromDayOfWeek();
                        }
                    }

                    // The parent compares the saved definition with the modified clone. Its errors
                    // are queued after the local checks, and the tooltip keeps that order.
                    var valiadation = this.parent.ValidateWHRule(this.SelectedCalendar.CalendarWHDef, calDef, ruleToValidate);
                    if (!valiadation.IsValid)
                    {
                        foreach (var err in valiadation.Errors)
                        {
                            errors.Enqueue(err);
                        }
                    }


                    if (errors.Count > 0)
                    {
                        // Errors is set before IsValid because the IsValid setter raises
                        // ToolTipString, which reads Errors.
                        dateToCreateRule.Errors = errors.ToArray();
                        dateToCreateRule.IsValid = false;
                    }
                    else
                    {
                        dateToCreateRule.Errors = new ValidationError[0];
                        dateToCreateRule.IsValid = true;
                    }

                }

            }
        }

        /// <summary>
        /// Uses SelectedCalendar, so a calendar must be selected. Each date gets a new rule from
        /// the parent. Their ids are passed in list order to one call that copies the source rule's
        /// definition into them. Validity is not checked here; IsReadyToSave reports it.
        /// </summary>
        public void Save()
        {
            if (SelectedDates.Count > 0)
            {
                String userId = this.SelectedUser.AisId.ToString();

                var dates = new Queue<Guid>();

                foreach (SelectedDate d in this.SelectedDates)
                {
                    WHRuleDef rule = this.parent.CreateWHRule(this.SelectedCalendar.CalendarId, userId, d.Date, this.rule.Type);
                    dates.Enqueue(rule.Id);
                }

                parent.CopyRuleDefinitionToAnotherRule(this.SelectedCalendar.CalendarId, userId, this.rule.Id, dates.ToArray());
            }
        }

        /// <summary>
        /// Forwards the date to AddDate; the sender plays no part.
        /// </summary>
        public void SelectDate(object sender, DateTime date)
        {
            this.AddDate(date);
        }

        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void LoadCalendarsWHDefs()
        {

            // Takes the selected user's calendars and prefers the one the source rule belongs to,
            // falling back to the first. Setting SelectedCalendar also revalidates the dates.
            this.UserCalendars = this.usersCalendarsDictionary[this.SelectedUser];
            this.OnPropertyChanged("UserCalendars");
            this.SelectedCalendar = this.UserCalendars.FirstOrDefault(c => c.CalendarId == this.rule.CalendarId);
            if (this.SelectedCalendar == null)
                this.SelectedCalendar = this.UserCalendars.FirstOrDefault();
            this.OnPropertyChanged("SelectedCalendar");
        }
    }

    public class SelectedDate : INotifyPropertyChanged
    {
        ISelectedDateParent parent;
        ICommand _delete;
        bool _isValid;

        /// <summary>
        /// A new date starts valid with no errors until ValidateAll runs.
        /// </summary>
        public SelectedDate(ISelectedDateParent parent, DateTime date)
        {
            this.parent = parent;
            this.Date = date;
            IsValid = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Bindable(true)]
        public DateTime Date { get; set; }

        [Bindable(true)]
        public ICommand DeleteCommand
        {
            get
            {
                if (this._delete == null)
                    _delete = new CommandHandler(() =>
                    {
                        this.parent.RemoveSelectedDate(this);
                    }, true);

                return _delete;
            }
        }

        public ValidationError[] Errors { get; set; }

        [Bindable(true)]
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
                OnPropertyChanged("ToolTipString");
            }
        }

        [Bindable(true)]
        public String ToolTipString
        {
            get
            {
                String message = String.Empty;
                if (this.Errors != null && this.Errors.Count() > 0)
                {
                    // Messages are joined with line breaks, so errors "A" and "B" give "A", a
                    // newline, then "B". With no errors the string is empty.
                    message = this.Errors.Select(e => e.Message).Aggregate((first, second) => first + Environment.NewLine + second);
                }

                return message;
            }
        }

        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
