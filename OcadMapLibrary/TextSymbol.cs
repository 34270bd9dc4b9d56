/*
 * Stores the style of a text map symbol and lays text out line by line for it. DrawSymbol splits
 * the text into \r\n lines, places tab-separated cells on column stops, and draws the text and an
 * optional line under each line into a DrawingContext for one map color. GetBoundingRect repeats
 * the same layout arithmetic without drawing, to measure the result. DrawSymbol calls
 * GetBoundingRect for the underline length, so the two loops must stay in step when either is
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace OcadMapLibrary
{
    public class TextSymbol : MapSymbol
    {
        private MapColorRef textColor;
        public MapColorRef TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        private double fontSize;
        public double FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        private double lineHeight;
        public double LineHeight
        {
            get { return lineHeight; }
            set { lineHeight = value; }
        }

        private List<double> columnWidths;
        public List<double> ColumnWidths
        {
            get { return columnWidths; }
            set { columnWidths = value; }
        }

        private FontFamily fontFamily;
        public FontFamily FontFamily
        {
            get { return fontFamily; }
            set { fontFamily = value; }
        }

        private FontStyle style;
        public FontStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        private FontWeight weight;
        public FontWeight Weight
        {
            get { return weight; }
            set { weight = value; }
        }

        private TextAlignment alignment;
        public TextAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        private MapColorRef lineBelowColor;
        public MapColorRef LineBelowColor
        {
            get { return lineBelowColor; }
            set { lineBelowColor = value; }
        }

        private double lineBelowWidth;
        public double LineBelowWidth
        {
            get { return lineBelowWidth; }
            set { lineBelowWidth = value; }
        }

        private double lineBelowOffset;
        public double LineBelowOffset
        {
            get { return lineBelowOffset; }
            set { lineBelowOffset = value; }
        }

        private double paragraphSpace;
        public double ParagraphSpace
        {
            get { return paragraphSpace; }
            set { paragraphSpace = value; }
        }

        /// <summary>
        /// Builds one run of text with a fixed en-GB culture, left-to-right flow and normal
        /// stretch; a positive maxWidth turns wrapping on at that width, while zero or less leaves
        /// it off.
        /// </summary>
        private FormattedText GetFormattedText(string text, System.Windows.Media.Color color, double maxWidth)
        {
            FormattedText result = new FormattedText(
                text,
                new CultureInfo("en-GB"),
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, Style, Weight, FontStretches.Normal), 
                FontSize, 
                new SolidColorBrush(color));

            if (maxWidth > 0)
            {
                result.MaxTextWidth = maxWidth;
            }

            result.TextAlignment = Alignment;
            result.LineHeight = LineHeight;
            result.Trimming = TextTrimming.None;

            return result;
        }

        /// <summary>
        /// Draws only the parts whose color matches mapColor: the text when TextColor matches, the
        /// underline when LineBelowColor matches and LineBelowWidth is positive. With a null
        /// mapColor neither matches, so nothing is drawn.
        /// </summary>
        public void DrawSymbol(string text, Rect layoutRect, double rotation, System.Windows.Media.DrawingContext drawingContext, MapColor mapColor)
        {
            if (IsHidden)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            bool textColorMatch = false;
            bool lineBelowColorMatch = false;
            if (mapColor != null)
            {
                textColorMatch = this.TextColor.Matches(mapColor);
                if (this.LineBelowColor != null && this.LineBelowWidth > 0)
                {
                    lineBelowColorMatch = this.LineBelowColor.Matches(mapColor);
                }
            }

            if (!lineBelowColorMatch && !textColorMatch)
            {
                return;
            }

            double lineWidth = 0;
            if (lineBelowColorMatch)
            {
                // The underline spans the widest line of the whole block, taken from an unrotated
                // measurement, and has the same length under every line.
                lineWidth = GetBoundingRect(text, layoutRect, 0).Width;
            }

            // Drops one leading \r and then one leading \n, so a leading \r\n is removed once;
            // GetBoundingRect strips the text the same way.
            string dText = text;
            if (dText.StartsWith("\r"))
            {
                dText = dText.Substring(1);
            }

            if (dText.StartsWith("\n"))
            {
                dText = dText.Substring(1);
            }

            System.Windows.Media.Color color = System.Windows.Media.Colors.Black;
            if (mapColor != null)
            {
                color = mapColor.Color;
            }

            double paragraphSpace = 0;
            double verticalAdjust = 0;
            // A zero width marks point text: layoutRect.Top then lies 0.8 line heights below the
            // top of the first line, and wrapping stays off.
            if (layoutRect.Width == 0)
            {
                verticalAdjust = -this.LineHeight * 0.8;
            }

            // Rotation is in degrees about the left edge, 0.8 line heights below the top;
            // GetBoundingRect uses the same pivot, and the matching Pop runs at the end.
            if (rotation != 0)
            {
                RotateTransform transform = new RotateTransform(
                    rotation,
                    layoutRect.Left,
                    layoutRect.Top + this.LineHeight * 0.8);
                drawingContext.PushTransform(transform);
            }

            double maxLineWidth = layoutRect.Width;
            // Only \r\n separates lines; a lone \r or \n stays inside a line's text.
            foreach (string line in dText.Split(new string[] { "\r\n" }, System.StringSplitOptions.None))
            {
                double linePosX = 0;
                // Tab layout applies only when ColumnWidths is set; otherwise the tabs are deleted
                // and the line is drawn as one run. The last entry of a set list is read here, so
                // the list needs at least one entry.
                if (this.ColumnWidths != null && line.IndexOf("\t") >= 0)
                {
                    string[] cells = line.Split('\t');
                    double cellLength = 0;
                    double columnWidth = 0;
                    double lastColumnWidth = ColumnWidths[ColumnWidths.Count - 1];
                    double forwardTabSpacing = 0;
                    // columnCount persists across the cells of one line, so each column width is
                    // consumed once per line.
                    int columnCount = 0;
                    for (int col = 0; col < cells.Length; col++)
                    {
                        // Moves to the next column stop at or beyond the previous cell's end:
                        // spacing starts at minus that cell's width and column widths are added
                        // until it is no longer negative. Past the end of the list the last width
                        // repeats; if that width is not positive the loop stops even while the
                        // spacing is still negative. Example with widths [50, 30]: a first cell 20
                        // wide puts the second at 50; a second cell 70 wide ends at 120, so the
                        // third goes to the stop at 140.
                        if (col > 0)
                        {
                            forwardTabSpacing = -cellLength;
                            do
                            {
                                if (columnCount >= ColumnWidths.Count)
                                {
                                    columnWidth = lastColumnWidth;

                                }
                                else
                                {
                                    columnWidth = ColumnWidths[columnCount];
                                }
                                columnCount += 1;
                                forwardTabSpacing += columnWidth;
                            } while (forwardTabSpacing < 0 && (columnCount < ColumnWidths.Count || lastColumnWidth > 0));
                        }
                        else
                        {
                            forwardTabSpacing = 0;
                        }
                        // Each cell wraps at the full layout width, not at its column width.
                        FormattedText tText = GetFormattedText(cells[col], color, layoutRect.Width);
                        cellLength = tText.WidthIncludingTrailingWhitespace;
                        Point pos = layoutRect.TopLeft;
                        pos.X += linePosX + forwardTabSpacing;
                        pos.Y += paragraphSpace + verticalAdjust;
                        // linePosX now holds this cell's right edge; since the next search starts
                        // at minus this cell's width, stops are counted from where this cell
                        // began.
                        linePosX += cellLength + forwardTabSpacing;
                        // Text of a non-matching color is skipped, but positions still advance, so
                        // a matching underline lands where the text would be.
                        if (textColorMatch)
                        {
                            drawingContext.DrawText(tText, pos);
                        }
                        if (linePosX > maxLineWidth)
                        {
                            maxLineWidth = linePosX;
                        }
                    }
                }
                else
                {
                    FormattedText tText = GetFormattedText(line.Replace("\t", ""), color, layoutRect.Width);
                    Point pos = layoutRect.TopLeft;
                    pos.X += linePosX;
                    pos.Y += paragraphSpace + verticalAdjust;
                    if (textColorMatch)
                    {
                        drawingContext.DrawText(tText, pos);
                    }
                    double lineX = tText.WidthIncludingTrailingWhitespace;
                    if (lineX > maxLineWidth)
                    {
                        maxLineWidth = lineX;
                    }
                }
                // verticalAdjust now holds the bottom of this line; the next line starts
                // paragraphSpace below it, which is 0 only before the first line.
                verticalAdjust += paragraphSpace + this.LineHeight;

                if (this.LineBelowColor != null && this.LineBelowWidth > 0)
                {
                    if (lineBelowColorMatch)
                    {
                        // The pen is centred on lineY, 0.2 of LineBelowOffset below the line's
                        // bottom. The space for pen width and offset is then added whether or not
                        // this color draws the line, keeping both passes aligned.
                        double lineY = layoutRect.Top + verticalAdjust + 0.2 * this.LineBelowOffset;
                        drawingContext.DrawLine(new Pen(new SolidColorBrush(color), this.LineBelowWidth), new Point(layoutRect.Left, lineY), new Point(layoutRect.Left + lineWidth, lineY));
                    }
                    verticalAdjust += this.LineBelowWidth + 0.2 * this.LineBelowOffset;
                }
                paragraphSpace = this.ParagraphSpace;
            }

            if (rotation != 0)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Returns the layout box of the text under the same line, tab and spacing rules as
        /// DrawSymbol, or Rect.Empty for a hidden symbol or blank text. The width starts from
        /// layoutRect.Width, so the result is never narrower than the given box.
        /// </summary>
        public Rect GetBoundingRect(string text, Rect layoutRect, double rotation)
        {
            if (IsHidden)
            {
                return Rect.Empty;
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                return Rect.Empty;
            }

            string dText = text;
            if (dText.StartsWith("\r"))
            {
                dText = dText.Substring(1);
            }

            if (dText.StartsWith("\n"))
            {
                dText = dText.Substring(1);
            }

            double paragraphSpace = 0;
            double verticalAdjust = 0;
            if (layoutRect.Width == 0)
            {
                verticalAdjust = -this.LineHeight * 0.8;
            }

            double maxLineWidth = layoutRect.Width;
            foreach (string line in dText.Split(new string[] { "\r\n" }, System.StringSplitOptions.None))
            {
                double linePosX = 0;
                if (this.ColumnWidths != null && line.IndexOf("\t") >= 0)
                {
                    string[] cells = line.Split('\t');
                    double cellLength = 0;
                    double columnWidth = 0;
                    double lastColumnWidth = ColumnWidths[ColumnWidths.Count - 1];
                    double forwardTabSpacing = 0;
                    int columnCount = 0;
                    for (int col = 0; col < cells.Length; col++)
                    {
                        if (col > 0)
                        {
                            forwardTabSpacing = -cellLength;
                            do {
                                if (columnCount >= ColumnWidths.Count)
                                {
                                    columnWidth = lastColumnWidth;

                                }
                                else
                                {
                                    columnWidth = ColumnWidths[columnCount];
                                }
                                columnCount += 1;
                                forwardTabSpacing += columnWidth;
                            } while (forwardTabSpacing < 0 && (columnCount < ColumnWidths.Count || lastColumnWidth > 0));
                        }
                        else
                        {
                            forwardTabSpacing = 0;
                        }
                        FormattedText tText = GetFormattedText(cells[col], System.Windows.Media.Colors.Black, layoutRect.Width);
                        cellLength = tText.WidthIncludingTrailingWhitespace;
                        Point pos = layoutRect.TopLeft;
                        pos.X += linePosX + forwardTabSpacing;
                        pos.Y += paragraphSpace + verticalAdjust;
                        linePosX += cellLength + forwardTabSpacing;
                        if (linePosX > maxLineWidth)
                        {
                            maxLineWidth = linePosX;
                        }
                    }
                }
                else
                {
                    FormattedText tText = GetFormattedText(line.Replace("\t", ""), System.Windows.Media.Colors.Black, layoutRect.Width);
                    Point pos = layoutRect.TopLeft;
                    pos.X += linePosX;
                    pos.Y += paragraphSpace + verticalAdjust;
                    double lineX = tText.WidthIncludingTrailingWhitespace;
                    if (lineX > maxLineWidth)
                    {
                        maxLineWidth = lineX;
                    }
                }
                verticalAdjust += paragraphSpace + this.LineHeight;

                if (this.LineBelowColor != null && this.LineBelowWidth > 0)
                {
                    verticalAdjust += this.LineBelowWidth + 0.2 * this.LineBelowOffset;
                }
                paragraphSpace = this.ParagraphSpace;
            }

            // Example for point text with LineHeight 10, ParagraphSpace 2, two lines and no
            // underline: verticalAdjust starts at -8, is 2 after the first line and 14 after the
            // second; adding back 8 gives height 22, and the top moves up to layoutRect.Top - 8.
            Rect rect = layoutRect;
            rect.Width = maxLineWidth;
            rect.Height = verticalAdjust;
            if (layoutRect.Width == 0)
            {
                rect.Height = rect.Height + this.LineHeight * 0.8;
                rect.Y = rect.Y - this.LineHeight * 0.8;
                // Only point text shifts by alignment, so its anchor becomes the left, centre or
                // right of the widest line; a boxed layout keeps layoutRect.X.
                if (this.Alignment == TextAlignment.Center)
                {
                    rect.X = rect.X - rect.Width / 2.0;
                }
                else if (this.Alignment == TextAlignment.Right)
                {
                    rect.X = rect.X - rect.Width;
                }
            }

            if (rotation != 0)
            {
                RotateTransform transform = new RotateTransform(
                    rotation,
                    layoutRect.Left,
                    layoutRect.Top + this.LineHeight * 0.8);
                // TransformBounds returns the axis-aligned box around the rotated rectangle, which
                // can be larger than the text itself.
                rect = transform.TransformBounds(rect);
            }

            return rect;
        }
    }
}
