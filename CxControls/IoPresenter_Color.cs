/*
 * Shows a colour as a small framed swatch. The fill brush is kept in a field, so value changes
 * recolour the swatch in place.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace CxControls
{
    public class IoPresenter_Color : IoPresenter
    {
        private SolidColorBrush Brush;

        public IoPresenter_Color() : this(null)
        {
        }

        /// <summary>
        /// A 20×20 white box with a grey one-pixel frame holds an inner border painted with Brush.
        /// Without a colour string, Brush starts as a new SolidColorBrush.
        /// </summary>
        public IoPresenter_Color(string color)
        {
            Border b1 = new Border();
            b1.Width = 20;
            b1.Height = 20;
            b1.Margin = new Thickness(2);
            b1.BorderBrush = Brushes.Gray;
            b1.BorderThickness = new Thickness(1);
            b1.Background = Brushes.White;
            Border b2 = new Border();
            b2.Margin = new Thickness(1);
            if (color != null)
                Brush = color.ToSolidBrush();
            else
                Brush = new SolidColorBrush();
            b2.Background = Brush;
            b1.Child = b2;
            this.Content = b1;
        }

        /// <summary>
        /// Strings go through ToSolidColor and Color values are used directly; any other value
        /// leaves the swatch colour as it was.
        /// </summary>
        protected override void OnValueChanged(object value)
        {
            base.OnValueChanged(value);
            if (value is string)
                Brush.Color = ((string)value).ToSolidColor();
            else if(value is Color)
                Brush.Color = (Color)value;
        }
    }
}
