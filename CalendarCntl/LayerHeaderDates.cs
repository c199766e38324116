/*
 * Layer clipped to its bounds for the day headers. It is placed in HdrDatesRect, shrunk by one
 * pixel in width and height, and then arranges every VisualDateHeader child; children of other
 * types are skipped.
 */
using System.Linq;
using System.Windows;

namespace CalendarCntl
{
  //====================
  //
  //   HEADER LAYOUT
  //
  //====================
  // obsahuje headery dnu
  internal class LayerHeaderDates : Layer
  {
    public LayerHeaderDates(CalendarCntl cntl) : base(cntl)
    {
      this.ClipToBounds = true;
    }

    internal void Arrange()
    {
      Rect newrect = Base.HdrDatesRect;
      // For example, a 300×40 rectangle is arranged as 299×39 at the same top-left corner.
      base.Arrange(new Rect(newrect.Left, newrect.Top, newrect.Width-1, newrect.Height-1));

      // rozmistime vsechny headery
      foreach (VisualDateHeader dateheader in Children.OfType<VisualDateHeader>())         
        dateheader.Arrange();
    }
  }
}
