/*
 * Composes the working-hours screen from a WorkingHoursModel, an ActivityModel, a
 * ClickDocCalsModel and, when the parent offers e-services, an EsUsersModel, all built in the
 * constructor over one data manager. The constructor also picks whose working hours are shown
 * first from the logged user's role. Init must be called with the UI dispatcher before a rule
 * request takes effect; until then ShowRule only stores the request. Rule changes in
 * WorkingHoursModel make the parent refresh its calendar, and dispatcher shutdown disposes the
 * models.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;

using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.ComponentModel;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace EBooking.WorkingHours
{
    public class WorkingHoursMainModel : IActivityModelParent, IDisposable, IEsUsersModelParent, IClickDocCalsModelParent
    {




        [Bindable(true)]
        public ActivityModel ActivityModel { get; set; }
        public Subject<bool> CalendarDetailEditModeSubject { get { return WorkingHoursModel.CalendarDetailModel.CalendarDetailEditModeSubject;}}

        [Bindable(true)]
        public ClickDocCalsModel ClickDocCalModel { get; set; }
        public IEservicesModel Eservices { get { return parent.Eservices; } }
        [Bindable(true)]
        public EsUsersModel EsUserModel { get; set; }
        public bool? FullScreenWithVisiblePanel { get { return parent.FullScreenWithVisiblePanel; } }
        /// <summary>
        /// Evaluated live, while EsUserModel is created only if e-services exist at construction;
        /// otherwise EsUserModel stays null.
        /// </summary>
        [Bindable(true)]
        public Boolean IsEsEnabled { get { return parent.Eservices != null; } }

        public Boolean IsLoggedUserAdmin 
        {
            get
            {
                    return true;
            }
        }

        public Func<String, String, bool> QuestionMessageService { private get; set; }
        [Bindable(true)]
        public WorkingHoursModel WorkingHoursModel { get; set; }

        private IWHMainModelDataManager dataManager;
        private WHInitInfo initInfo;
        private Boolean isInitialized;
        private String loggedUserID;
        private IWorkingHoursMainModelParent parent;


        public WorkingHoursMainModel(IWHMainModelDataManager dataManager, String loggedUserid, IWorkingHoursMainModelParent parent)
        {
            this.dataManager = dataManager;
            this.parent = parent;
            loggedUserID = loggedUserid;


            // Chooses the active working-hours user. A role "S" user with an ICP value gets that
            // ICP. Role "S" without ICP, role "O", or an id matching no user falls back to the
            // first user whose upper-cased role is a substring of "VLZ", so "v" or "LZ" match and
            // empty roles do not. With no such user, or with any other role, the logged user's own
            // id is used.
            var users = dataManager.GetUsers();
            var loggedUser = users.FirstOrDefault(u => u.AisId.ToString() == loggedUserid);
            var activeUserId = loggedUserid;

            if (loggedUser != null)
            {
                if (loggedUser.Role == "S")
                {
                    if(string.IsNullOrEmpty(loggedUser.ICP)) //super logged as default - take first VLZ user
                    {
                        activeUserId = users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Role) && "VLZ".Contains(u.Role.ToUpper()))?.AisId.ToString() ?? activeUserId;
                    }
                    else
                    {
                        activeUserId = loggedUser.ICP.ToString(); //take as ACTIVE WH user
                    }
                }
                else if (loggedUser.Role == "O")
                {
                    activeUserId = users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Role) && "VLZ".Contains(u.Role.ToUpper()))?.AisId.ToString() ?? activeUserId;
                }
            }
            else
            {
                activeUserId = users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Role) && "VLZ".Contains(u.Role.ToUpper()))?.AisId.ToString() ?? activeUserId;
            }


            


            // ActivityModel receives the logged user's id, not the chosen active one.
            WorkingHoursModel = new WorkingHoursModel(dataManager, activeUserId, parent);
            WorkingHoursModel.RulesChanged += WorkingHoursModel_RulesChanged;
            ActivityModel = new ActivityModel(this, dataManager, loggedUserid);
            if (IsEsEnabled)
            {
                EsUserModel = new EsUsersModel(this, dataManager);
            }

            ClickDocCalModel = new ClickDocCalsModel(this, dataManager);
        }

        /// <summary>
        /// Detaches the RulesChanged handler before disposing WorkingHoursModel and nulls both
        /// models, so a repeated call, such as from dispatcher shutdown after an explicit Dispose,
        /// skips them.
        /// </summary>
        public void Dispose()
        {
            if(WorkingHoursModel != null)
            {
                WorkingHoursModel.RulesChanged -= WorkingHoursModel_RulesChanged;
            }
            if(ActivityModel != null)
            {
                ActivityModel.Dispose();
                ActivityModel = null;
            }

            if(WorkingHoursModel != null)
            {
                WorkingHoursModel.Dispose();
                WorkingHoursModel = null;
            }
        }
        /// <summary>
        /// Initializes both sub-models, then marks the model ready and shows any rule stored by an
        /// earlier ShowRule, or passes null if none was stored.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {

            WorkingHoursModel.Init(dispatcher);
            ActivityModel.Init(dispatcher);

            isInitialized = true;
            ShowRuleInternal();

            dispatcher.ShutdownStarted += (s, e) => { Dispose(); };
        }

        /// <summary>
        /// Outside edit mode closing is always allowed. In edit mode a non-forced close first only
        /// hides an open day-segment editor and returns false; otherwise the user is asked, and
        /// with no QuestionMessageService set the close proceeds.
        /// </summary>
        public Boolean IsReadyToClose(Boolean forceClose)
        {
            var close = true;
            if (WorkingHoursModel.CalendarDetailModel.IsEditMode)
            {
                if (!forceClose && WorkingHoursModel.CalendarDetailModel.NewDaysegmentModel.IsVisible)
                {
                    WorkingHoursModel.CalendarDetailModel.NewDaysegmentModel.Close();
                    close = false;
                }
                else if (QuestionMessageService != null)
                {
                    close = QuestionMessageService.Invoke("Varování", "Nebyly uloženy všechny změny. Přesto zavřít?");
                }

            }

            return close;
        }

        /// <summary>
        /// Before Init the request is only stored; afterwards it is shown at once, and
        /// ShowRuleInternal clears it so it is not replayed.
        /// </summary>
        public void ShowRule(WHInitInfo initInfo)
        {
            this.initInfo = initInfo;
            ShowRuleInternal();
        }

        public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            if (parent != null && parent.Eservices != null)
            {
                parent.Eservices.SynchronizeCalendarClick(dispatchedMessage);
            }
        }

        private void LoadData()
        {
            ActivityModel.RefreshData();
            WorkingHoursModel.LoadData();
        }

        private void ShowRuleInternal()
        {
            if (isInitialized)
            {
                WorkingHoursModel.ShowRule(initInfo);
                initInfo = null;
            }
        }

        private void WorkingHoursModel_RulesChanged(object sender, EventArgs e)
        {
            parent.RefreshCalendar();
        }
    }


    /// <summary>
    /// Rule request passed to WorkingHoursModel.ShowRule, naming a calendar, a rule and a user.
    /// </summary>
    public class WHInitInfo
    {
        public Guid CalendarID { get; set; }
        public Guid RuleID { get; set; }
        public String UserID { get; set; }
    }

}
