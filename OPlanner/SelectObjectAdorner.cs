using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace OPlanner
{
    // The frame drawn around a selected object on the map
    public class SelectObjectAdorner : Adorner
    {
        private RectangleGeometry frame;
        private Pen pen;

        public SelectObjectAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.frame = new RectangleGeometry();
            // The frame is a 1-pixel dashed blue outline.
            this.pen = new Pen(Brushes.Blue, 1);
            this.pen.DashStyle = DashStyles.Dash;

            // the clicks go to the object under the frame
            this.IsHitTestVisible = false;
        }

        // The bounds of the adorned visual, in its own coordinates
        private Rect GetBounds()
        {
            OObjectVisual objectVisual = this.AdornedElement as OObjectVisual;
            if (objectVisual != null)
            {
                // Object visuals report their own bounds, which can differ from RenderSize.
                return objectVisual.GetVisualBounds();
            }

            return new Rect(this.AdornedElement.RenderSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // the object may have been moved, turned or redrawn since the last arrange
            Rect bounds = this.GetBounds();
            // The frame is 2 pixels outside the bounds on each side, so a width of 40 gives 44.
            bounds.Inflate(2, 2);
            this.frame.Rect = bounds;

            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The null brush means only the outline is drawn.
            drawingContext.DrawGeometry(null, this.pen, this.frame);
        }
    }
}
