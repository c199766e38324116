/*
 * Calendar control orientation, Horizontal zero and Vertical one.
 */
namespace EBooking
{
    public enum OrientationSwitchItemType
    {
        Horizontal = 0,

        Vertical = 1,
    }
}
