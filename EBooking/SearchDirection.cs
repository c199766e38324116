namespace EBooking
{
    /// <summary>Direction of the search for a free time (FindFreeTimeForActivity), in time order.</summary>
    public enum SearchDirection
    {
        Backward = -1,
        Forward = 1,
    }
}
