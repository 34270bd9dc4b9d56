/*
 * A stroked path element of a point symbol: it draws its path with a pen of StrokeThickness when
 * the stroke color matches and the thickness is positive. Its bounds are the stroked path's
 * bounds, shifted by the position given.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class PointSymbolLine : PointSymbolElement
    {
        private MapPathFigure data;
        private MapColorRef strokeColor;
        private double strokeThickness;

        //-----------------------------------------------------

        public MapPathFigure Data
        {
            get { return this.data; }
            set { this.data = value; }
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

            // No fill brush is passed below, so a closed path is outlined, not filled.
            PathGeometry geometry = this.data.GetGeometry();

            Pen strokePen = new Pen(new SolidColorBrush(mapColor.Color), this.StrokeThickness);
            drawingContext.DrawGeometry(null, strokePen, geometry);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(Point position)
        {
            Rect boundingRect = Rect.Empty;

            if (this.StrokeThickness <= 0 || this.StrokeColor == null)
                return boundingRect;

            PathGeometry geometry = this.data.GetGeometry();

            // GetRenderBounds with a pen takes in the stroke's width, joins and caps; the brush
            // color plays no part in it.
            Pen strokePen = new Pen(Brushes.Black, this.StrokeThickness);
            boundingRect = geometry.GetRenderBounds(strokePen);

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
