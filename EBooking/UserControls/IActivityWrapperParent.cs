/*
 * Lets an activity ask its owner whether it is the last in its group.
 */
namespace EBooking.UserControls
{
    public interface IActivityWrapperParent 
    {
        bool IsActivityLastInGroup(ActivityWrapper activity);
    }
}
