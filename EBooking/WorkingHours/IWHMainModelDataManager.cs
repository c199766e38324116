namespace EBooking.WorkingHours
{
    /// <summary>
    /// Data access the rule editor hands on: WorkingHoursMainModel passes it to WorkingHoursModel,
    /// ActivityModel, EsUsersModel and ClickDocCalsModel, and reads the users from it.
    /// </summary>
    public interface IWHMainModelDataManager : IWorkingHoursModelDataManager, IActivityModelDataManager, IEsUsersModelDatamanager, IClickDocCalsModelDatamanager
    {
        new System.Collections.Generic.List<cz.valvivex.com.EBooking.User> GetUsers();
    }
}
