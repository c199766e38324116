/*
 * Panel for one date segment's working time, kept on the control's working time layer and moved by
 * the shared XY scroll transform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalendarCntl {
    internal class VisualWorkingTimeSegment : Panel {

        internal VisualWorkingTimeSegment(VisualDateSegment vds) {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            VisualDateSegment = vds;
            RenderTransform = Base.ScrollTransformXY;
        }

        CalendarCntl Base => VisualDateSegment.Base;

        Layer Layer => Base.LayerWorkingTime;

        VisualDateSegment VisualDateSegment { get; set; }

        /// <summary>
        /// The Contains check makes Attach idempotent, since adding a visual that already has a
        /// parent throws.
        /// </summary>
        internal void Attach() {
            if (!Layer.Children.Contains(this)) {
                Layer.Children.Add(this);
            }
        }

        internal void Detach() {
            if (Layer.Children.Contains(this)) {
                Layer.Children.Remove(this);
            }
        }

    }
}
