/*
 * The working-hours tab of the rule editor: the edited user, the overview of the user's calendars
 * with their rules (UserCalendarsPreviewModel) and the detail of the selected rule
 * (CalendarDetailModel). It reaches the server through the data manager: rules are created,
 * validated, saved, copied and deleted there. RulesChanged tells the main window to redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using cz.valvivex.com.EBooking;
using EBooking.EServices;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Holds the edited user and a Subject on which rule selections are published, and builds the
    /// preview and detail models as children that call back into it through their parent
    /// interfaces. Calls that change data go to the data manager; most of them then raise
    /// RulesChanged and call LoadData, which rebuilds the preview rows. The last published
    /// selection is remembered so the children can read it. Init must run before anything is shown:
    /// it routes the detail model's errors to ErrorMessageService and does the first load. Dispose
    /// ends the selection subscription and disposes both children.
    /// </summary>
    public class WorkingHoursModel : INotifyPropertyChanged, IDisposable, IUserCalendarsPreviewModelParent, ICalendarDetailParent, ICopyRulesModelParent
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(WorkingHoursModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(WorkingHoursModel).ToString(), "1");

        private readonly IWorkingHoursModelDataManager dataManager;
        private readonly IWorkingHoursMainModelParent parent;
        private readonly IDisposable lastSelectedRuleSubscription;
        private User user;
        private RuleSelectInfo lastSelectedRule;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A rule was created, changed, copied or deleted.</summary>
        public event EventHandler RulesChanged;

        public WorkingHoursModel(IWorkingHoursModelDataManager dataManager, string activeUserId, IWorkingHoursMainModelParent parent)
        {
            this.dataManager = dataManager;
            this.parent = parent;
            // The user is matched by the string form of its id; an id that matches no one leaves
            // the user null.
            user = dataManager.GetUsers().FirstOrDefault(u => u.AisId.ToString() == activeUserId);
            SelectedRule = new Subject<RuleSelectInfo>();
            // The subscription is made before the children are created, so every selection they
            // publish is stored in lastSelectedRule.
            lastSelectedRuleSubscription = SelectedRule.Subscribe(info => lastSelectedRule = info);
            UserCalendarsPreviewModel = new UserCalendarsPreviewModel(this);
            CalendarDetailModel = new CalendarDetailModel(this);
        }

        public UserCalendarsPreviewModel UserCalendarsPreviewModel { get; }

        public CalendarDetailModel CalendarDetailModel { get; }

        /// <summary>The user whose working hours are edited.</summary>
        public User User => user;

        public Subject<RuleSelectInfo> SelectedRule { get; }

        public RuleSelectInfo LastSelectedRule => lastSelectedRule;

        /// <summary>
        /// Edit mode belongs to the detail model; the preview rows read it through this property.
        /// </summary>
        public bool IsEditMode => CalendarDetailModel.IsEditMode;

        public ICopyRulesModelParent CopyRuleDataManager => this;

        public IEservicesModel Eservices => parent.Eservices;

        public IAppointmentConfig AppointmentConfig => dataManager.AppointmentConfig;

        public Calendar[] Calendars => dataManager.Calendars;

        public Action<ValidationError[]> ErrorMessageService { private get; set; }

        public Action<string, string> InfoMessageService { private get; set; }

        public void Init(Dispatcher dispatcher)
        {
            // A lambda is used, so a service assigned to ErrorMessageService after Init is still
            // reached.
            CalendarDetailModel.ErrorMessageService = errors => ErrorMessageService?.Invoke(errors);
            LoadData();
        }

        /// <summary>Reads the calendars and rules of the edited user again.</summary>
        public void LoadData()
        {
            UserCalendarsPreviewModel.LoadData();
        }

        /// <summary>Shows (selects) the rule the main window asked for; without one, the first rule of the user.</summary>
        public void ShowRule(WHInitInfo initInfo)
        {
            // The user is switched only when a requested id is given, differs from the current
            // user and matches a known user; an unknown id keeps the current user.
            if (initInfo != null && !string.IsNullOrEmpty(initInfo.UserID) && (user == null || user.AisId.ToString() != initInfo.UserID))
            {
                User requested = dataManager.GetUsers().FirstOrDefault(u => u.AisId.ToString() == initInfo.UserID);
                if (requested != null)
                {
                    SetActiveUser(requested);
                    LoadData();
                }
            }
            // An empty calendar id means all calendars. Only the edited user's rules are taken, or
            // the rules of all users when there is no edited user.
            var rules = UserCalendarsPreviewModel.AllCalendarsPreviewModels
                .Where(c => initInfo == null || initInfo.CalendarID == Guid.Empty || c.CalendarDef.CalendarId == initInfo.CalendarID)
                .SelectMany(c => c.WHRuleModels)
                .Where(u => user == null || u.User.AisId == user.AisId)
                .SelectMany(u => u.Rules);
            // With a rule id, only that exact rule can be chosen; if it is missing, nothing is.
            // Without one, the rule whose period contains today is chosen, with the end date
            // excluded, or else the first rule. For example, with rules covering days 1 to 8 and 8
            // to 15 of a month, day 8 picks the second.
            WHRuleDefPresenter rule = initInfo != null && initInfo.RuleID != Guid.Empty
                ? rules.FirstOrDefault(r => r.Id == initInfo.RuleID)
                : rules.FirstOrDefault(r => r.StartDate <= DateTime.Today && DateTime.Today < r.EndDate) ?? rules.FirstOrDefault();
            if (rule != null)
            {
                // Published only when a rule was found; otherwise the previous selection stays.
                SelectedRule.OnNext(new RuleSelectInfo(rule, false, true));
            }
        }

        public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            if (parent.Eservices != null)
            {
                parent.Eservices.SynchronizeCalendarClick(dispatchedMessage);
            }
        }

        #region IUserCalendarsPreviewModelParent

        public CalendarWHDef AddCalendarToUserCalendars(Guid calendarID)
        {
            // The server call needs an edited user. The definition is read after the add, so it
            // reflects the calendar just added.
            dataManager.AddCalendarToUserCalendars(user.AisId.ToString(), calendarID);
            return dataManager.GetCalendarWHDefinition(calendarID);
        }

        /// <summary>Copies the rule to the same day and kind of rule of another user in the same calendar.</summary>
        public void CopyRuleToUser(User targetUser, WHRuleDefPresenter rule)
        {
            // An empty rule of the same day and kind is created for the target user first, and
            // then the source rule's definition is copied onto it by id.
            WHRuleDef target = dataManager.CreateWHRule(rule.CalendarId, targetUser.AisId.ToString(), rule.StartDate, rule.Type);
            ValidationResponse response = dataManager.CopyRuleDefinitionToAnotherRule(dataManager.GetCalendarWHDefinition(rule.CalendarId), rule.Id, target.Id);
            // The reload runs even when the copy failed, because the target rule was already
            // created.
            ReportAndReload(response);
        }

        public WHRuleDef CreateWHRule(Guid calendarid, DateTime dateTime, WHRuleType type, User ruleUser)
        {
            // Without a rule user, the edited user owns the rule. Only RulesChanged is raised
            // here; CalendarPreviewItemModel reloads after calling this.
            WHRuleDef rule = dataManager.CreateWHRule(calendarid, (ruleUser ?? user).AisId.ToString(), dateTime, type);
            OnRulesChanged();
            return rule;
        }

        public ValidationResponse DeleteWHRule(Guid ruleid)
        {
            ValidationResponse response = dataManager.DeleteWHRule(ruleid);
            // On failure nothing is reloaded, and the response goes back to the caller to report.
            if (response.IsValid)
            {
                OnRulesChanged();
                LoadData();
            }
            return response;
        }

        public Calendar[] GetCalendars() => dataManager.Calendars;

        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId) => dataManager.GetCalendarWHDefinition(calendarId);

        /// <summary>Calendars in which the edited user has working-hours definitions.</summary>
        public Calendar[] GetUserActiveCals()
        {
            if (user == null)
            {
                return new Calendar[0];
            }
            // The set holds the calendar ids of the user's definitions. Calendars come back in the
            // order of dataManager.Calendars, and ids with no known calendar are skipped.
            var ids = new HashSet<Guid>(dataManager.GetCalendarWHDefinitionsByUser(user.AisId.ToString()).Select(d => d.CalendarId));
            return dataManager.Calendars.Where(c => ids.Contains(c.Id)).ToArray();
        }

        public User[] GetUsers() => dataManager.GetUsers().ToArray();

        public AvatarDef[] GetUsersAvatars(string[] userids) => dataManager.GetUsersAvatars(userids);

        public WHExceptionDef[] GetWHExceptionsV(Guid[] sourceIDs) => dataManager.GetWHExceptionsV(sourceIDs);

        /// <summary>The logged user may define working hours of the calendar.</summary>
        public bool HasUserWHEditPermission(Guid calendarID)
        {
            // Only the Successful flag of the role check counts.
            return dataManager.IsLoggedUserInRole(EbookingContract.PermissionRole.WorkingHoursCalendarContributor, null, null, calendarID).Successful;
        }

        public void RemoveCalendarFromUserCalendars(Guid calendarID)
        {
            // No reload happens here; UserCalendarsPreviewModel rebuilds its rows after calling
            // this.
            dataManager.RemoveCalendarFromUserCalendars(user.AisId.ToString(), calendarID);
            OnRulesChanged();
        }

        public void SetActiveUser(User newUser)
        {
            // Only the field and its notification change; the callers (ShowRule and
            // UserCalendarsPreviewModel.SetActiveUser) reload afterwards.
            user = newUser;
            OnPropertyChanged(nameof(User));
        }

        #endregion

        #region ICalendarDetailParent

        public void DeleteUserActivityGroup(Guid groupid) => dataManager.DeleteUserActivityGroup(groupid);

        public CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid) => dataManager.GetCalendarWHDefinitionsByUser(userid);

        public List<Category> GetCategories() => dataManager.GetCategories();

        public GlobalActivityDef[] GetGlobalActivities() => dataManager.GetGlobalActivities();

        public UserActivityDef[] GetUserActivities() => dataManager.GetUserActivities(user.AisId.ToString());

        public ActivityGroup[] GetUserActivityGroups() => dataManager.GetUserActivityGroups(user.AisId.ToString());

        /// <summary>
        /// Reads the whole calendar definition and returns only its rules per user, keyed by the
        /// user id string.
        /// </summary>
        public Dictionary<string, WHRuleDef[]> GetUsersWHRules(Guid calendarid) => dataManager.GetCalendarWHDefinition(calendarid).UsersWHRules;

        public void RefreshUserDefinitions() => LoadData();

        /// <summary>Validates and saves the rule on the server; errors go to the given service.</summary>
        public bool SaveRule(WHRuleDefPresenter currentRule, Action<ValidationError[]> errorMessageService)
        {
            // The current definition is read first, and the rule's dirty copy is validated and
            // saved against it.
            CalendarWHDef calendarDef = dataManager.GetCalendarWHDefinition(currentRule.CalendarId);
            ValidationResponse response = dataManager.SetWHRule(calendarDef, currentRule.GetDirtyWhRuleDef());
            if (!response.IsValid)
            {
                // Errors go to the given service rather than ErrorMessageService, and nothing is
                // reloaded.
                errorMessageService?.Invoke(response.Errors);
                return false;
            }
            OnRulesChanged();
            LoadData();
            return true;
        }

        public void SetUserActivity(UserActivityDef uadef) => dataManager.SetUserActivity(uadef);

        public void SetUserActivityGroup(ActivityGroup userActivityGroup) => dataManager.SetUserActivityGroup(userActivityGroup);

        #endregion

        #region ICopyRulesModelParent

        /// <summary>
        /// The explicit implementation returns the data manager's list, while the public GetUsers
        /// returns an array built from it.
        /// </summary>
        List<User> ICopyRulesModelParent.GetUsers() => dataManager.GetUsers();

        public WHRuleDef CreateWHRule(Guid calendarid, string userid, DateTime dateTime, WHRuleType type)
        {
            return dataManager.CreateWHRule(calendarid, userid, dateTime, type);
        }

        /// <summary>Copies the definition of a rule to each of the target rules of the calendar.</summary>
        public ValidationResponse CopyRuleDefinitionToAnotherRule(Guid calendarToCreateRulesID, string userid, Guid whRuleFromId, Guid[] whRulesToId)
        {
            // The result starts valid and becomes invalid at the first failing target. The loop
            // does not stop on failure and gathers the errors of every failing target. For
            // example, with three targets where only the second fails, the result is invalid and
            // holds only the second target's errors.
            var result = new ValidationResponse(true);
            foreach (Guid targetId in whRulesToId)
            {
                // The calendar definition is read again for each target.
                ValidationResponse response = dataManager.CopyRuleDefinitionToAnotherRule(dataManager.GetCalendarWHDefinition(calendarToCreateRulesID), whRuleFromId, targetId);
                if (!response.IsValid)
                {
                    result.IsValid = false;
                    foreach (ValidationError error in response.Errors)
                    {
                        result.AddError(error);
                    }
                }
            }
            // RulesChanged is raised and the data reloaded once, after all targets, whatever the
            // outcome.
            OnRulesChanged();
            LoadData();
            return result;
        }

        public ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate)
        {
            return dataManager.ValidateWHRule(originalCalendarDef, calendarDefForValidation, whRuleToUpdate);
        }

        #endregion

        public void Dispose()
        {
            // Ends the selection subscription first, then disposes the detail and preview
            // children.
            lastSelectedRuleSubscription.Dispose();
            CalendarDetailModel.Dispose();
            UserCalendarsPreviewModel.Dispose();
        }

        /// <summary>
        /// Errors are shown, but the reload still runs, because a failed copy can leave behind a
        /// target rule that was already created.
        /// </summary>
        private void ReportAndReload(ValidationResponse response)
        {
            if (!response.IsValid)
            {
                ErrorMessageService?.Invoke(response.Errors);
            }
            OnRulesChanged();
            LoadData();
        }

        private void OnRulesChanged()
        {
            RulesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
