/*
 * Turns a stored thickness, color reference and join style into a WPF Pen and draws geometry with
 * it, solid or dashed. Both drawing methods first require that the passed MapColor matches the
 * stroke's color reference and that thickness is positive, then build the pen through GetPen, so a
 * stroke draws nothing for any other color.
 */
using System.Windows;

using System.Windows.Media;

namespace OcadMapLibrary
{
    public class MapStroke
    {
        private double thickness;
        private MapColorRef color;
        private PenLineJoin lineJoinStyle;

        public MapStroke()
        {
            // Bevel applies unless LineJoinStyle is changed; only Round also makes GetPen use
            // round caps.
            lineJoinStyle = PenLineJoin.Bevel;    // default.
        }

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; }
        }

        public MapColorRef Color
        {
            get { return color; }
            set { color = value; }
        }

        public PenLineJoin LineJoinStyle
        {
            get { return lineJoinStyle; }
            set { lineJoinStyle = value; }
        }

        public bool MatchesColor(MapColor mapColor)
        {
            // A stroke without a color reference matches nothing and so is never drawn.
            if (Color == null)
            {
                return false;
            }
            return Color.Matches(mapColor);
        }

        private Pen GetPen(MapColor mapColor)
        {
            Pen pen = new Pen(new SolidColorBrush(mapColor.Color), Thickness);
            pen.LineJoin = LineJoinStyle;
            // Round joins get round end caps; every other join style gets flat caps, so lines stop
            // exactly at their endpoints.
            if (LineJoinStyle == PenLineJoin.Round)
            {
                pen.StartLineCap = PenLineCap.Round;
                pen.EndLineCap = PenLineCap.Round;
            }
            else
            {
                pen.StartLineCap = PenLineCap.Flat;
                pen.EndLineCap = PenLineCap.Flat;
            }
            return pen;
        }

        /// <summary>
        /// Draw geometry with this stroke.
        /// </summary>
        public void DrawGeometry(Geometry geometry, DrawingContext drawingContext, MapColor mapColor)
        {
            if (!MatchesColor(mapColor) || Thickness <= 0)
            {
                return;
            }
            // Set up the pen.
            Pen pen = GetPen(mapColor);
            drawingContext.DrawGeometry(null, pen, geometry);
        }

        public void DrawGeometryWithDashes(Geometry geometry, DoubleCollection dashes, double dashOffset, DrawingContext drawingContext, MapColor mapColor)
        {
            if (!MatchesColor(mapColor) || Thickness <= 0)
            {
                return;
            }
            // Set up the pen.
            Pen pen = GetPen(mapColor);
            pen.DashCap = PenLineCap.Flat;
            DashStyle dashStyle = new DashStyle();
            pen.DashStyle = dashStyle;
            // The dash pattern in OCAD is in mm, so we must correct for stroke width.
            DoubleCollection correctedDashes = dashes.Clone();
            // Working on a clone leaves the caller's collection unchanged. WPF reads dash lengths
            // as multiples of pen thickness, so with Thickness 0.5 a dash of 2 becomes 4.
            for (int i = 0; i < correctedDashes.Count; i++)
            {
                correctedDashes[i] = correctedDashes[i] / Thickness;
            }
            dashStyle.Dashes = correctedDashes;
            // The offset is scaled the same way; the earlier Thickness check keeps these divisions
            // away from zero.
            dashStyle.Offset = dashOffset / Thickness;

            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
