/*
 * Draws one day of the timeline scale from a ScalePartModel: its width, a date label, a tick mark
 * whose size and color mark today and Mondays, and a tooltip. The control gives the model
 * callbacks for error and yes/no question bubbles anchored on itself and follows the model's Width
 * and DateString changes. A right-click menu choice or a left double-click becomes a request to
 * create a rule of the matching type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CxControls;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for ScalePart.xaml
	/// </summary>
	public partial class ScalePart : UserControl
	{
		ScalePartModel _model;

		public ScalePart(ScalePartModel model)
		{
			InitializeComponent();
			if (model == null)
				throw new ArgumentNullException("model");

			_model = model;
			this.Width = _model.Width;
			DateLabel.Content = _model.DateString;
			DateLabel.Foreground = GetDateLabelColor(_model.Date);
			DateLabel.Visibility = GetDateLabelVisibility(_model);
			ItemMark.Fill = GetItemMarkColor(_model.Date);
			ItemMark.Width = GetItemMarkWidth(_model.Date);
			ItemMark.Height = GetItemMarkHeight(_model.Date);

			//tooltip	
			var panelTooltip = new StackPanel();
			var textTooltip = new TextBlock();
			textTooltip.Text = _model.TooltipText;
			panelTooltip.Children.Add(textTooltip);
			this.ToolTip = panelTooltip;

			_model.ErrorMessageService = (msg) =>
				{
					this._ShowAsMessageBub("Chyba", msg,
						new[] { CxButton.OK }, CxMessageIcons.Error, pmod: ParkingMode.TargetBottom);
				};
			_model.QuestionMessageService = (caption, msg) =>
			{
				var question = (CxButton)this._ShowAsMessageBub(caption, msg,
					new[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Question, pmod: ParkingMode.TargetBottom);
				// Only an explicit Yes returns true; a bubble that returns null counts as No.
				return question != null && question.SysName == CxButton.Yes.SysName;
			};
			_model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_model_PropertyChanged);
		}

		private Brush GetDateLabelColor(DateTime date)
		{
			Brush dateLabelColor = new SolidColorBrush(Colors.White);

			// Today's date label is lime and every other day's label is white.
			if (date.Date == DateTime.Now.Date) //dnesek
				dateLabelColor = Brushes.Lime;
			return dateLabelColor;
		}

		/// <summary>
		/// Labels appear only on Mondays that are not at the timeline's start or end. When parts
		/// are 2 pixels wide, only a Monday within the first seven days of the month keeps its
		/// label; for example, Monday the 5th shows and Monday the 12th does not.
		/// </summary>
		private Visibility GetDateLabelVisibility(ScalePartModel model)
		{
			Visibility viz = Visibility.Collapsed;
			if (model.IsInStartOrEndOfTimeline)
				viz = Visibility.Collapsed;
			else if (model.Date.DayOfWeek == DayOfWeek.Monday)
			{
				viz = Visibility.Visible;
				//part is 2pixels for month timeline 
				if (model.Width == 2)
				{
					if (model.Date.Day > 7)
						viz = Visibility.Collapsed;
				}
			}
			else
				viz = Visibility.Collapsed;
			return viz;
		}
		/// <summary>
		/// The tick is lime for today and white otherwise.
		/// </summary>
		private Brush GetItemMarkColor(DateTime date)
		{
			Brush brush = Brushes.White;

			if (date.Date == DateTime.Now.Date) //dnesek
				brush = Brushes.Lime;
			else if (date.DayOfWeek != DayOfWeek.Monday)
				brush = Brushes.White;

			return brush;
		}

		/// <summary>
		/// Ticks are 20 high for today and Mondays and 5 high otherwise.
		/// </summary>
		private double GetItemMarkHeight(DateTime date)
		{
			int height = 5;
			if (date.Date == DateTime.Now.Date || date.DayOfWeek == DayOfWeek.Monday)
				height = 20;
			return height;
		}

		/// <summary>
		/// Today's tick is 4 wide and every other tick is 2 wide.
		/// </summary>
		private double GetItemMarkWidth(DateTime date)
		{
			int width = 2;
			if (date.Date == DateTime.Now.Date)
				width = 4;
			else if (date.DayOfWeek == DayOfWeek.Monday)
				width = 2;
			return width;
		}

		private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			Point positionInControl = e.GetPosition(this);
			Point positionOnScreen = this.PointToScreen(positionInControl);
			positionOnScreen.X -= 35;
			positionOnScreen.Y -= 35;
			ScaleMenu sm = new ScaleMenu();

			// The response is the clicked ScaleMenu button name; an empty result creates nothing.
			var response = (string)this._ShowAsEmptyWnd(sm, positionOnScreen, QuitMode.ByMouseRightClick) ?? String.Empty;

			if (!String.IsNullOrEmpty(response) && _model != null)
			{
				if (response == "addNormal")
				{
					_model.CreateNewRule(WHRuleType.NORMAL);
				}
				else if (response == "addOneweek")
				{
					_model.CreateNewRule(WHRuleType.ONE_WEEK);
				}
				else if (response == "addOneday")
				{
					_model.CreateNewRule(WHRuleType.ONE_DAY);
				}
			}
		}

		void UserControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// A Ctrl double-click creates a one-day rule, Alt creates a one-week rule, and a
				// plain double-click creates a normal rule; Ctrl wins when both keys are held.
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					_model.CreateNewRule(WHRuleType.ONE_DAY);
				}
				else if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
				{
					_model.CreateNewRule(WHRuleType.ONE_WEEK);
				}
				else //without key
				{
					_model.CreateNewRule(WHRuleType.NORMAL);
				}
			}
		}

		void _model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only Width and DateString are followed; color, label visibility and tick size stay
			// as computed at construction.
			if (e.PropertyName == "Width")
				this.Width = _model.Width;
			if (e.PropertyName == "DateString")
				DateLabel.Content = _model.DateString;
		}
	}
}
