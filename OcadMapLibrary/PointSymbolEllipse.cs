/*
 * A circle outline element of a point symbol: it strokes a circle of Radius around Center with a
 * pen of StrokeThickness, but only for a matching stroke color. Its bounds add half the stroke to
 * the radius and are shifted by the position given.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class PointSymbolEllipse : PointSymbolElement
    {
        private Point center;
        private double radius;
        private MapColorRef strokeColor;
        private double strokeThickness;

        //-----------------------------------------------------

        public Point Center
        {
            get { return this.center; }
            set { this.center = value; }
        }

        //-----------------------------------------------------

        public double Radius
        {
            get { return this.radius; }
            set { this.radius = value; }
        }

        //-----------------------------------------------------

        public MapColorRef StrokeColor
        {
            get { return this.strokeColor; }
            set { this.strokeColor = value; }
        }

        //-----------------------------------------------------

        public double StrokeThickness
        {
            get { return this.strokeThickness; }
            set { this.strokeThickness = value; }
        }

        //-----------------------------------------------------

        public override void Draw(DrawingContext drawingContext, MapColor mapColor)
        {
            if (this.StrokeColor == null)
                return;

            if (this.StrokeColor.Matches(mapColor) == false)
                return;

            // A zero or negative thickness draws nothing; GetBoundingRect and ContainsColor treat
            // it the same way.
            if (this.StrokeThickness <= 0)
                return;

            Pen strokePen = new Pen(new SolidColorBrush(mapColor.Color), this.StrokeThickness);
            // Radius serves both axes, so the shape is always a circle.
            drawingContext.DrawEllipse(null, strokePen, this.Center, this.radius, this.radius);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(Point position)
        {
            Rect boundingRect = Rect.Empty;

            if (this.StrokeThickness <= 0 || this.StrokeColor == null)
                return boundingRect;

            // The pen straddles the outline, so half its thickness lies outside: radius 2 and
            // thickness 0.5 give 2.25, a 4.5 by 4.5 box around Center before the shift.
            double radius = this.radius + this.StrokeThickness / 2;
            boundingRect = new Rect(this.Center.X - radius, this.Center.Y - radius, radius * 2, radius * 2);
            if (boundingRect.IsEmpty == false)
                boundingRect.Offset(position.X, position.Y);

            return boundingRect;
        }

        //-----------------------------------------------------

        public override bool ContainsColor(MapColor mapColor)
        {
            // Mirrors the tests in Draw, so it is true exactly when Draw would paint something for
            // this color.
            bool hasMatch = (this.StrokeColor != null && this.StrokeThickness > 0 && this.StrokeColor.Matches(mapColor));
            if (hasMatch == true)
                return true;

            return false;
        }
    }
}
