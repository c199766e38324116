/*
 * Holds the rule-choice state: normal, one-day or week mode, the chosen user and a start date per
 * mode. Only StartDateWeek raises change notifications, and it raises them for the derived Monday
 * and Sunday bounds, whose setters ignore input.
 */
using EBooking.Properties;
using cz.valvivex.com.EBooking;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for RuleChoiceControl.xaml
	/// </summary>
	public partial class RuleChoiceControl : UserControl
	{
		public RuleChoiceControl()
		{
			InitializeComponent();
		}
	}	// class RuleChoiceControl

	public class RuleChoiceControlModel : INotifyPropertyChanged
	{
		public RuleChoiceControlModel()
		{
			IsNormal = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public bool IsNormal { get; set; }
		public bool IsOneday { get; set; }
		public bool IsWeek { get; set; }
		public User SelectedUser { get; set; }
		public DateTime StartDateDay { get; set; }
		public DateTime StartDateNormal { get; set; }
		DateTime _startDateWeek;
		public DateTime StartDateWeek
		{
			get => _startDateWeek;
			set
			{
				_startDateWeek = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartDateWeekMonday)));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartDateWeekSunday)));
			}
		}
		public DateTime StartDateWeekMonday
		{
			get
			{
				var res = _startDateWeek;
				// Walks back a day at a time; e.g. a Thursday gives the Monday three days earlier,
				// and a Monday stays as it is.
				if (res.DayOfWeek != DayOfWeek.Monday)
					for (; res.DayOfWeek != DayOfWeek.Monday; res = res.AddDays(-1)) ;
				return res;
			}
			set { }
		}
		public DateTime StartDateWeekSunday
		{
			get => StartDateWeekMonday.AddDays(6);
			set { }
		}

		/// <summary>
		/// The user picker shows unless there is exactly one user, and Users must be set before
		/// this is read.
		/// </summary>
		public Visibility UserChoiceVisibility => Users.Count() != 1 ? Visibility.Visible : Visibility.Collapsed;
		public User[] Users { get; set; }
		public void SetStartDates(DateTime dateTime)
		{
			// Going through StartDateWeek makes the week bounds notify.
			StartDateNormal = StartDateWeek = StartDateDay = dateTime;
		}
	}	// class RuleChoiceControlModel
}	// namespace EBooking.WorkingHours
