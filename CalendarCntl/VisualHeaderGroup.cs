/*
 * Group level header for a date segment: it reuses VisualDateHeader's text fitting and drawing,
 * but is placed at the segment's GroupHeaderRect and always uses the main header font.
 */
using CalendarCntlTypes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalendarCntl {
	public class VisualHeaderGroup : VisualDateHeader {
		internal VisualHeaderGroup(VisualDateSegment ds) : base(ds) {
		}

		public override HeaderDateContentType DateHeaderContentType {
			get {
				var type = HeaderDateContentType.Unknown;
				switch (Grouping) {
					case DateSegmentGrouping.ByDate:
					case DateSegmentGrouping.DateOnly:
						type = HeaderDateContentType.Date;
						break;
					case DateSegmentGrouping.ByGroup:
						type = HeaderDateContentType.CalendarName;
						break;
					default:
						type = HeaderDateContentType.Unknown;
						break;
				}
				return type;
			}
		}

		protected override Rect ArrangeRect => VisualDateSegment.GroupHeaderRect;

		protected override double FontSize => Base.HeaderFont.Size;

		protected override Typeface TypeFace => Base.HeaderFont.Typeface;

		internal override void Attach() {
			// DateOnly grouping has no group level, so the header is hidden yet still attached and
			// arranged; Hidden keeps its layout slot.
			if (Grouping == DateSegmentGrouping.DateOnly) {
				this.Visibility = Visibility.Hidden;
			} else {
				this.Visibility = Visibility.Visible;
			}
			base.Attach();
		}

	}
}
