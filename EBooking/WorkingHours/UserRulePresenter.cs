/*
 * Plain holder that pairs a User with an array of rule presenters.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public class UserRulePresenter
    {
        public WHRuleDefPresenter[] Rules { get; set; }

        public User User { get; set; }
    }
}
