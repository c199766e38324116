/*
 * Picks the data template for a rule item by its rule type and looks the template up by key among
 * the resources reachable from the item container.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public class RuleTemplateSelector : DataTemplateSelector
    {
        
        public override DataTemplate SelectTemplate(object itemModel, DependencyObject container)
        {
			var rule = itemModel as WHRuleDefPresenter;
			// For a non-rule item or an unlisted rule type, the key stays empty.
			string tmplKey = string.Empty;

			if (rule != null)
			{
				switch (rule.Type)
				{
					case WHRuleType.NORMAL:
						tmplKey = "normalruletemplate";
						break;
					case WHRuleType.ONE_WEEK:
						tmplKey = "oneweekruletemplate";
						break;
					case WHRuleType.ONE_DAY:
						tmplKey = "onedayruletemplate";
						break;
					case WHRuleType.EMPTY:
						tmplKey = "emptyruletemplate";
						break;
					default:
						break;
				}
			}
			var frameworkContainer = container as FrameworkElement;
			return frameworkContainer.FindResource(tmplKey) as DataTemplate;
        }
    }
}
