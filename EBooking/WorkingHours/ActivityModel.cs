using cz.valvivex.com.EBooking;
using EbookingContract.WorkingHours;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using EbookingContract;

namespace EBooking.WorkingHours
{
  /// <summary>
  /// DataContext of controls used to view and edit global and user activities.
  /// </summary>
  public class ActivityModel : IGlobalActivitiesModelParent, IDisposable
  {
    // ReSharper disable once InconsistentNaming
    private cz.valvivex.com.EBooking.User _user;
    private IActivityModelDataManager dataManager;

    private IActivityModelParent parent;

    /// <summary>
    /// Create new instance.
    /// </summary>
    /// <param name="parent">Model for controls calling this instance.</param>
    /// <param name="initialUserId">Initial value of <see cref="User"/></param>
    /// <param name="dataManager">Object enabling interaction with server</param>
    public ActivityModel(IActivityModelParent parent, IActivityModelDataManager dataManager,
                         string initialUserId)
    {
      this.dataManager = dataManager;
      this.parent = parent;

      _user = dataManager.GetUsers().FirstOrDefault(u => u.AisId.ToString() == initialUserId);

      GlobalActivitiesModel = new GlobalActivitiesModel(this);
    }

    /// <summary>
    /// Get subject providing the edit mode of the calendar detail.
    /// </summary>
    public Subject<bool> CalendarDetailEditModeSubject => parent.CalendarDetailEditModeSubject;

    /// <summary>
    /// Get array of all calendars available.
    /// </summary>
    public Calendar[] Calendars
    {
      get
      {
        return dataManager.Calendars;
      }
    }

    /// <summary>
    /// Get model for global activities controls.
    /// </summary>
    [System.ComponentModel.Bindable(true)]
    public GlobalActivitiesModel GlobalActivitiesModel { get; private set; }

    /// <summary>
    /// Get true, if esMed are currently enabled.
    /// </summary>
    public bool IsEsEnabled => parent.IsEsEnabled;

    /// <summary>
    /// True, if logged user is allowed to change data.
    /// </summary>
    public bool IsLoggedUserActivityContributor
    {
      get
      {
        return dataManager.IsLoggedUserInRole(EbookingContract.PermissionRole.ActivityAndCategoriesContributor, null, null, Guid.Empty).Successful;
      }
    }

    /// <summary>
    /// True, if logged user is admin.
    /// </summary>
    public bool IsLoggedUserAdmin => parent.IsLoggedUserAdmin;

    /// <summary>
    /// Get/Set selected user.
    /// </summary>
    public cz.valvivex.com.EBooking.User User
    {
      get
      {
        return _user;
      }
      set
      {
        _user = value;
      }
    }

    /// <summary>
    /// Deletes esActivity.
    /// </summary>
    public void DeleteEsActivity(Guid esactivity)
    {
      dataManager.DeleteEsActivity(esactivity);
    }

    /// <summary>
    /// Deletes activity.
    /// </summary>
    /// <param name="globalActId">Activity ID</param>
    public void DeleteGlobalActivity(Guid globalActId)
    {
      dataManager.DeleteGlobalActivity(globalActId);
    }

    /// <summary>
    /// Deletes activity.
    /// </summary>
    /// <param name="activityId">Activity ID</param>
    public void DeleteUserActivity(Guid activityId)
    {
      dataManager.DeleteUserActivity(activityId);
    }

    /// <summary>
    /// Release unamanaged resources.
    /// </summary>
    public void Dispose()
    {
      if (GlobalActivitiesModel != null)
      {
        GlobalActivitiesModel.Dispose();
        GlobalActivitiesModel = null;
      }
    }

    /// <summary>
    /// Get working hour definition of calendar.
    /// </summary>
    /// <param name="calendarId">Calendar of which the definitions shall be returned.</param>
    public CalendarWHDef GetCalendarWHDefinition(Guid calendarId)
    {
      return dataManager.GetCalendarWHDefinition(calendarId);
    }

    /// <summary>
    /// Get working hour definition of calendars.
    /// </summary>
    /// <param name="calendarIds">Calendars by which the definitions shall be returned.</param>
    public CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds)
    {
      return dataManager.GetCalendarWHDefinitions(calendarIds);
    }

    /// <summary>
    /// Prepares working hour definitions of calendars.
    /// </summary>
    public void PrepareCalendarsWHDefinitions()
    {
      dataManager.PrepareCalendarsWHDefinitions();
    }

    /// <summary>
    /// Get categories available for calendar activities. 
    /// </summary>
    public List<Category> GetCategories()
    {
      return dataManager.GetCategories();
    }

    /// <summary>
    /// Get array of all clickDoc activities.
    /// </summary>
    public ClickDocActivityDef[] GetClickDocActivities()
    {
      return dataManager.GetClickDocActivities();
    }

    /// <summary>
    /// Get array of all esActivities.
    /// </summary>
    public EsActivityDef[] GetEsActivities()
    {
      return dataManager.GetEsActivities();
    }

    /// <summary>
    /// Get array of all global activities.
    /// </summary>
    public GlobalActivityDef[] GetGlobalActivities()
    {
      return dataManager.GetGlobalActivities();
    }

    /// <summary>
    /// Get array of all activities of selected user.
    /// </summary>
    public UserActivityDef[] GetUserActivities()
    {
      return User == null ? new UserActivityDef[0] : dataManager.GetUserActivities(User.AisId.ToString());
    }

    /// <summary>
    /// Get array of user activities belonging to the global activity.
    /// </summary>
    public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId)
    {
      return dataManager.GetUserActivitiesByGlobalActivity(globalActId);
    }

    /// <summary>
    /// Gets all user
    /// </summary>
    /// <returns>Array of Users</returns>
    public User[] GetUsers()
    {
      return dataManager.GetUsers().ToArray().Union(new User[] { UniversalWHUser.GetUser() }).ToArray();
    }

    /// <summary>
    /// Initialize data required for the instance run.
    /// </summary>
    public void Init(Dispatcher dispatcher)
    {
      GlobalActivitiesModel.Init(dispatcher);
    }

    /// <summary>
    /// Refresh data.
    /// </summary>
    public void RefreshData()
    {
      if (GlobalActivitiesModel != null)
      {
        GlobalActivitiesModel.Refresh();
      }
    }

    /// <summary>
    /// Update clickDoc activity.
    /// </summary>
    /// <param name="clickDocActivity">Clickdoc activity to be applied.</param>
    public void SetClickDocActivity(ClickDocActivityDef clickDocActivity)
    {
      dataManager.SetClickDocActivity(clickDocActivity);
    }

    /// <summary>
    /// Update esActivity.
    /// </summary>
    /// <param name="esActivityDef">esActivity to be applied.</param>
    public void SetEsActivity(EsActivityDef esActivityDef)
    {
      dataManager.SetEsActivity(esActivityDef);
    }

    /// <summary>
    /// Update global activity.
    /// </summary>
    /// <param name="activity">Global activity to be applied.</param>
    public void SetGlobalActivity(GlobalActivityDef activity)
    {
      dataManager.SetGlobalActivity(activity);
    }

    /// <summary>
    /// Update user activity.
    /// </summary>
    /// <param name="activity">User activity to be applied.</param>
    public void SetUserActivity(UserActivityDef activity)
    {
      if (User != null)
      {
        activity.OwnerUserID = User.AisId.ToString();
        dataManager.SetUserActivity(activity);
      }
    }
  }
}
