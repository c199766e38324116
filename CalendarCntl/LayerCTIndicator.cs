/*
 * Layer over the grid that holds three crosshair-style indicator visuals: a main one and X and Y
 * variants. OnInitialized creates them, and Arrange and ReDraw expect them to exist, so neither
 * may run before initialization. The layer's clip is the union of the three visuals' ClipRects, so
 * only those areas are visible.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace CalendarCntl
{
  // indicator layer
  internal class LayerCTIndicator : Layer
  {
    // indikator
    private VisualCTIndicator _ctindicator_x;

    // indikator
    private VisualCTIndicator _ctindicator_xy;

    // indikator
    private VisualCTIndicator _ctindicator_y;

    public LayerCTIndicator(CalendarCntl cntl) : base(cntl)
    {
    }

    internal VisualCTIndicator VisCTIndicator
    {
      get
      {
        return _ctindicator_xy;
      }
    }

    /// <summary>
    /// Re-arranges the indicators only; the clip stays as the last Arrange or initialization set
    /// it.
    /// </summary>
    public void ReDraw()
    {
      _ctindicator_xy.Arrange();
      _ctindicator_x.Arrange();
      _ctindicator_y.Arrange();
    }

    /// <summary>
    /// Places the layer on GridRect, then re-arranges the visuals and rebuilds the clip, because
    /// their ClipRects can change with the grid.
    /// </summary>
    internal void Arrange()
    {
      Rect rect1 = Base.GridRect;

      base.Arrange(rect1);

      _ctindicator_xy.Arrange();
      _ctindicator_x.Arrange();
      _ctindicator_y.Arrange();
      SetClip();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);      

      // Clearing the children first means a repeated initialization does not leave old indicators
      // in the layer.
      this.Children.Clear();

      _ctindicator_xy = new VisualCTIndicator(Base);
      this.Children.Add(_ctindicator_xy);
      _ctindicator_xy.Arrange();

      _ctindicator_x = new VisualCTIndicatorX(Base);
      this.Children.Add(_ctindicator_x);
      _ctindicator_x.Arrange();

      _ctindicator_y = new VisualCTIndicatorY(Base);
      this.Children.Add(_ctindicator_y);
      _ctindicator_y.Arrange();
      SetClip();
    }

    /// <summary>
    /// CombinedGeometry uses union by default, so the clip covers all three rectangles. Freezing
    /// the geometry makes it read-only before it is assigned.
    /// </summary>
    private void SetClip()
    {
      var geometry = new CombinedGeometry
      {
        Geometry1 = new RectangleGeometry(_ctindicator_x.ClipRect),
        Geometry2 = new RectangleGeometry(_ctindicator_y.ClipRect)
      };

      var combinedgeometry = new CombinedGeometry
      {
        Geometry1 = new RectangleGeometry(_ctindicator_xy.ClipRect),
        Geometry2 = geometry
      };

      combinedgeometry.Freeze();
      this.Clip = combinedgeometry;
    }
  }
}
