/*
 * A popup menu offering the three new-rule kinds; a click closes the hosting window with the
 * button's name, which ScalePart maps to a rule type, and moving the mouse out closes it empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for ScaleMenu.xaml
	/// </summary>
	public partial class ScaleMenu : UserControl
	{
		public ScaleMenu()
		{
			InitializeComponent();
		}

		void close()
		{
			if (this._IsMyWndReady())
				this._QuitMyWnd("", AnimationMode.None);
		}

		private void CxContent_MouseLeave(object sender, MouseEventArgs e)
		{
			close();
		}

		private void fceBt_Click(object sender, RoutedEventArgs e)
		{
			string response = ((Button)sender).Name;
			this._QuitMyWnd(response, AnimationMode.None);
		}
	}
}
