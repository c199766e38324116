/*
 * Lookup in the visual tree used by the working-hours tabs (e.g. the scroll viewer inside a
 * headered list, to line the header up with the rows).
 */
using System.Windows;
using System.Windows.Media;

namespace EBooking.WorkingHours
{
    public static class VisualTreeExtensions
    {
        /// <summary>The first element of the type below the element (depth first), or null.</summary>
        public static T GetChildOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? child.GetChildOfType<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
