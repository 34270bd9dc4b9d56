/*
 * Draws a small square handle over one point of a CustomPath segment: its start, its end or, for a
 * quadratic Bezier, its control point. CustomPath, SegmentNum and PointType must be set before the
 * handle is arranged or rendered, since Centre reads the segment through them. SetPoint moves the
 * path's point and then the handle's transform, so the handle follows a drag without being drawn
 * again.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace OPlanner
{
    // The handle of one point of a drawing. The mouse events of the handle are
    // handled by the visual of the drawing (ODrawingObjectVisual).
    public class LinePointAdorner : Adorner
    {
        /// <summary>
        /// Side of the square in drawing units; the square spans -3 to 3 around the point.
        /// </summary>
        private const double HandleSize = 6;

        private int segmentNum;
        private CustomPath customPath;
        private PointType pointType;
        private TranslateTransform position;

        public LinePointAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.position = new TranslateTransform();
            this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        public int SegmentNum
        {
            get { return this.segmentNum; }
            set { this.segmentNum = value; }
        }

        public CustomPath CustomPath
        {
            set { this.customPath = value; }
        }

        public PointType PointType
        {
            get { return this.pointType; }
            set { this.pointType = value; }
        }

        public CustomPathSegment Segment
        {
            get { return this.customPath.Segments[this.segmentNum]; }
        }

        // The point in the coordinates of the drawing
        public Point Centre
        {
            get
            {
                if (this.pointType == PointType.Start)
                {
                    return this.Segment.Start;
                }
                if (this.pointType == PointType.End)
                {
                    return this.Segment.End;
                }

                // Any type other than Start or End is taken as the control point; the cast throws
                // if the segment is not a CustomQuadraticBezierSegment.
                return ((CustomQuadraticBezierSegment)this.Segment).Control;
            }
        }

        public void SetPoint(Point point)
        {
            // The path changes first so that UpdatePosition reads the new point through Centre.
            this.customPath.MovePoint(this.segmentNum, this.pointType, point);
            this.UpdatePosition();
        }

        private void UpdatePosition()
        {
            // the handle is drawn through this transform, so it follows the point without being drawn again
            Point centre = this.Centre;
            this.position.X = centre.X;
            this.position.Y = centre.Y;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Refreshing here too picks up a point that changed in the path without going through
            // SetPoint.
            this.UpdatePosition();
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            this.UpdatePosition();

            Brush fill = Brushes.White;
            // Control points are yellow; start and end points are white.
            if (this.pointType == PointType.Control)
            {
                fill = Brushes.Yellow;
            }

            drawingContext.PushTransform(this.position);
            drawingContext.DrawRectangle(fill, new Pen(Brushes.Blue, 1), new Rect(-HandleSize / 2, -HandleSize / 2, HandleSize, HandleSize));
            drawingContext.Pop();
        }
    }
}
