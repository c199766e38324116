/*
 * Lets the user switch the active user: the arrow button opens a UserSearch popup near the
 * control's top-left corner, and a returned User goes to the ActiveUserModel in DataContext
 * through SetActiveUser.
 */
using System.Windows;
using System.Windows.Controls;
using EBooking;
using CxControls;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for ActiveUser.xaml
	/// </summary>
	public partial class ActiveUser : UserControl
	{
		public ActiveUser()
		{
			InitializeComponent();
		}

		private void arrowUserListButton_Click(object sender, RoutedEventArgs e)
		{
			// PointToScreen needs a presentation source, so clicks are ignored while the control
			// is not shown.
			if (PresentationSource.FromVisual(this) == null)
				return;
			FrameworkElement fe = this;
			var loc = PointToScreen(new Point(-20, -17));
			if (DataContext is ActiveUserModel model)
			{
				UserSearch ed = new UserSearch(model);
				var res = fe._ShowAsEmptyWnd(ed, loc, QuitMode.Escape | QuitMode.ClickOut, AnimationMode.SlideFromLeft, 500);
				if (res != null)
				{
					var usr = (User)res;
					model.SetActiveUser(usr);
				}
			}
		}
	}	// class ActiveUser
}	// namespace EBooking.WorkingHours
