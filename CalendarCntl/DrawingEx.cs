using CxControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CalendarCntl
{
    /// <summary>
    /// Kreslici pomucky kalendare; barvy a obrazky bere z CxControls
    /// </summary>
    public static class DrawingEx
    {
        private static readonly Dictionary<string, ImageSource> icons = new Dictionary<string, ImageSource>();

        public static SolidColorBrush ToSolidBrush(string color, double opacity = 1)
        {
            return _Extensions.ToSolidBrush(color, opacity);
        }

        /// <summary>
        /// Obrazek z resource assembly typu (default CalendarCntl), jmeno relativne k namespace typu, napr. "Images.zavinac.png"
        /// </summary>
        public static ImageSource IconFromEmbededRes(string name, Type type = null)
        {
            if (type == null) type = typeof(DrawingEx);
            string key = type.Namespace + "." + name;
            lock (icons)
            {
                ImageSource img;
                if (!icons.TryGetValue(key, out img))
                {
                    img = _Extensions.ImageSourceFromEmbededRes(name, type);
                    icons[key] = img;
                }
                return img;
            }
        }

        /// <summary>
        /// Cara posunuta na stred pixelu, aby jednopixelove pero nebylo rozmazane
        /// </summary>
        public static void DrawLineEx(DrawingContext dc, Pen pen, Point p0, Point p1)
        {
            double d = pen.Thickness / 2;
            dc.DrawLine(pen, new Point(p0.X + d, p0.Y + d), new Point(p1.X + d, p1.Y + d));
        }

        public static Point MousePosition(Visual visual)
        {
            return Mouse.GetPosition((IInputElement)visual);
        }
    }
}
