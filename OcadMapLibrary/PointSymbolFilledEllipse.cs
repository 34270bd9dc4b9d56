/*
 * Declares the element base that point symbols are built from, and a filled circle implementing
 * it. Each element can draw itself for one map color, report its bounds at a position, and say
 * whether it uses a color. The circle draws only for a matching fill color, without an outline.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    /// <summary>
    /// Elements draw in the symbol's local coordinates; GetBoundingRect receives the position to
    /// shift that local box by.
    /// </summary>
    public abstract class PointSymbolElement
    {
        public abstract void Draw(DrawingContext drawingContext, MapColor mapColor);

        public abstract Rect GetBoundingRect(Point position);

        /// <summary>
        /// Lets a caller skip an element for a color it never paints.
        /// </summary>
        public abstract bool ContainsColor(MapColor mapColor);
    }

    public class PointSymbolFilledEllipse : PointSymbolElement
    {
        private Point center;
        private double radius;
        private MapColorRef fillColor;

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

        public MapColorRef FillColor
        {
            get { return this.fillColor; }
            set { this.fillColor = value; }
        }

        //-----------------------------------------------------

        public override void Draw(DrawingContext drawingContext, MapColor mapColor)
        {
            if (this.FillColor == null)
                return;

            if (this.FillColor.Matches(mapColor) == false)
                return;

            Brush fillBrush = new SolidColorBrush(mapColor.Color);
            // Radius serves both axes, so the shape is always a circle.
            drawingContext.DrawEllipse(fillBrush, null, this.Center, this.radius, this.radius);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(Point position)
        {
            Rect boundingRect = Rect.Empty;

            if (this.FillColor == null)
                return boundingRect;

            // Example: Center (1, 1) and radius 0.5 give a box from (0.5, 0.5), 1 by 1, before the
            // shift by position.
            boundingRect = new Rect(this.Center.X - this.radius, this.Center.Y - this.radius, this.radius * 2, this.radius * 2);
            if (boundingRect.IsEmpty == false)
                boundingRect.Offset(position.X, position.Y);

            return boundingRect;
        }

        //-----------------------------------------------------

        public override bool ContainsColor(MapColor mapColor)
        {
            // Uses the same tests as Draw, so it is true exactly when Draw would paint something
            // for this color.
            bool hasMatch = (this.FillColor != null && this.FillColor.Matches(mapColor));
            if (hasMatch == true)
                return true;

            return false;
        }
    }
}
