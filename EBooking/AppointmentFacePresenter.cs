/*
 * Shows an appointment colour as a small filled swatch inside a white frame, and recolours that
 * same swatch whenever the presented value changes to another face item.
 */
using CxControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EBooking
{
    /// <summary> Presenter rezervacni tridy </summary>
    public class AppointmentFacePresenter : IoPresenter
    {
        /// <summary>
        /// Kept as a field so OnValueChanged can change the colour of the brush already on screen
        /// instead of rebuilding the visual.
        /// </summary>
        private SolidColorBrush Brush;

        public AppointmentFacePresenter() : this(null) { }

        /// <summary>
        /// The 40×20 rectangle plus a 2-unit margin on every side gives 44×24, exactly filling the
        /// border. A null item or colour leaves a brush with the default colour.
        /// </summary>
        public AppointmentFacePresenter(AppoimtmentFaceItem item)
        {
            Border border = new Border();
            border.Width = 44;
            border.Height = 24;
            border.Background = Brushes.White;
            Rectangle rect = new Rectangle();
            rect.Width = 40;
            rect.Height = 20;
            rect.Margin = new Thickness(2);
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            if (item?.Color != null)
                Brush = item.Color.ToSolidBrush();
            else
                Brush = new SolidColorBrush();
            rect.Fill = Brush;
            border.Child = rect;
            Content = border;
        }

        /// <summary>
        /// Only AppoimtmentFaceItem values recolour the swatch; any other value leaves the current
        /// colour in place.
        /// </summary>
        protected override void OnValueChanged(object value)
        {
            base.OnValueChanged(value);
            if (value is AppoimtmentFaceItem)
                Brush.Color = ((AppoimtmentFaceItem)value).Color.ToSolidColor();
        }
    }
}
