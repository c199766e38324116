/*
 * Gives a WH rule model its edit mode, the selected-rule Subject, a copy-rule data manager, users,
 * and copy and delete operations for a rule.
 */
using cz.valvivex.com.EBooking;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface IWHRuleModelParent
    {
        ICopyRulesModelParent CopyRuleDataManager { get; }
        bool IsEditMode { get; }
        Subject<RuleSelectInfo> SelectedRule { get; }

        void CopyRuleToUser(User user, WHRuleDefPresenter wHRuleDefPresenter);
        ValidationResponse DeleteRule(WHRuleDef rule);
        User[] GetUsers();
    }
}
