/*
 * Draws the calendar cursor from the rectangle the control returns for its CursorRef, with several
 * elements that share that geometry. VisualCursor fills the cursor rectangle, shrunk by one unit,
 * with a translucent CursorColor. VisualCursorFrontFrame draws only a 2-unit bar along its top.
 * VisualCursorText shows the cursor's time in a small label positioned against that rectangle.
 * VisualCursorX and VisualCursorY fill white strips outside the grid's top and left edges, lined
 * up with the cursor. Each element reads its values from the CalendarCntl at arrange and render
 * time, and draws nothing while ViewVisualDateSegments is empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CalendarCntl.Contract;

namespace CalendarCntl
{
  //*****************************************************************************************************************
  internal class VisualCursor : FrameworkElement
  {
    /// <summary>
    /// Subclasses that replace RenderTransform do so after this constructor has set
    /// ScrollTransformXY.
    /// </summary>
    public VisualCursor(CalendarCntl cntl)
    {
      // Aliased edges and device-pixel snapping keep the cursor's edges and thin bars crisp.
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
        // Uses the grid's size at the origin, with negative sizes clamped to 0; the X and Y
        // subclasses build their side strips from this rectangle.
        var gridRect = Base.GridRect;

        gridRect = new Rect(0, 0, Math.Max(gridRect.Width, 0), Math.Max(gridRect.Height, 0));

        return gridRect;
      }
    }
    //===============================================================================================================
    protected virtual Rect ArrangeRect => Base.RectFromCursorRef(Base.CursorRef);
    //===============================================================================================================
    protected CalendarCntl Base  { get; set; }
    /// <summary>
    /// Layer that holds the cursor elements on the control.
    /// </summary>
    protected Layer        Layer { get { return Base.LayerCursor; } }
    //===============================================================================================================
    protected virtual Rect RenderRect
    {
      get
      {
        // The arranged size minus one unit on each axis, floored at 0; for example, a 120 by 30
        // cursor cell renders as (0, 0, 119, 29).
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
      // Goes through the virtual ArrangeRect, so each subclass uses its own override, with values
      // read from the control on each call.
      Arrange(ArrangeRect);
    }
    //===============================================================================================================
    protected virtual void Draw(DrawingContext dc)
    {
      // Fills the whole shrunk cursor rectangle at 0.45 with CursorColor. If there are no
      // segments, nothing is drawn.
      if (Base.ViewVisualDateSegments.Count() > 0)
      {
        var renderRect = RenderRect;
        dc.DrawRectangle(DrawingEx.ToSolidBrush(Base.Face.CursorColor, 0.45), null, renderRect);
      }
    }
    //===============================================================================================================
    protected override void OnRender(DrawingContext dc) { Draw(dc); }
  }
  //*****************************************************************************************************************
  internal class VisualCursorFrontFrame : VisualCursor
  {
    internal VisualCursorFrontFrame(CalendarCntl cntl) : base(cntl) { }
    //===============================================================================================================
    protected override void Draw(DrawingContext dc)
    {
      if (Base.ViewVisualDateSegments.Count() > 0)
      {
        // Keeps the cursor width but draws only a 2-unit-high bar at its top edge, in the same
        // colour and at the same 0.45.
        var renderRect = RenderRect;
        const int d    = 2;
        var       rect = new Rect(0, 0, renderRect.Width, d);
        dc.DrawRectangle(DrawingEx.ToSolidBrush(Base.Face.CursorColor, 0.45), null, rect);
        return;
      }
    }
  }
  //*****************************************************************************************************************
  internal class VisualCursorText : VisualCursor
  {
    internal VisualCursorText(CalendarCntl cntl) : base(cntl) { }
    //===============================================================================================================
    protected override Rect ArrangeRect
    {
      get
      {
        // The label's size is measured from the fixed sample "00:00" rather than the shown time,
        // so its size does not change as the time changes. The font size is two less than the
        // header font, and 6 units of padding are added to the width.
        const string text  = "00:00";
        var          culti = CultureInfo.CurrentCulture;
        var          ft    = new FormattedText(text, culti, FlowDirection.LeftToRight, Base.HeaderFont.Typeface, FontSize, Base.HeaderTextBrush, null, Base.TextFormattingMode);

        double width  = ft.Width  + 6;
        double height = ft.Height;

        var rect = base.ArrangeRect;
        // In horizontal orientation the label is centred on the cursor's top edge, unless the
        // cursor is on the view's top row, where it moves down by half its height; for example, at
        // height 14 its top is rect.Top - 7, or rect.Top + 7 on that row.
        if (Base.Orientation == CalendarOrientation.Horizontal)
        {
          var viewTopRow  = Base.ViewTopRow;
          var cursorTimeA = Base.CursorTimeAxis;
          if (viewTopRow == cursorTimeA)
            rect = new Rect(rect.Left,
                            rect.Top + height/2,
                            width,
                            height);
          else
            rect = new Rect(rect.Left,
                            rect.Top  - height/2,
                            width,
                            height);
        }
        else
        {
          var viewFirstColumn = Base.ViewFirstColumn;
          var cursorDateA     = Base.CursorDateAxis;
          // In vertical orientation the label sits level with the cursor's top edge when the
          // cursor is in the view's first column, and otherwise is centred on that edge.
          if (viewFirstColumn == cursorDateA)
            rect = new Rect(rect.Left,
                            rect.Top,
                            width,
                            height);
          else
            rect = new Rect(rect.Left,
                            rect.Top - height/2,
                            width,
                            height);
        }
        return rect;
      }
    }
    //---------------------------------------------------------------------------------------------------------------
    private double FontSize { get { return Base.HeaderFont.Size - 2; } }
    //===============================================================================================================
    protected override void Draw(DrawingContext dc)
    {
      if (Base.ViewVisualDateSegments.Count() > 0)
      {
        // Formats the cursor time with the "hh\:mm" pattern, using the same font and culture as
        // the measurement above.
        var timeText = Base.CursorRef.Time.ToString("hh\\:mm");

        var renderRect = RenderRect;

        var culti = CultureInfo.CurrentCulture;
        var text  = new FormattedText(timeText, culti, FlowDirection.LeftToRight, Base.HeaderFont.Typeface, FontSize, Base.HeaderTextBrush, null, Base.TextFormattingMode);
        // Keeps the text to one line no wider than the label, and trims any overflow with an
        // ellipsis.
        text.MaxTextWidth = renderRect.Width;
        text.MaxLineCount = 1;
        text.Trimming     = TextTrimming.CharacterEllipsis;

        // The label background is almost opaque (0.95), unlike the 0.45 cursor fill.
        dc.DrawRectangle(DrawingEx.ToSolidBrush(Base.Face.CursorColor, 0.95), null, renderRect);

        // Centres the text in the render rectangle; a negative offset can arise only if the text
        // is larger than the label.
        var  pos                    = new Point((renderRect.Width  - text.Width)/2,
                                                (renderRect.Height - text.Height)/2);
        dc.DrawText(text, pos);
      }
    }
  }
  //*****************************************************************************************************************
  internal class VisualCursorX : VisualCursor
  {
    /// <summary>
    /// Uses the control's ScrollTransformX instead of ScrollTransformXY.
    /// </summary>
    internal VisualCursorX(CalendarCntl cntl) : base(cntl) { RenderTransform = cntl.ScrollTransformX; }
    //===============================================================================================================
    internal override Rect ClipRect
    {
      get
      {
        var clipRect = base.ClipRect;

        // In either orientation this is a strip directly above the grid, SideCursorSize + 1 high;
        // for example, with size 4 and a 500-wide grid it is (0, -5, 500, 5).
        if (Base.Orientation == CalendarOrientation.Horizontal)
          clipRect = new Rect(clipRect.Left,
                              clipRect.Top - Base.SideCursorSize - 1,
                              clipRect.Width,
                              Base.SideCursorSize + 1);
        else
          clipRect = new Rect(clipRect.Left,
                              clipRect.Top - Base.SideCursorSize - 1,
                              clipRect.Width,
                              Base.SideCursorSize + 1);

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
        // Keeps the cursor's horizontal extent and takes the vertical extent from the strip above.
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
        // Fills the area white, not with CursorColor.
        var renderRect = RenderRect;
        dc.DrawRectangle(Brushes.White, null, renderRect);
      }
    }
  }
  //*****************************************************************************************************************
  internal class VisualCursorY : VisualCursor
  {
    /// <summary>
    /// Uses the control's ScrollTransformY instead of ScrollTransformXY.
    /// </summary>
    internal VisualCursorY(CalendarCntl cntl) : base(cntl) { RenderTransform = cntl.ScrollTransformY; }
    //===============================================================================================================
    internal override Rect ClipRect
    {
      get
      {
        var clipRect = base.ClipRect;

        // In either orientation this is a strip directly left of the grid, SideCursorSize + 1
        // wide.
        if (Base.Orientation == CalendarOrientation.Horizontal)
          clipRect = new Rect(clipRect.Left - Base.SideCursorSize - 1,
                              clipRect.Top,
                              Base.SideCursorSize + 1,
                              clipRect.Height);
        else
          clipRect = new Rect(clipRect.Left - Base.SideCursorSize - 1,
                              clipRect.Top,
                              Base.SideCursorSize + 1,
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
        // Keeps the cursor's vertical extent and takes the horizontal extent from the strip to the
        // left.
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
        // Fills the area white, as VisualCursorX does.
        var renderRect = RenderRect;
        dc.DrawRectangle(Brushes.White, null, renderRect);
      }
    }
  }
}
