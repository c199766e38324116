/*
 * One calendar in the rule overview of the working-hours editor: a time scale and, for every user
 * who works in the calendar, that user's rules on the scale. New rules are created here; a rule
 * that would repeat an existing one (same day and kind, or a day exception inside a week exception
 * and the other way round) is refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Threading;
using cz.valvivex.com.EBooking;
using EBooking.WorkingHours.Exceptions;

namespace EBooking.WorkingHours
{
    public class CalendarPreviewItemModel : INotifyPropertyChanged, IDisposable, IScaleParent, IWHRuleModelParent
    {
        // days added to or taken from each side of the scale by one zoom step
        private const int ZOOM_DAYS = 15;

        private readonly ICalendarPreviewItemModelParent parent;
        private readonly Calendar calendar;
        private IDisposable sizeSubscription;
        private UserRulePresenter[] whRuleModels = new UserRulePresenter[0];

        public event PropertyChangedEventHandler PropertyChanged;

        public CalendarPreviewItemModel(ICalendarPreviewItemModelParent parent, Calendar calendar, CalendarWHDef calendarDef)
        {
            this.parent = parent;
            this.calendar = calendar;
            CalendarDef = calendarDef;
            ScaleModel = new ScaleModel(this);
            // the rule bars stand where the scale draws their dates: they move with each render, resize and zoom
            ScaleModel.PropertyChanged += (s, e) => Array.ForEach(whRuleModels, u => Array.ForEach(u.Rules, r => r.UpdateVisual()));
            LoadRules();
        }

        public Calendar Calendar => calendar;

        public string CalendarName => calendar != null ? calendar.Name : String.Empty;

        public CalendarWHDef CalendarDef { get; private set; }

        public ScaleModel ScaleModel { get; }

        /// <summary>The rules of each user working in the calendar.</summary>
        public UserRulePresenter[] WHRuleModels => whRuleModels;

        /// <summary>The user whose working hours are edited.</summary>
        public User CurrentUser => parent.User;

        public Func<double> ActualWidthService { private get; set; }

        public Func<string, string, bool> QuestionMessageService { private get; set; }

        public bool CalendarWHEditAllowed => !parent.IsEditMode && parent.HasUserWHEditPermission(CalendarDef.CalendarId);

        public ICopyRulesModelParent CopyRuleDataManager => parent.CopyRuleDataManager;

        public bool IsEditMode => parent.IsEditMode;

        public Subject<RuleSelectInfo> SelectedRule => parent.SelectedRule;

        private double ScaleWidth => ActualWidthService != null ? ActualWidthService() : 0;

        public void Init(Dispatcher dispatcher, IObservable<EventPattern<SizeChangedEventArgs>> sizeChanged)
        {
            sizeSubscription?.Dispose();
            sizeSubscription = sizeChanged
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(dispatcher)
                .Subscribe(e => ScaleModel.ResizeScales(ScaleWidth));
        }

        public void InitializeScales()
        {
            ScaleModel.Render(0, ScaleWidth);
        }

        /// <summary>Zoom of all calendars together (the scales stay aligned).</summary>
        public void ZoomScales(bool clockwise)
        {
            parent.ZoomScales(clockwise);
        }

        public void Zoom(bool clockwise)
        {
            ScaleModel.Zoom(clockwise, ZOOM_DAYS, ScaleWidth);
        }

        /// <summary>Creates a rule of the kind for the user (or the edited user) from the date and opens it for editing.</summary>
        public void CreateNewRule(DateTime dateTime, WHRuleType type, User user = null)
        {
            User ruleUser = user ?? parent.User;
            WHRuleDef[] userRules;
            if (CalendarDef.UsersWHRules != null && CalendarDef.UsersWHRules.TryGetValue(ruleUser.AisId.ToString(), out userRules))
            {
                CheckNewRule(userRules ?? new WHRuleDef[0], dateTime.Date, type);
            }
            WHRuleDef rule = parent.CreateNewRule(CalendarDef.CalendarId, dateTime.Date, type, ruleUser);
            Reload();
            var presenter = whRuleModels.SelectMany(u => u.Rules).FirstOrDefault(r => r.Id == rule.Id);
            if (presenter != null)
            {
                SelectedRule.OnNext(new RuleSelectInfo(presenter, true));
            }
        }

        /// <summary>The calendar's definition is read again and the rules are rebuilt.</summary>
        public void Reload()
        {
            CalendarDef = parent.GetCalendarWHDefinition(CalendarDef.CalendarId);
            LoadRules();
        }

        public void CopyRuleToUser(User user, WHRuleDefPresenter wHRuleDefPresenter)
        {
            parent.CopyRuleToUser(user, wHRuleDefPresenter);
        }

        public ValidationResponse DeleteRule(WHRuleDef rule)
        {
            return parent.DeleteWHRule(rule.Id);
        }

        public User[] GetUsers()
        {
            return parent.GetUsers();
        }

        public void Dispose()
        {
            sizeSubscription?.Dispose();
            DisposeRules();
        }

        private static void CheckNewRule(WHRuleDef[] rules, DateTime date, WHRuleType type)
        {
            if (rules.Any(r => r.Type == type && r.StartDate.Date == date))
            {
                throw new SameRuleExistsException(string.Format("{0} {1:d}", type, date));
            }
            DateTime monday = date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
            if (type == WHRuleType.ONE_DAY && rules.Any(r => r.Type == WHRuleType.ONE_WEEK && r.StartDate.Date <= date && date < r.StartDate.Date.AddDays(7)))
            {
                throw new SameRuleLevelExistsException(string.Format("{0} {1:d}", type, date));
            }
            if (type == WHRuleType.ONE_WEEK && rules.Any(r => r.Type == WHRuleType.ONE_DAY && monday <= r.StartDate.Date && r.StartDate.Date < monday.AddDays(7)))
            {
                throw new SameRuleLevelExistsException(string.Format("{0} {1:d}", type, date));
            }
        }

        private void LoadRules()
        {
            DisposeRules();
            Dictionary<string, User> users = parent.GetUsers().GroupBy(u => u.AisId.ToString()).ToDictionary(g => g.Key, g => g.First());
            whRuleModels = (CalendarDef.UsersWHRules ?? new Dictionary<string, WHRuleDef[]>())
                .Where(kv => users.ContainsKey(kv.Key))
                .OrderBy(kv => users[kv.Key].Name)
                .Select(kv => new UserRulePresenter
                {
                    User = users[kv.Key],
                    Rules = WHRuleDefPresenter.GetRuleModelsFromRuleDefs(users[kv.Key], kv.Value ?? new WHRuleDef[0], ScaleModel, this)
                })
                .ToArray();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CalendarDef)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WHRuleModels)));
        }

        private void DisposeRules()
        {
            foreach (var rule in whRuleModels.SelectMany(u => u.Rules))
            {
                rule.Dispose();
            }
        }
    }
}
