/*
 * Adds rendered and current scale widths to the scale part parent contract.
 */
namespace EBooking.WorkingHours
{
    public interface IScaleModel : IScalePartParent
    {
        double ActualRenderedWidth { get; }
        double CurrentScaleWidth { get; }
    }
}
