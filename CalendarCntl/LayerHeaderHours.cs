/*
 * Layer clipped to its bounds for the time header. The constructor adds a single VisualHeaderTime,
 * and Arrange places the layer in HdrHoursRect less one pixel in width and height, then arranges
 * that header.
 */
using System.Linq;
using System.Windows;

namespace CalendarCntl
{
  // header
  internal class LayerHeaderHours : Layer
  {
    public LayerHeaderHours(CalendarCntl cntl) : base(cntl)
    {
      this.ClipToBounds = true;

      // casovy header na pevno
      Children.Add(new VisualHeaderTime(cntl));
    }

    internal void Arrange()
    {
      Rect newrect = Base.HdrHoursRect;
      base.Arrange(new Rect(newrect.Left, newrect.Top, newrect.Width-1, newrect.Height-1));

      // rozmistime vsechny headery
      foreach (VisualHeaderTime timeheader in Children.OfType<VisualHeaderTime>())         
        timeheader.Arrange();
    }
  }
}
