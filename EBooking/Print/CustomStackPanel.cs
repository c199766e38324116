/*
 * Lays out its children side by side in equal slots across the full arranged width, each at the
 * full height.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.Print
{
    public class CustomStackPanel : Panel
    {
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (InternalChildren.Count > 0)
            {
                // Slot width is the total width divided by the child count. For example, 300 wide
                // with 3 children gives slots of 100 at x = 0, 100 and 200.
                double elementHeight = arrangeBounds.Width / InternalChildren.Count;
                for (int i = 0; i < InternalChildren.Count; i++)
                {
                    InternalChildren[i].Arrange(new Rect(elementHeight * i, 0, elementHeight, arrangeBounds.Height));
                }
            }
            return arrangeBounds;
        }
    }
}
