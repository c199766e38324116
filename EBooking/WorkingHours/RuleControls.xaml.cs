/*
 * Shows a context menu for a rule control and carries out the chosen action. The rule presenter
 * comes from the control's DataContext. The menu window returns the name of the clicked button,
 * and that name is matched against the button names in RuleMenu. Delete asks for confirmation and
 * lists any collisions the deletion would cause. Edit and show open the rule, and copy opens a
 * copy dialog whose caption depends on the rule type.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;
using EBooking.WorkingHours.RuleControls;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
	public class RuleControlsHelper
	{
		public void ShowMenu(MouseButtonEventArgs e, UserControl uc)
		{
			var rule = uc.DataContext as WHRuleDefPresenter;
			// Nothing is shown when the DataContext is not a rule presenter or when rule
			// operations are disabled.
			if (rule != null && rule.RuleOperationsEnabled)
			{
				Point positionInControl = e.GetPosition(uc);
				Point positionOnScreen = uc.PointToScreen(positionInControl);
				// Places the menu 35 pixels up and left of the click; for example, a click at
				// screen (500, 300) opens it at (465, 265).
				positionOnScreen.X -= 35;
				positionOnScreen.Y -= 35;
				RuleMenu rm = new RuleMenu();
				// Without calendar edit permission only the show button stays visible.
				Visibility vis = rule.CalendarWHEditAllowed ? Visibility.Visible : Visibility.Collapsed;
				rm.copyBtn.Visibility = vis;
				rm.editBtn.Visibility = vis;
				rm.deleteBtn.Visibility = vis;
				
				// A null result becomes an empty string, and so does RuleMenu's mouse-leave close,
				// so no branch runs.
				var resp = (string)uc._ShowAsEmptyWnd(rm, positionOnScreen, QuitMode.ByMouseRightClick) ?? String.Empty;
				
				if (!String.IsNullOrEmpty(resp))
				{
					if (resp == "deleteBtn")
					{
						CxButton butt = (CxButton)uc._ShowAsMessageBub("Zrušit pravidlo?", rule.ToString(), new List<CxButton>() 
						{ CxButton.Yes, CxButton.No }, CxMessageIcons.Delete,
						 ParkingMode.TargetBottom, QuitMode.Modal);
						if (butt != null && butt.SysName == CxButton.Yes.SysName) //smazat
						{
							var validationResponse = rule.DeleteRule();
							// A rejected deletion lists each validation error message on its own
							// line in an error box.
							if (!validationResponse.IsValid)
							{
								string errStr = "Pravidlo nelze odstranit. Po odstránení pravidla by vznikli následující kolize:" + Environment.NewLine;
                                foreach(var r in validationResponse.Errors)
                                    errStr += $"{r.Message}{Environment.NewLine}";
								uc._ShowAsMessageBox("Chyba validace", errStr, new List<CxButton>() { CxButton.OK }, CxMessageIcons.Error);
								return;
							}
						}
					}
					else if (resp == "editBtn")
					{
						rule.ShowRule(true);
					}
					else if (resp == "showBtn")
					{
						rule.ShowRule(false);
					}
					else if (resp == "copyBtn")
					{
						CopyRuleControl copyRuleControl = new CopyRuleControl();
						var copyRuleModel = new CopyRulesModel(rule.CopyRuleDataManager, rule);
						copyRuleControl.DataContext = copyRuleModel;
						string captionStr = "Kopírovat pravidlo bez časového omezení";
						// The caption starts as the normal-rule text and is replaced for one-week
						// and one-day rules.
						if (rule.Type == WHRuleType.ONE_WEEK)
							captionStr = "Kopírovat týdenní výjimku";
						else if (rule.Type == WHRuleType.ONE_DAY)
							captionStr = "Kopírovat denní výjimku";

						uc._ShowAsMessageBub(captionStr, copyRuleControl,
							new List<CxButton>(), CxMessageIcons.Insert, ParkingMode.PointRightBottom, QuitMode.Modal);
					}
				}

			}
		}
	}
}
