/*
 * Draws a text along a path one character at a time, each rotated to the path's direction where it
 * starts. It measures every character at 0.9 of its formatted width and adds an optional gap
 * between characters. The total width and the alignment then fix where along the path the first
 * character begins and, for justified text, how much each gap widens. Drawing stops once the
 * running distance passes the path's end. Bounds are estimated from the path alone, widened by the
 * font size.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class LineTextSymbol : MapSymbol
    {
        private MapColorRef textColor;
        private double fontSize;    // meters
        private FontFamily fontFamily;
        private FontStyle style;
        private FontWeight weight;
        /// <summary>
        /// A percentage of the width of a space character, added between neighbouring characters.
        /// </summary>
        private double characterSpace;
        private TextAlignment alignment;

        //-----------------------------------------------------

        public MapColorRef TextColor
        {
            get { return this.textColor; }
            set { this.textColor = value; }
        }

        //-----------------------------------------------------

        public double FontSize
        {
            get { return this.fontSize; }
            set { this.fontSize = value; }
        }

        //-----------------------------------------------------

        public FontFamily FontFamily
        {
            get { return this.fontFamily; }
            set { this.fontFamily = value; }
        }

        //-----------------------------------------------------

        public FontStyle Style
        {
            get { return this.style; }
            set { this.style = value; }
        }

        //-----------------------------------------------------

        public FontWeight Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        //-----------------------------------------------------

        public double CharacterSpace
        {
            get { return this.characterSpace; }
            set { this.characterSpace = value; }
        }

        //-----------------------------------------------------

        public TextAlignment Alignment
        {
            get { return this.alignment; }
            set { this.alignment = value; }
        }

        //-----------------------------------------------------

        private FormattedText GetFormattedText(string text, Color color)
        {
            CultureInfo culture = new CultureInfo("en-GB");

            FormattedText formattedText = new FormattedText(text, culture, FlowDirection.LeftToRight,
                new Typeface(this.FontFamily, this.Style, this.Weight, FontStretches.Normal),
                this.FontSize, new SolidColorBrush(color));

            formattedText.Trimming = TextTrimming.None;

            return formattedText;
        }

        //-----------------------------------------------------

        public void DrawSymbol(string text, MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
        {
            if (this.IsHidden)
                return;

            // Blank text, a text color that doesn't match, or a path with no length all draw
            // nothing.
            if (string.IsNullOrWhiteSpace(text))
                return;

            if (this.TextColor.Matches(mapColor) == false)
                return;

            if (data.HasLength() == false)
                return;

            // Only one leading carriage return and then one leading line feed are removed, so a
            // leading "\r\n" goes; tabs are dropped wherever they appear.
            string strippedText = text;
            if (strippedText.StartsWith("\r"))
                strippedText = strippedText.Substring(1);

            if (strippedText.StartsWith("\n"))
                strippedText = strippedText.Substring(1);

            strippedText = strippedText.Replace("\t", "");

            FormattedText formattedText;

            double dataLength = data.GetLength();
            double dotDistance = 0;
            double dotDistanceOffset = 0;
            double beginOffset = 0;
            double spaceWidth = 0;

            // Example: a space 4 wide with CharacterSpace 50 gives 4 * 50 / 100 * 0.9 = 1.8
            // between characters; at 0 no gap is added.
            if (this.CharacterSpace != 0)
            {
                formattedText = this.GetFormattedText(" ", Colors.Black);
                spaceWidth = formattedText.WidthIncludingTrailingWhitespace * this.CharacterSpace / 100 * 0.9;
            }

            if (strippedText.StartsWith("Winter"))
                Console.WriteLine("hi");

            double totalWidth = 0;
            // Each character is measured on its own in black, as only its width matters here; the
            // gap goes between characters, not after the last. Example: widths 10 and 12 with a
            // gap of 1.8 give 0.9 * 22 + 1.8 = 21.6.
            for (int idx = 0; idx < strippedText.Length; idx++)
            {
                formattedText = this.GetFormattedText(strippedText.Substring(idx, 1), Colors.Black);
                double charWidth = formattedText.WidthIncludingTrailingWhitespace * 0.9;

                totalWidth += charWidth;

                if (idx < strippedText.Length - 1)
                    totalWidth += spaceWidth;
            }

            // Justify spreads the spare length over the gaps: path 100, width 40 and 5 characters
            // give (100 - 40) / 4 = 15 extra per gap, and a single character is centered instead.
            // Left and any other alignment start at 0. A text longer than the path gives a
            // negative start or extra.
            if (this.Alignment == TextAlignment.Justify)
            {
                if (strippedText.Length > 1)
                    dotDistanceOffset = (dataLength - totalWidth) / (strippedText.Length - 1);
                else
                    beginOffset = (dataLength - totalWidth) / 2;
            }
            else if (this.Alignment == TextAlignment.Center)
            {
                beginOffset = (dataLength - totalWidth) / 2;
            }
            else if (this.Alignment == TextAlignment.Right)
            {
                beginOffset = dataLength - totalWidth;
            }

            // dotDistance is the distance along the path where the current character begins.
            dotDistance = beginOffset;
            for (int idx = 0; idx < strippedText.Length; idx++)
            {
                formattedText = this.GetFormattedText(strippedText.Substring(idx, 1), mapColor.Color);
                double charWidth = formattedText.WidthIncludingTrailingWhitespace * 0.9;

                Point pos;
                double angle = 0;

                // A null point falls back to the path's end point, while the angle is still asked
                // for at the same distance.
                Point? optPos = data.GetPointAtLength(dotDistance);
                if (optPos == null)
                {
                    pos = data.GetEndPoint();
                }
                else
                {
                    pos = optPos.Value;
                }

                angle = data.GetAngleAtLength(dotDistance);

                // Moves the anchor one font size off the path, perpendicular to its direction. At
                // angle 0 this is (0, -FontSize), upward in y-down coordinates, so the text, which
                // DrawText places by its top-left corner, lies above the path.
                pos.Offset(this.FontSize * Math.Sin(angle), -this.FontSize * Math.Cos(angle));

                // The path angle is in radians; RotateTransform takes degrees and here turns about
                // the anchor.
                Transform transform = new RotateTransform(angle / Math.PI * 180, pos.X, pos.Y);
                drawingContext.PushTransform(transform);
                drawingContext.DrawText(formattedText, pos);
                drawingContext.Pop();

                // Advance by the character, its gap and any justify extra; once past the path's
                // length the rest of the text is dropped.
                charWidth += spaceWidth;
                dotDistance += charWidth;
                dotDistance += dotDistanceOffset;

                if (dotDistance > dataLength)
                    break;
            }
        }

        //-----------------------------------------------------

        public Rect GetBoundingRect(string text, MapPathFigure data)
        {
            if (this.IsHidden)
                return Rect.Empty;

            if (string.IsNullOrWhiteSpace(text))
                return Rect.Empty;

            if (data.HasLength() == false)
                return Rect.Empty;

            // Bounds are the path stroked with a pen FontSize wide, which reaches half a font size
            // on each side; the text's width and alignment are not measured.
            Pen pen = new Pen(Brushes.Black, this.FontSize);
            Geometry geometry = data.GetGeometry();
            Rect boundingRect = geometry.GetRenderBounds(pen);

            return boundingRect;
        }
    }
}
