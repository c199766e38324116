/*
 * Base class for the control's drawing layers: it owns a VisualCollection of child visuals,
 * reports them through VisualChildrenCount and GetVisualChild, and renders by calling Draw, which
 * subclasses override.
 */
using CalendarCntl;
using System.Windows;
using System.Windows.Media;

namespace CalendarCntl {
    abstract class Layer : FrameworkElement {

        public Layer(CalendarCntl cntl) {
            Base = cntl;
            Children = new VisualCollection(this);
        }

        public CalendarCntl Base { get; set; }

        public VisualCollection Children { get; set; }

        protected override int VisualChildrenCount => Children.Count;

        /// <summary>
        /// Queues a new render pass, which runs OnRender and so Draw.
        /// </summary>
        public void Invalidate() {
            this.InvalidateVisual();
        }

        protected virtual void Draw(DrawingContext dc) {
        }

        protected override Visual GetVisualChild(int index) {
            return Children[index];
        }

        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);
            Draw(dc);
        }

    }
}
