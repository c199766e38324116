/*
 * Draws a thin coloured line on the calendar grid at the rectangle the control returns from
 * RectFromCTIndicatorRef, plus two companion pieces in the strips outside the grid's top and left
 * edges. VisualCTIndicator draws the line inside the grid. VisualCTIndicatorX and
 * VisualCTIndicatorY override ClipRect, ArrangeRect and Draw to cover the side strips. Each
 * element reads all geometry and colours from the CalendarCntl passed to its constructor. Each
 * call to Arrange lays the element out from the control's current values, and OnRender draws only
 * while the control's ViewVisualDateSegments sequence is non-empty.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace CalendarCntl
{
  //*****************************************************************************************************************

  internal class VisualCTIndicator : FrameworkElement{

    /// <summary>
    /// Subclasses replace the RenderTransform set here with their own transform from the control
    /// once this constructor has run.
    /// </summary>
    public VisualCTIndicator(CalendarCntl cntl)
        {
      // Aliased edges combined with device-pixel snapping keep the 2-unit bars sharp, instead of
      // blending them across neighbouring pixel rows.
      SnapsToDevicePixels = true;
      RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
      
      Base = cntl;

      RenderTransform = cntl.ScrollTransformXY;
    }
    //===============================================================================================================
    internal virtual Rect ClipRect
    {
      get
      {
        // Uses the grid's size but moves it to the origin, clamping negative sizes to 0; for
        // example, a GridRect of 500 by -3 gives (0, 0, 500, 0).
        var gridRect = Base.GridRect;

        gridRect = new Rect(0, 0, Math.Max(gridRect.Width, 0), Math.Max(gridRect.Height, 0));

        return gridRect;
      }
    }
    //===============================================================================================================
    protected virtual Rect ArrangeRect => Base.RectFromCTIndicatorRef();

    //===============================================================================================================
    protected CalendarCntl Base  { get; set; }
    /// <summary>
    /// Layer that holds this element on the control.
    /// </summary>
    protected Layer        Layer { get { return Base.LayerCTIndicator; } }
    //===============================================================================================================
    protected virtual Rect RenderRect
    {
      get
      {
        // The drawing area is the arranged size minus one unit on each axis, floored at 0; for
        // example, 100 by 20 gives (0, 0, 99, 19), and 0.5 by 20 gives (0, 0, 0, 19).
        var arrangeRect = ArrangeRect;
        var width       = arrangeRect.Width  - 1;
        if (width < 0)
          width = 0;
        var height = arrangeRect.Height - 1;
        if (height < 0)
          height = 0;

        return new Rect(0, 0, width, height);
      }
    }
    //===============================================================================================================
    internal void Arrange()
    {
      // Goes through the virtual ArrangeRect, so each subclass is laid out by its own override
      // using the control's current values.
      Arrange(ArrangeRect);
    }
    //===============================================================================================================
    protected virtual void Draw(DrawingContext dc)
    {
      
      // When ViewVisualDateSegments is empty, nothing is drawn.
      if (Base.ViewVisualDateSegments.Count() > 0) {
        var renderRect = RenderRect;

        if (Base.Orientation == CalendarOrientation.Horizontal){
          // Horizontal orientation draws a 2-unit-high bar along the top of the render area;
          // otherwise, a 2-unit-wide bar along its left edge.
          int d = 2;
          var rect = new Rect(0, 0, renderRect.Width, d);
          // Every bar in this file uses the control's CTIndicatorColor with the same 0.45
          // argument.
          var brush = DrawingEx.ToSolidBrush(Base.Face.CTIndicatorColor, 0.45);
          dc.DrawRectangle(brush, null, rect);
        }
        else{
          int d = 2;
          var rect = new Rect(0, 0, d, renderRect.Height);
          var brush = DrawingEx.ToSolidBrush(Base.Face.CTIndicatorColor, 0.45);
          dc.DrawRectangle(brush, null, rect);
        }
      }
    }
    //===============================================================================================================
    protected override void OnRender(DrawingContext dc) { Draw(dc); }

  }
  //*****************************************************************************************************************
  internal class VisualCTIndicatorX : VisualCTIndicator
  {
    /// <summary>
    /// Uses the control's ScrollTransformX instead of the ScrollTransformXY set by the base
    /// constructor.
    /// </summary>
    internal VisualCTIndicatorX(CalendarCntl cntl) : base(cntl) { RenderTransform = cntl.ScrollTransformX; }
    //===============================================================================================================
    internal override Rect ClipRect
    {
      get
      {
        var clipRect = base.ClipRect;

        // Gives a strip directly above the grid's top edge that is SideCTIndicatorSize + 1 high,
        // or also HorizontalHourHeight higher in vertical orientation; with a 500-wide grid, size
        // 4 and hour height 20, that is (0, -5, 500, 5) or (0, -25, 500, 25).
        if (Base.Orientation == CalendarOrientation.Horizontal)
          clipRect = new Rect(clipRect.Left,
                              clipRect.Top - Base.SideCTIndicatorSize - 1,
                              clipRect.Width,
                              Base.SideCTIndicatorSize + 1);
        else
          clipRect = new Rect(clipRect.Left,
                              clipRect.Top - Base.HorizontalHourHeight - Base.SideCTIndicatorSize - 1,
                              clipRect.Width,
                              (Base.HorizontalHourHeight) + Base.SideCTIndicatorSize + 1);

        return clipRect;
      }
    }
    //===============================================================================================================
    protected override Rect ArrangeRect
    {
      get
      {
        var clipRect   = ClipRect;
        var arrangeRect = base.ArrangeRect;
        // Keeps the horizontal extent of the base arrange rectangle and takes the vertical extent
        // from the strip above.
        arrangeRect = new Rect(arrangeRect.Left,
                               clipRect.Top,
                               arrangeRect.Width,
                               clipRect.Height);
        return arrangeRect;
      }
    }
    //===============================================================================================================
    protected override void Draw(DrawingContext dc)
    {
      if (Base.ViewVisualDateSegments.Count() > 0)
      {
        // Draws only in vertical orientation: a 2-unit-wide bar HorizontalHourHeight tall. In
        // horizontal orientation this element stays blank.
        if (Base.Orientation != CalendarOrientation.Horizontal)
        {
          var rect = new Rect(0, 0, 2, Base.HorizontalHourHeight);
          var brush = DrawingEx.ToSolidBrush(Base.Face.CTIndicatorColor, 0.45);
          dc.DrawRectangle(brush, null, rect);
        }
      }
    }
  }
  //*****************************************************************************************************************
  internal class VisualCTIndicatorY : VisualCTIndicator
  {
    /// <summary>
    /// Uses the control's ScrollTransformY instead of ScrollTransformXY.
    /// </summary>
    internal VisualCTIndicatorY(CalendarCntl cntl) : base(cntl) { RenderTransform = cntl.ScrollTransformY; }
    //===============================================================================================================
    internal override Rect ClipRect
    {
      get
      {
        var clipRect = base.ClipRect;

        // Gives a strip directly left of the grid that is SideCTIndicatorSize + 1 wide, or also
        // VerticalHourWidth wider in horizontal orientation; with size 4 and hour width 60, that
        // is (-65, 0, 65, height) or (-5, 0, 5, height).
        if (Base.Orientation == CalendarOrientation.Horizontal)
          clipRect = new Rect(clipRect.Left - Base.VerticalHourWidth - Base.SideCTIndicatorSize - 1,
                              clipRect.Top,
                              (Base.VerticalHourWidth) + Base.SideCTIndicatorSize + 1,
                              clipRect.Height);
        else
          clipRect = new Rect(clipRect.Left - Base.SideCTIndicatorSize - 1,
                              clipRect.Top,
                              Base.SideCTIndicatorSize + 1,
                              clipRect.Height);

        return clipRect;
      }
    }
    //===============================================================================================================
    protected override Rect ArrangeRect
    {
      get
      {
        var clipRect   = ClipRect;
        var arrangeRect = base.ArrangeRect;
        // Keeps the vertical extent of the base arrange rectangle and takes the horizontal extent
        // from the strip to the left.
        arrangeRect = new Rect(clipRect.Left,
                               arrangeRect.Top,
                               clipRect.Width,
                               arrangeRect.Height);
        return arrangeRect;
      }
    }
    //===============================================================================================================
    protected override void Draw(DrawingContext dc)
    {
      if (Base.ViewVisualDateSegments.Count() > 0)
      {

        // Draws only in horizontal orientation: a bar VerticalHourWidth wide and 2 units high. In
        // vertical orientation this element stays blank.
        if (Base.Orientation == CalendarOrientation.Horizontal){
          var rect = new Rect(0, 0, Base.VerticalHourWidth, 2);
          var brush = DrawingEx.ToSolidBrush(Base.Face.CTIndicatorColor, 0.45);
          dc.DrawRectangle(brush, null, rect);
        }
      }
    }
  }
}
