using System;

namespace EBooking.WorkingHours.Exceptions
{
    /// <summary>
    /// A rule of the same kind already covers the chosen period of the calendar.
    /// </summary>
    public class SameRuleExistsException : Exception
    {
        public SameRuleExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A rule already exists on the same level (rule type) for the chosen period of the calendar.
    /// </summary>
    public class SameRuleLevelExistsException : Exception
    {
        public SameRuleLevelExistsException(string message) : base(message)
        {
        }
    }
}
