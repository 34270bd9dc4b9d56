/*
 * A filled polygon element of a point symbol, in coordinates local to that symbol. It draws only
 * when its fill color matches the requested color, and its bounds are shifted by the position
 * given.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class PointSymbolArea : PointSymbolElement
    {
        private MapAreaGeometry data;
        private MapColorRef fillColor;

        //-----------------------------------------------------

        public MapAreaGeometry Data
        {
            get { return this.data; }
            set { this.data = value; }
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
            // Without a fill color the element never draws, has empty bounds and reports no color.
            if (this.FillColor == null)
                return;

            if (this.FillColor.Matches(mapColor) == false)
                return;

            PathGeometry geometry = this.data.GetGeometry();

            Brush fillBrush = new SolidColorBrush(mapColor.Color);
            drawingContext.DrawGeometry(fillBrush, null, geometry);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(Point position)
        {
            Rect boundingRect = Rect.Empty;

            if (this.FillColor == null)
                return boundingRect;

            PathGeometry geometry = this.data.GetGeometry();

            // WPF throws when offsetting Rect.Empty, so only a non-empty box is shifted to the
            // position.
            boundingRect = geometry.Bounds;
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
