/*
 * Renders a filled area for one map color at a time by layering up to four parts: a solid fill,
 * two independent line hatchings and a repeated tile pattern of a point symbol. Each part is
 * skipped unless its own color reference matches the requested color, so calling DrawSymbol once
 * per map color builds the full area. Hatching and tiles are clipped to the area geometry. They
 * are laid on grids of whole multiples of their spacing in the rotated frame, so adjacent areas'
 * patterns line up. Bounds come from the outline alone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class AreaSymbol : MapSymbol
    {
        /// <summary>
        /// Any of these four may be null; each drawing step checks its own and then skips only that
        /// part.
        /// </summary>
        private MapColorRef fillColor;
        private MapHatchInfo hatching1;
        private MapHatchInfo hatching2;
        private MapTileInfo tileInfo;

        //-----------------------------------------------------

        public MapColorRef FillColor
        {
            get { return this.fillColor; }
            set { this.fillColor = value; }
        }

        //-----------------------------------------------------

        public MapHatchInfo Hatching1
        {
            get { return this.hatching1; }
            set { this.hatching1 = value; }
        }

        //-----------------------------------------------------

        public MapHatchInfo Hatching2
        {
            get { return this.hatching2; }
            set { this.hatching2 = value; }
        }

        //-----------------------------------------------------

        public MapTileInfo TileInfo
        {
            get { return this.tileInfo; }
            set { this.tileInfo = value; }
        }

        //-----------------------------------------------------

        public void DrawSymbol(MapAreaGeometry data, double fillRotation, DrawingContext drawingContext, MapColor mapColor)
        {
            // Hidden symbols and outlines with no length draw nothing; GetBoundingRect applies the
            // same two tests.
            if (this.IsHidden)
                return;

            if (data.MainFigure.HasLength() == false)
                return;

            // Later parts paint over earlier ones, so hatch lines and tiles sit on top of the
            // solid fill.
            this.DrawMainFill(data, drawingContext, mapColor);
            this.DrawHatching(data, fillRotation, this.hatching1, drawingContext, mapColor);
            this.DrawHatching(data, fillRotation, this.hatching2, drawingContext, mapColor);
            this.DrawTile(data, fillRotation, drawingContext, mapColor);
        }

        //-----------------------------------------------------

        private void DrawMainFill(MapAreaGeometry data, DrawingContext drawingContext, MapColor mapColor)
        {
            if (this.FillColor == null)
                return;

            if (this.FillColor.Matches(mapColor) == false)
                return;

            Geometry geometry = data.GetGeometry();

            Brush fillBrush = new SolidColorBrush(mapColor.Color);
            drawingContext.DrawGeometry(fillBrush, null, geometry);
        }

        //-----------------------------------------------------

        private void DrawHatching(MapAreaGeometry data, double fillRotation, MapHatchInfo hatching, DrawingContext drawingContext, MapColor mapColor)
        {
            if (hatching == null)
                return;

            if (hatching.Color.Matches(mapColor) == false)
                return;

            Geometry geometry = data.GetGeometry();

            // A spacing of zero or less returns before anything is pushed, so no Pop is owed; with
            // zero the loop below would never advance.
            double hatchSpacing = hatching.HatchSpacing;    // in meters
            if (hatchSpacing <= 0)
                return;

            // The hatch angle and the object's fill rotation add up, and RotateTransform takes
            // degrees and turns about the origin.
            double hatchAngle = hatching.HatchAngle + fillRotation;
            RotateTransform rotateTransform = new RotateTransform(hatchAngle);

            // The clip is pushed first, so it stays in map coordinates while the lines are drawn
            // in the rotated frame; the two Pops at the end undo both in reverse order.
            drawingContext.PushClip(geometry);
            drawingContext.PushTransform(rotateTransform);

            Rect geometryRect = geometry.Bounds;
            Rect rotatedGeometryRect = geometryRect;
            // Mapping the area bounds through the inverse rotation gives a box in the rotated
            // frame that covers the whole area, so vertical lines across it fill the clip at any
            // angle.
            rotatedGeometryRect = rotateTransform.Inverse.TransformBounds(geometryRect);

            Pen strokePen = new Pen(new SolidColorBrush(mapColor.Color), hatching.StrokeThickness);
            double offset = 0;              // in meters
            // The first line is placed at the multiple of the spacing nearest the left edge.
            // Example: Left 7.3 and spacing 2 give Round(3.65) = 4, offset 0.7, first line at x =
            // 8. Left 8.9 gives Round(4.45) = 4, first line at 8, just outside the box where the
            // clip hides it.
            int nearestValue = (int)Math.Round(rotatedGeometryRect.Left / hatchSpacing);
            offset = hatchSpacing * nearestValue - rotatedGeometryRect.Left;

            double x = rotatedGeometryRect.Left + offset;
            // Half the stroke is added to Right so that a line just past the edge, whose width
            // still reaches inside, is drawn.
            while (x <= rotatedGeometryRect.Right + hatching.StrokeThickness / 2)
            {
                drawingContext.DrawLine(strokePen, new Point(x, rotatedGeometryRect.Top), new Point(x, rotatedGeometryRect.Bottom));
                x += hatchSpacing;
            }

            drawingContext.Pop();
            drawingContext.Pop();
        }

        //-----------------------------------------------------

        private void DrawTile(MapAreaGeometry data, double fillRotation, DrawingContext drawingContext, MapColor mapColor)
        {
            if (this.TileInfo == null)
                return;

            // A tile needs both a symbol and a mode other than None; ContainsColor then lets the
            // whole grid be skipped for colors the tile symbol never paints.
            if (this.TileInfo.TileSymbol == null || this.TileInfo.TileMode == MapTileMode.None)
                return;

            if (this.TileInfo.TileSymbol.ContainsColor(mapColor) == false)
                return;

            Geometry geometry = data.GetGeometry();

            // From here every exit must pop this clip; the early return below and the final Pop
            // both do.
            drawingContext.PushClip(geometry);

            Rect geometryRect = geometry.Bounds;
            Rect rotatedGeometryRect = geometryRect;

            double tileRotation = this.TileInfo.Rotation + fillRotation;

            // find bouning rect of geometry rotated in the opposite direction for tile rotation in order to get the minimal
            // bouning box for drawing the tiles
            if (tileRotation != 0)
            {
                // A clone is rotated so the area's own geometry keeps no transform; with rotation
                // 0 the plain bounds are used as they are.
                var counterRotateTransform = new RotateTransform(-tileRotation);
                var rotatedGeometry = geometry.Clone();
                rotatedGeometry.Transform = counterRotateTransform;
                rotatedGeometryRect = rotatedGeometry.Bounds;
            }

            // The symbol's extent around its own origin; its Left and Top later shift each copy so
            // that this box starts at the tile corner.
            Rect symbolBoundingRect = this.TileInfo.TileSymbol.GetBoundingRect(new Point(0, 0));

            double tileWidth = this.TileInfo.TileWidth;
            double tileHeight = this.TileInfo.TileHeight;
            // Zero or negative tile sizes would never advance the loops, and an empty symbol has
            // nothing to draw, so only the clip is popped.
            if (tileWidth <= 0 || tileHeight <= 0 || symbolBoundingRect.IsEmpty)
            {
                drawingContext.Pop();
                return;
            }

            RotateTransform rotateTransform = null;

            // The rotation is pushed only when non-zero and popped under the same test at the end,
            // keeping pushes and pops paired.
            if (tileRotation != 0)
            {
                rotateTransform = new RotateTransform(tileRotation);
                drawingContext.PushTransform(rotateTransform);
            }

            double symbolOffsetX = -symbolBoundingRect.Left;
            double symbolOffsetY = -symbolBoundingRect.Top;

            double offsetX = 0;
            double offsetY = 0;

            // calc x offset
            int nearestValue = (int)Math.Floor(rotatedGeometryRect.Left / tileWidth);
            // Floor, unlike Round in the hatching, puts the first tile at or before the edge.
            // Example: Left 7.3 and width 2 give Floor(3.65) = 3, offsetX -1.3, first column at x
            // = 6.
            offsetX = tileWidth * nearestValue - rotatedGeometryRect.Left;

            // calc y offset
            nearestValue = (int)Math.Floor(rotatedGeometryRect.Top / tileHeight);
            offsetY = tileHeight * nearestValue - rotatedGeometryRect.Top;

            int rowIdx = 0;
            double y = rotatedGeometryRect.Top + offsetY;

            while (y <= rotatedGeometryRect.Bottom)
            {
                double honeycombOffsetX = 0;
                // rowIdx alternates 0, 1, 0, 1; in honeycomb mode every second row starts half a
                // tile further left, staggering the rows.
                if (rowIdx == 1 && this.TileInfo.TileMode == MapTileMode.Honeycomb)
                    honeycombOffsetX = -tileWidth / 2;

                double x = rotatedGeometryRect.Left + honeycombOffsetX + offsetX;
                while (x <= rotatedGeometryRect.Right)
                {
                    // The tile's box in the rotated frame is mapped back to map coordinates and
                    // tested against the area bounds. Copies wholly outside are skipped, and the
                    // clip trims those that overlap.
                    Rect tileRect = new Rect(x, y,
                        symbolBoundingRect.Width, symbolBoundingRect.Height);

                    if (rotateTransform != null)
                        tileRect = rotateTransform.TransformBounds(tileRect);

                    // check if within visible bounds
                    if (Rect.Intersect(tileRect, geometryRect) != Rect.Empty)
                    {
                        // Translating by x minus the symbol's Left and y minus its Top puts the
                        // corner of the symbol's bounding box at (x, y).
                        var translateTransform = new TranslateTransform(x + symbolOffsetX, y + symbolOffsetY);
                        drawingContext.PushTransform(translateTransform);

                        this.TileInfo.TileSymbol.DrawSymbol(drawingContext, mapColor);

                        drawingContext.Pop();
                    }

                    x += tileWidth;
                }

                rowIdx++;
                if (rowIdx >= 2)
                    rowIdx = 0;

                y += tileHeight;
            }

            if (tileRotation != 0)
                drawingContext.Pop();

            drawingContext.Pop();
        }

        //-----------------------------------------------------

        public Rect GetBoundingRect(MapAreaGeometry data)
        {
            // The outline's bounds suffice: hatches and tiles are clipped to it and the fill has
            // no pen, so nothing drawn reaches outside.
            Rect boundingRect = Rect.Empty;

            if (this.IsHidden)
                return boundingRect;

            if (data.MainFigure.HasLength() == false)
                return boundingRect;

            Geometry geometry = data.GetGeometry();

            return geometry.Bounds;
        }
    }
}
