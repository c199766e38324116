namespace EBooking.WorkingHours
{
    /// <summary>
    /// Owner of the ClickDoc calendars tab (WorkingHoursMainModel).
    /// </summary>
    public interface IClickDocCalsModelParent
    {
    }
}
