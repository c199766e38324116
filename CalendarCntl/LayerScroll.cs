/*
 * Layer over the whole render area that holds the scroll buttons: Today, Left, Right, Up and Down.
 * The first ArrangeOverride creates all five, but adds each to the children only if its visibility
 * setting is Visible at that moment. Every later arrange pass repositions the visible buttons
 * around the grid.
 */
using System;
using System.Windows;

namespace CalendarCntl
{
  internal class LayerScroll : Layer
  {
    internal VisualScrollBtn ScrollBtnDown;

    internal VisualScrollBtn ScrollBtnLeft;

    internal VisualScrollBtn ScrollBtnRight;

    internal VisualScrollBtn ScrollBtnToday;

    internal VisualScrollBtn ScrollBtnUp;

    public LayerScroll(CalendarCntl cntl) : base(cntl)
    {
      this.ClipToBounds = true;
    }

    internal void Arrange()
    {
      Rect base_rect = Base.RenderRect;

      base.Arrange(base_rect);
    }

    /// <summary>
    /// Stops repeat-clicking on the four direction buttons; the Today button is not included. The
    /// buttons exist only after the first ArrangeOverride, so this must not run before that.
    /// </summary>
    internal void StopAutoScrolling()
    {
      ScrollBtnLeft.StopClicking();
      ScrollBtnRight.StopClicking();
      ScrollBtnUp.StopClicking();
      ScrollBtnDown.StopClicking();
    }

    protected override Size ArrangeOverride(Size size)
    {
      Rect renderRec = new Rect(new Point(0, 0), size);
      Rect GridRect = Base.GridRect;
      double buttonSize = Base.ScrollButtonSize;
      double buttonOffset = Base.ScrollButtonOffset;
      double sideCursorSize = Base.SideCursorSize;

      // ScrollBtnLeft serves as the marker for whether the buttons were already created.
      // Visibility is checked only here for adding children, so a button that is hidden now is not
      // added later if its setting changes.
      if (ScrollBtnLeft == null)
      {
        ScrollBtnToday = new VisualScrollBtn(this, VisualScrollBtn.Type.Today);
        ScrollBtnLeft = new VisualScrollBtn(this, VisualScrollBtn.Type.Left);
        ScrollBtnRight = new VisualScrollBtn(this, VisualScrollBtn.Type.Right);
        ScrollBtnUp = new VisualScrollBtn(this, VisualScrollBtn.Type.Up);
        ScrollBtnDown = new VisualScrollBtn(this, VisualScrollBtn.Type.Down);

        if (Base.ScrollTodayVisibility == Visibility.Visible)
          this.Children.Add(ScrollBtnToday);
        if (Base.ScrollLeftVisibility == Visibility.Visible)
          this.Children.Add(ScrollBtnLeft);
        if (Base.ScrollRightVisibility == Visibility.Visible)
          this.Children.Add(ScrollBtnRight);
        if (Base.ScrollUpVisibility == Visibility.Visible)
          this.Children.Add(ScrollBtnUp);
        if (Base.ScrollDownVisibility == Visibility.Visible)
          this.Children.Add(ScrollBtnDown);
      }
      // Today fills the corner from one button size plus offset inside the top-left, up to the
      // grid's edge minus the side cursor and 1 px. For example, with size 20, offset 2,
      // GridRect.Left 100 and side cursor 10, the width is 100−22−10−1 = 67.
      if (Base.ScrollTodayVisibility == Visibility.Visible)
        ScrollBtnToday.Arrange(new Rect(renderRec.Left + buttonSize + buttonOffset, renderRec.Top + buttonSize + buttonOffset,
          GridRect.Left - (renderRec.Left + buttonSize + buttonOffset) - sideCursorSize - 1,
          GridRect.Top - (renderRec.Top + buttonSize + buttonOffset) - sideCursorSize - 1));
      // Left and Right are vertical strips as tall as the grid (less 1 px) on the outer edges. Up
      // and Down are horizontal strips as wide as the grid at the top and bottom.
      if (Base.ScrollLeftVisibility == Visibility.Visible)
        ScrollBtnLeft.Arrange(new Rect(renderRec.Left, GridRect.Top, buttonSize, GridRect.Height - 1));
      if (Base.ScrollRightVisibility == Visibility.Visible)
        ScrollBtnRight.Arrange(new Rect(renderRec.Right - buttonSize - 1, GridRect.Top, buttonSize, GridRect.Height - 1));
      if (Base.ScrollUpVisibility == Visibility.Visible)
        ScrollBtnUp.Arrange(new Rect(GridRect.Left, renderRec.Top, GridRect.Width - 1, buttonSize));
      if (Base.ScrollDownVisibility == Visibility.Visible)
        ScrollBtnDown.Arrange(new Rect(GridRect.Left, renderRec.Bottom - buttonSize - 1, GridRect.Width - 1, buttonSize));

      return base.ArrangeOverride(size);
    }
  }
}
