/*
 * Draws an appointment colour swatch: a white border holding a 20-pixel-high rectangle filled by a
 * kept brush. When the presenter's value becomes an AppoimtmentFaceItem, that brush is recoloured
 * in place, so the rectangle follows without rebuilding the content.
 */
using System.Windows;
using System.Windows.Media;
using EBooking;
using CxControls;

namespace EBooking.WorkingHours
{
	public class WHAppointmentFacePresenter : CxControls.IoPresenter
	{
		public WHAppointmentFacePresenter(int width) : this(null, width)
		{
		}

		public WHAppointmentFacePresenter(AppoimtmentFaceItem item, int width)
		{	
			AppFaceItem = item;

			System.Windows.Controls.Border b = new System.Windows.Controls.Border();
			b.Width = width + 2;
			b.Height = 24;
			b.Background = System.Windows.Media.Brushes.White;
			
			System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
			r.Width = width;
			r.Height = 20;
			r.Margin = new Thickness(2);
			r.HorizontalAlignment = HorizontalAlignment.Left;

			// A null item or colour leaves a default brush, which later value changes recolour.
			r.Fill = this.Brush = item?.Color?.ToSolidBrush() ?? new SolidColorBrush();

			b.Child = r;
			Content = b;
		}

		public AppoimtmentFaceItem AppFaceItem { get; set; }
		private SolidColorBrush Brush;

		protected override void OnValueChanged(object value)
		{
			base.OnValueChanged(value);
			if (value is AppoimtmentFaceItem afi) Brush.Color = afi.Color.ToSolidColor();
		}
	}
}
