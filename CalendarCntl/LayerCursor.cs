/*
 * Two cursor layers over the grid. LayerCursor holds a main cursor and X and Y variants, and clips
 * to the union of their ClipRects. LayerFrontCursor holds a front frame cursor and a text cursor,
 * and clips to the frame's rectangle only. In both layers OnInitialized creates the visuals, and
 * Arrange and ReDraw need them to exist. Arrange also places the layer on GridRect and rebuilds
 * the clip.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace CalendarCntl
{
  // cursor-pointer layer
  internal class LayerCursor : Layer
  {
    // kurzor
    private VisualCursor _curx;

    // kurzor
    private VisualCursor _curxy;

    // kurzor
    private VisualCursor _cury;

    public LayerCursor(CalendarCntl cntl) : base(cntl)
    {
    }

    internal VisualCursor VisCursor
    {
      get
      {
        return _curxy;
      }
    }

    /// <summary>
    /// Re-arranges the cursors without rebuilding the clip; Arrange does both.
    /// </summary>
    public void ReDraw()
    {
      _curxy.Arrange();
      _curx.Arrange();
      _cury.Arrange();
    }

    internal void Arrange()
    {
      Rect rect1 = Base.GridRect;

      base.Arrange(rect1);

      _curxy.Arrange();
      _curx.Arrange();
      _cury.Arrange();
      SetClip();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      Rect rect = Base.GridRect;

      this.Children.Clear();

      _curxy = new VisualCursor(Base);
      this.Children.Add(_curxy);
      _curxy.Arrange();

      _curx = new VisualCursorX(Base);
      this.Children.Add(_curx);
      _curx.Arrange();

      _cury = new VisualCursorY(Base);
      this.Children.Add(_cury);
      _cury.Arrange();
      SetClip();
    }

    /// <summary>
    /// Nests two unions, so the clip is X ∪ Y ∪ main cursor rectangles. The geometry is frozen
    /// before use.
    /// </summary>
    private void SetClip()
    {
      var geometry = new CombinedGeometry
      {
        Geometry1 = new RectangleGeometry(_curx.ClipRect),
        Geometry2 = new RectangleGeometry(_cury.ClipRect)
      };

      var combinedgeometry = new CombinedGeometry
      {
        Geometry1 = new RectangleGeometry(_curxy.ClipRect),
        Geometry2 = geometry
      };

      combinedgeometry.Freeze();
      this.Clip = combinedgeometry;
    }
  }

  // cursor-pointer layer
  internal class LayerFrontCursor : Layer
  {
    // kurzor
    private VisualCursor _curtext;

    // kurzor
    private VisualCursor _curxy;

    public LayerFrontCursor(CalendarCntl cntl)
      : base(cntl)
    { }

    internal VisualCursor VisCursor
    {
      get
      {
        return _curxy;
      }
    }

    /// <summary>
    /// Besides arranging, this explicitly invalidates the text cursor so that it repaints.
    /// </summary>
    public void ReDraw()
    {
      _curxy.Arrange();
      _curtext.Arrange();
      _curtext.InvalidateVisual();
    }

    internal void Arrange()
    {
      Rect rect1 = Base.GridRect;

      base.Arrange(rect1);

      _curxy.Arrange();
      _curtext.Arrange();
      SetClip();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      Rect rect = Base.GridRect;

      this.Children.Clear();

      _curxy = new VisualCursorFrontFrame(Base);
      this.Children.Add(_curxy);
      _curxy.Arrange();

      _curtext = new VisualCursorText(Base);
      this.Children.Add(_curtext);
      _curtext.Arrange();
      SetClip();
    }

    /// <summary>
    /// Only Geometry1 is set, so the clip is just the frame cursor's rectangle and the text cursor
    /// shows only inside it.
    /// </summary>
    private void SetClip()
    {
      CombinedGeometry combinedgeometry = new CombinedGeometry
      {
        Geometry1 = new RectangleGeometry(_curxy.ClipRect)
      };

      combinedgeometry.Freeze();
      this.Clip = combinedgeometry;
    }
  }
}
