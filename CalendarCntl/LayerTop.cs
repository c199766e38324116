/*
 * Topmost layer over the grid. While the calendar reports itself UI-active, it paints its whole
 * area with an almost transparent red brush at 0.01 opacity.
 */
using System.Windows;
using System.Windows.Media;

namespace CalendarCntl
{
  // drawing-topmost layer
  internal class LayerTop : Layer
  {
    private Brush UIActiveBrush = Brushes.Red;

    public LayerTop(CalendarCntl cntl) : base(cntl)
    {
    }

    internal void Arrange()
    {
      // The starting opaque red is replaced here on every arrange, so the faint brush is used only
      // once Arrange has run.
      UIActiveBrush = DrawingEx.ToSolidBrush("Red", 0.01);
      Rect rect1 = Base.GridRect;

      base.Arrange(rect1);
    }

    // prekresli vrstvu a vrati, zda je kalendar aktivni
    internal bool UICheckActive()
    {
      // Invalidating first means Draw runs again and shows or removes the overlay to match the
      // returned state.
      InvalidateVisual();
      return Base.IsUIActive;
    }

    protected override void Draw(DrawingContext dc)
    {
      base.Draw(dc);

      if (Base.IsUIActive)
      {
        Rect rect = new Rect(new Point(0, 0), this.RenderSize);
        dc.DrawRectangle(UIActiveBrush, null, rect);
      }
    }
  }
}
