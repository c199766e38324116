/*
 * Carries a working-hours rule presenter with two flags saying whether it should be opened for
 * editing and scrolled into view; the shorter constructors set the missing flags to false.
 */
using System.Windows.Threading;
using EBooking.WorkingHours;

namespace EBooking.WorkingHours
{
    public class RuleSelectInfo
    {
        #region Constructors

        public RuleSelectInfo(WHRuleDefPresenter rule) : this(rule, false, false)
        {
        }

        public RuleSelectInfo(WHRuleDefPresenter rule, bool edit) : this(rule, edit, false)
        {
        }

        public RuleSelectInfo(WHRuleDefPresenter rule, bool edit, bool scroll)
        {
            this.Rule = rule;
            this.EditRule = edit;
            this.ScrollToRule = scroll;
        }

        #endregion Constructors

        #region Properties

        public bool EditRule { get; set; }

        public WHRuleDefPresenter Rule { get; set; }

        public bool ScrollToRule { get; set; }

        #endregion Properties
    }
}
