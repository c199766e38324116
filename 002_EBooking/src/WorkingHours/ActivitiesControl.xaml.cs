/*
 * Hosts the activities view, whose code only loads its XAML, an empty grid.
 */
using System.Windows;
using System.Windows.Controls;
using CxControls;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for ActivitiesControl.xaml
	/// </summary>
	public partial class ActivitiesControl : UserControl
	{
		public ActivitiesControl()
		{
			InitializeComponent();
		}
	}
}
