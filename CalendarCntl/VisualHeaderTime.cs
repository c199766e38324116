/*
 * Draws the hour ruler: 24 cells, one per hour, stacked top to bottom in horizontal layout or left
 * to right in vertical layout, each with a background, a separator line and the hour number. The
 * ruler scrolls only along the axis the hours run on and takes its size from the control's
 * HdrHoursRect.
 */
using CalendarCntlTypes;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalendarCntl {
	public class VisualHeaderTime : FrameworkElement {
		internal VisualHeaderTime(CalendarCntl cntl) {
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
			Base = cntl;
			RenderTransform = Base.ScrollTransformXY;
			// Horizontal layout lists hours down the side, so the ruler follows Y scrolling;
			// vertical layout follows X scrolling.
			if (Base.Orientation == CalendarOrientation.Horizontal) {
				RenderTransform = Base.ScrollTransformY;
			} else {
				RenderTransform = Base.ScrollTransformX;
			}
		}

		internal Rect ArrangeRect {
			get {
				var rect0 = Base.HdrHoursRect;
				return new Rect(0, 0, rect0.Width, rect0.Height);
			}
		}

		internal CalendarCntl Base { get; private set; }

		internal Layer Layer => Base.LayerHdrHours;

		internal Rect RenderRect {
			get {
				return new Rect(new Point(0, 0), RenderSize);
			}
		}


		/// <summary>
		/// Asks for a redraw after arranging, so the cells are repainted at the new size.
		/// </summary>
		internal void Arrange() {
			var rect = ArrangeRect;
			base.Arrange(rect);
			this.InvalidateVisual();
		}


		protected override void OnRender(DrawingContext dc) {
			Draw(dc);
		}

		void Draw(DrawingContext dc) {
			var hourSize = Base.HourCellSize;
			var isHorizontal = Base.Orientation == CalendarOrientation.Horizontal;
			var gran = Base.Grouping;
			var rect = RenderRect;

			for (Int32 hour = 23; hour >= 0; hour--) {
				var date = DateTime.Today.Add(TimeSpan.FromHours(hour));
				Rect rect0;
				if (isHorizontal) {
					// Each cell sits at hour times the hour cell size, and 1 pixel is left free at
					// the ruler's outer edge.
					rect0 = new Rect(0, (hour) * hourSize.Height, rect.Width - 1, hourSize.Height);
				} else {
					rect0 = new Rect(hour * hourSize.Width, 0, hourSize.Width, rect.Height - 1);
				}
				dc.DrawRectangle(Base.HeaderBrush, null, rect0);
				var top = (int)rect0.Top;
				var bottom = (int)rect0.Bottom;
				var left = (int)rect0.Left;
				var right = (int)rect0.Right;
				if (isHorizontal) {
					DrawingEx.DrawLineEx(dc, Base.BackPen, new Point(left, bottom), new Point(right, bottom));
				} else {
					DrawingEx.DrawLineEx(dc, Base.BackPen, new Point(right, top), new Point(right, bottom));
				}

				Brush textBrush = Base.HeaderTextBrush;
				// The format "H " gives the hour without a leading zero, followed by a space.
				var txt = date.ToString("H ");
				txt = txt.Substring(0, 1).ToUpper() + txt.Substring(1, txt.Length - 1);

				var fs = Base.HeaderFont.Size;

				var fmt = new FormattedText(txt, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Base.HeaderFont.Typeface, fs, textBrush, null, Base.TextFormattingMode);
				{
					Point pt;
					if (isHorizontal) {
						// Horizontal labels are right aligned 8 pixels inside the cell and 5 below
						// its top, and the width used for trimming shrinks by the same 8.
						pt = new Point(rect0.Right - 8 - fmt.Width, rect0.Top + 5);
						rect0.Width -= 8;
					} else {
						// Vertical labels are centered vertically. Horizontally they sit 10 pixels
						// in when the spare width exceeds 20 plus the label width, are centered
						// when there is any spare, and start at the left edge otherwise. Example:
						// a 60 wide cell with a 12 wide label leaves 48 > 32, so x = left + 10.
						var yy = (rect0.Top + rect0.Bottom - fmt.Height)/2;
						var rr = rect0.Width - fmt.Width;
						if (rr > 20 + fmt.Width) {
							pt = new Point(rect0.Left + 10, yy);
						} else if (rr > 0) {
							pt = new Point(rect0.Left + rr / 2, yy);
						} else {
							pt = new Point(rect0.Left , yy);
						}
					}
					fmt.MaxTextWidth = rect0.Width;
					fmt.MaxTextHeight = rect0.Height;
					fmt.Trimming = TextTrimming.CharacterEllipsis;
					dc.DrawText(fmt, pt);
				}
			}
		}

	}
}
