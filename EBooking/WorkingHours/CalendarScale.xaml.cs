/*
 * Draws the timeline as a horizontal row of ScalePart controls, one per scale part model. When the
 * DataContext becomes a ScaleModel, the control gives the model its render method so the model can
 * trigger redraws later, then draws once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EBooking.WorkingHours
{
	/// <summary>
	/// Interaction logic for CalendarScale.xaml
	/// </summary>
	public partial class CalendarScale : UserControl
	{
		public CalendarScale()
		{
			InitializeComponent();
			this.DataContextChanged += (sender, e) =>
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
						{
							var scaleModel = this.DataContext as ScaleModel;
							if (scaleModel != null)
							{
								scaleModel.RenderService = RenderScales;
								RenderScales(scaleModel.Scales);
							}
						}));
				};
		}

		private void RenderScales(ScalePartModel[] scaleParts)
		{
			// Clearing first keeps each redraw from adding onto the previous one.
			scales.Children.Clear();
			foreach (var item in scaleParts)
			{
				var scalePart = new ScalePart(item);
				scales.Children.Add(scalePart);
			}
		}
	}
}
