/*
 * Shows the active user's personal calendar and registered calendars in a scroller, and scrolls to
 * a rule whenever the model selects one with scrolling requested. After the DataContext changes,
 * the control subscribes to the model's rule selection stream on the dispatcher and also scrolls
 * to the last selected rule; Dispose ends the subscription. A button opens a user search window
 * and makes the chosen user active.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CxControls;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for UserCalendarsPreview.xaml
	/// </summary>
	public partial class UserCalendarsPreview : UserControl, IDisposable
	{
		/// <summary>
		/// Holds the selection subscription so Dispose can end it.
		/// </summary>
		IDisposable selectedRuleScrollDescription;

		public UserCalendarsPreview()
		{
			InitializeComponent();

			this.DataContextChanged += (sender, e) =>
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
						{
							selectedRuleScrollDescription?.Dispose();
							selectedRuleScrollDescription = null;
							var dtx = this.DataContext as UserCalendarsPreviewModel;
							if (dtx != null)
							{
								selectedRuleScrollDescription = dtx.SelectedRule.Where(ruleselect => ruleselect.Rule != null && ruleselect.ScrollToRule).
									ObserveOn(this.Dispatcher).Subscribe(ruleinfo =>
									{
										ScrollToRule(ruleinfo);
									});
								ScrollToRule(dtx.LastSelectedRule);
							}
						}));
				};
		}

		public void Dispose()
		{
			if (selectedRuleScrollDescription != null)
			{
				selectedRuleScrollDescription.Dispose();
				selectedRuleScrollDescription = null;
			}
		}

		private void arrowUserListButton_Click(object sender, RoutedEventArgs e)
		{
			if (PresentationSource.FromVisual(this) == null)
				return; //do not show the menu //not in pre-designer
			FrameworkElement frmWorkingHours = this;
			// Places the search window 20 pixels left of and 7 pixels below the control's top-left
			// corner.
			Point locationMessageBubbles = this.PointToScreen(new Point(-20, 7));
			var models = this.DataContext as IUserSearchModel;
			if (models != null)
			{
				var search = new UserSearch(models);
				var user = frmWorkingHours._ShowAsEmptyWnd(search, locationMessageBubbles, QuitMode.Modal, AnimationMode.None, animationTime: 500);

				if (user != null)
				{
					models.SetActiveUser((cz.valvivex.com.EBooking.User)user);

				}
			}

		}

		private void ScrollToRule(RuleSelectInfo ruleinfo)
		{
			if (ruleinfo != null && ruleinfo.ScrollToRule)
			{
				//found rule is on activeUserModel
				var models = this.DataContext as UserCalendarsPreviewModel;
				// Finds the calendar that has a rule model whose user AisId, compared as text,
				// equals the rule's user ID and that contains a rule with the same Id.
				var found = models.AllCalendarsPreviewModels.FirstOrDefault(cal => (cal.
					WHRuleModels.FirstOrDefault(userrules => userrules.User.AisId.ToString() == ruleinfo.Rule.UserID)?.Rules.Any(r => r.Id == ruleinfo.Rule.Id) ?? false));

				if (found != null)
				{
					if (models.UserPersonalCalendarPreviewModel != null && found.Equals(models.UserPersonalCalendarPreviewModel))
					{
						scrollCalendarPrevies.ScrollToTop();
					}
					else
					{
						// The offset is estimated from fixed row heights: the personal calendar
						// takes 35 per rule plus 85, or 15 when there is none, and each registered
						// calendar before the found one adds 35 per rule plus 70. For example, a
						// personal calendar with 2 rules and one earlier calendar with 3 rules
						// give 155 + 175 = 330.
						double heighUserCal = 15;
						//computing of placing in scroller 
						if (models.UserPersonalCalendarPreviewModel != null)
							heighUserCal = models.UserPersonalCalendarPreviewModel.CalendarDef.UsersWHRules.Count * 35 + 85;
						var calRg = models.RegisteredCalendarsPreviewModels;
						for (var i = 0; i < calRg.Count; i++)
						{
							var cal = calRg.ElementAt(i);
							if (cal.Equals(found))
								break;
							//35 per rule plus 70 for the separators of each calendar
							heighUserCal = heighUserCal + ((cal.CalendarDef.UsersWHRules.Count * 35) + 70);
						}
						scrollCalendarPrevies.ScrollToVerticalOffset(heighUserCal);
					}
				}
			}

		}
	}
}
