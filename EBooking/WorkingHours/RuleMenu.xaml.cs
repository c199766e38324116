/*
 * A popup menu whose buttons close the hosting window with the clicked button's name as the
 * result; moving the mouse out of the menu closes it with an empty result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for RuleMenu.xaml
	/// </summary>
	public partial class RuleMenu : UserControl
	{
		public RuleMenu()
		{
			InitializeComponent();
		}

		void close()
		{
			//kontrola takhle protoze je to zavirano i pro jine menus
			if (this._IsMyWndReady())
				this._QuitMyWnd("", AnimationMode.None);
		}

		private void CxContent_MouseLeave(object sender, MouseEventArgs e)
		{
			close();
		}

		private void fceBt_Click(object sender, RoutedEventArgs e)
		{
			// These names are the strings RuleControlsHelper compares against.
			string response = ((Button)sender).Name;
			this._QuitMyWnd(response, AnimationMode.None);
		}
	}
}
