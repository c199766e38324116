/*
 * Two alarm timing values, BEFORE_START as 0 and AFTER_START as 1.
 */
namespace dorvodor
{
    public enum VAlarmType
    {
        BEFORE_START = 0,
        AFTER_START = 1
    }
}
