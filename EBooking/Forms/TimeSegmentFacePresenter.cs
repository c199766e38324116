/*
 * Draws a category swatch, a white frame around a colored rectangle, whose single brush is created
 * in the constructor and recolored in place whenever the value changes.
 */
#region using

using CxControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

#endregion


namespace EBooking.Forms
{
    public class TimeSegmentFacePresenter : IoPresenter
    {
        /// <summary>
        /// The rectangle keeps this one instance as its fill, so setting its Color repaints the
        /// swatch.
        /// </summary>
        private SolidColorBrush Brush;

        public TimeSegmentFacePresenter() : this(null) { }

        public TimeSegmentFacePresenter(AppoimtmentFaceItem item)
        {
            Border border = new Border();
            border.Width = 51;
            border.Height = 24;
            border.Background = Brushes.White;

            Rectangle rect = new Rectangle();
            rect.Width = 47;
            rect.Height = 20;
            // With 2 on each side, 47+2+2=51 and 20+2+2=24, which is exactly the frame size and
            // leaves a thin white edge.
            rect.Margin = new Thickness(2);
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            string stat = item?.Color;
            if (stat != null)
            {
                Brush = stat.ToSolidBrush(1d);
            }
            else
            {
                // With no item or no color text, the brush keeps its default color until a value
                // arrives.
                Brush = new SolidColorBrush();
            }
            rect.Fill = Brush;
            border.Child = rect;
            this.Content = border;
        }

        /// <summary>
        /// ValueChanged callback
        /// </summary>
        protected override void OnValueChanged(object value)
        {
            base.OnValueChanged(value);
            // Values of any other type leave the current color as it is.
            if (value is AppoimtmentFaceItem)
            {
                this.Brush.Color = ((AppoimtmentFaceItem)value).Color.ToSolidColor(1d);
            }
        }
    }

}
