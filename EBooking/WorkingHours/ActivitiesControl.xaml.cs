/*
 * Hosts the activities view over the GlobalActivitiesModel of the ActivityModel in the DataContext and
 * gives that model its callbacks for yes/no questions and errors.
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

			DataContextChanged += (sender, e) =>
			{
				var model = (DataContext as ActivityModel)?.GlobalActivitiesModel;
				if (model != null)
				{
					model.QuestionMessageService = (caption, msg) =>
					{
						var answer = this._ShowAsMessageBox(caption, msg, new[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Question) as CxButton;
						return answer != null && answer.SysName == CxButton.Yes.SysName;
					};
					model.ErrorMessageService = msg => this._ShowAsMessageBox("Chyba", msg, new[] { CxButton.OK }, CxMessageIcons.Error);
				}
			};
		}
	}
}
