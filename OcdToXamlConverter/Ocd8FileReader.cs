/*
 * Reads a binary map file into header, color table, symbols, objects and setup, then renders the
 * objects as WPF elements on a Canvas. LoadFile must run first. It reads the file header and
 * symbol header in sequence from the stream start, then follows linked symbol and index blocks by
 * absolute offset, and reads the setup record last. The query methods return 0 or null until
 * IsLoaded is set. CreateMap passes each object to CreateObject, which looks up the object's
 * symbol by number, chooses a drawing path by the symbol's concrete type, and reports the covered
 * area. The union of those areas sizes and shifts a white outer canvas. Colors come from the
 * loaded color table, and a color's position in that table also sets the z-order of everything
 * drawn with it.
 */
namespace OcdToXamlConverter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Path = System.Windows.Shapes.Path;

    /// <summary>
    /// Keeps each parsed file section in private fields. CleanUp nulls all of them and clears
    /// IsLoaded, so one reader can load several streams in turn and never mixes sections from two
    /// files.
    /// </summary>
    public class Ocd8FileReader : OcdBaseFileReader
    {
        /// <summary>
        /// Parsed file header. Its FirstSymBlk, FirstIdxBlk and SetupPos offsets are where
        /// ReadSymbols, ReadObjects and ReadSetup seek to.
        /// </summary>
        private TFileHeader header;
        /// <summary>
        /// Symbol header holding the 256-entry color table that GetColor and GetColorDepth search
        /// by color number.
        /// </summary>
        private TSymHeader symHeader;
        /// <summary>
        /// All symbols in block order. GetSymbolByNum scans this list linearly, so when two symbols
        /// share a number the one read first wins.
        /// </summary>
        private List<TBaseSym> symbols;
        /// <summary>
        /// Objects in index-block order, which is also the order CreateMap adds their visuals to
        /// the canvas; z-indexes set per color then override that order.
        /// </summary>
        private List<TElement> objects;

        /// <summary>
        /// Setup record; GetScale reads only its MapScale.
        /// </summary>
        private TStp setup;

        /// <summary>
        /// Starts in the not-loaded state, so every query method returns 0 or null until LoadFile
        /// succeeds.
        /// </summary>
        public Ocd8FileReader()
        {
            this.CleanUp();
        }

        /// <summary>
        /// LoadFile calls this first and again on each header failure, so a failed load never
        /// leaves sections of an earlier file reachable through the query methods.
        /// </summary>
        public override void CleanUp()
        {
            this.header = null;
            this.symHeader = null;
            this.symbols = null;
            this.objects = null;
            this.IsLoaded = false;
            this.setup = null;
        }

        /// <summary>
        /// Reads the sections in a fixed order and closes the stream before each return, so callers
        /// must not use the stream afterwards. Returns false with all state cleared when either
        /// header's Load reports failure. Returns true after symbols, objects and setup have been
        /// read.
        /// </summary>
        public override bool LoadFile(Stream stream)
        {
            this.CleanUp();

            // Both headers are read from the stream's current position without a seek. The stream
            // must therefore start at the file header, and the symbol header must follow it
            // directly; every later section is reached through absolute offsets.
            this.header = new TFileHeader();
            bool ok = this.header.Load(stream);

            if (!ok)
            {
                this.CleanUp();
                stream.Close();
                return false;
            }
            this.symHeader = new TSymHeader();
            ok = this.symHeader.Load(stream);

            if (!ok)
            {
                this.CleanUp();
                stream.Close();
                return false;
            }
            // Each of these readers seeks to its own absolute offset, so their results don't
            // depend on where the previous one left the stream position. An exception thrown
            // inside them leaves IsLoaded false.
            this.symbols = this.ReadSymbols(stream);
            this.objects = this.ReadObjects(stream);
            this.setup = this.ReadSetup(stream);

            stream.Close();

            // Set only after every section has been assigned, which is what lets GetScale and
            // CreateMap use setup and objects without their own null checks.
            this.IsLoaded = true;
            return true;
        }

        /// <summary>
        /// Returns the header's Version, which TFileHeader.Load limits to 6 through 8, or 0 before
        /// a successful load.
        /// </summary>
        public override int GetMainVersion()
        {
            if (!this.IsLoaded)
            {
                return 0;
            }

            return this.header.Version;
        }

        /// <summary>
        /// Subversion is read without a range check; 0 is also returned before a successful load.
        /// </summary>
        public override int GetSubVersion()
        {
            if (!this.IsLoaded)
            {
                return 0;
            }
            return this.header.Subversion;
        }

        /// <summary>
        /// MapScale stays 0.0 even after a successful load when the setup record ends before it,
        /// because TStp.Load catches the read error and returns normally.
        /// </summary>
        public override double GetScale()
        {
            if (!this.IsLoaded)
            {
                return 0;
            }
            return this.setup.MapScale;
        }

        /// <summary>
        /// Draws every object onto an inner canvas in file-derived coordinates, then places that
        /// canvas in a white outer canvas sized to the union of the objects' bounds. The inner
        /// canvas is shifted by minus the bounds' top-left. For example, content spanning (-120,
        /// -300) to (380, 100) gives a 500×400 outer canvas with the inner canvas at (120, 300), so
        /// the content starts at the outer canvas's origin.
        /// </summary>
        public override FrameworkElement CreateMap()
        {
            if (!this.IsLoaded)
            {
                return null;
            }

            Canvas canvas = new Canvas();
            Rect objectsBounds = new Rect();
            // Needed because the default Rect is (0,0,0,0); unioning with it would stretch the
            // bounds to include the origin. The first usable rect therefore replaces it instead of
            // being unioned.
            bool firstRect = false;

            for (int i = 0; i < this.objects.Count; i++)
            {
                Rect rect;
                // CreateObject's bool result is ignored here. Skipped objects report Rect.Empty,
                // whose width is negative infinity, and zero-size results also fail the size test,
                // so neither affects the bounds.
                this.CreateObject(this.objects[i], canvas, out rect);
                if (rect.Width > 0 && rect.Height > 0)
                {
                    if (firstRect)
                    {
                        objectsBounds = Rect.Union(objectsBounds, rect);
                    }
                    else
                    {
                        objectsBounds = rect;
                        firstRect = true;
                    }
                }
            }

            // If no object produced positive-size bounds, objectsBounds stays at (0,0,0,0) and the
            // returned canvas is 0×0.
            var canv = new Canvas();
            canv.Background = Brushes.White;

            canv.Width = objectsBounds.Width;
            canv.Height = objectsBounds.Height;
            // Negative offsets move the top-left corner of the drawn content to the outer canvas's
            // origin.
            Canvas.SetLeft(canvas, -objectsBounds.Left);
            Canvas.SetTop(canvas, -objectsBounds.Top);
            canv.Children.Add(canvas);
            return canv;
        }

        /// <summary>
        /// Builds the visuals for one object from its symbol's type, adds them to parent, and
        /// reports in rect the area they cover in canvas coordinates. Returns false when the symbol
        /// number is unknown, the type isn't handled, or required coordinates are missing. Returns
        /// true when something was drawn or deliberately skipped: a deleted symbol, empty text, or
        /// a zero-length line. rect starts as Rect.Empty, so the first Rect.Union yields exactly
        /// the first piece's bounds.
        /// </summary>
        private bool CreateObject(TElement element, Canvas parent, out Rect rect)
        {
            // Always true in this method, and passed unchanged to every CreatePointSymbol and
            // CreateElementsGroup call below.
            bool subtractStrokeWidth = true;
            rect = Rect.Empty;

            // An object whose symbol number isn't among the loaded symbols returns false and
            // leaves rect empty, so CreateMap ignores it.
            TBaseSym symbol = this.GetSymbolByNum(element.Sym);
            if (symbol == null)
            {
                return false;
            }

            // Returns true but keeps rect empty, so CreateMap neither draws the object nor counts
            // it toward the map bounds.
            if (symbol.Status == 2)
            {
                return true; //deleted
            }

            // A point symbol is drawn once at the object's first coordinate. Its bounds come from
            // the symbol's own extent, rotated by the same angle as the element and then moved to
            // that point.
            if (symbol is TPointSym)
            {
                TPointSym pointSymbol = (TPointSym)symbol;
                FrameworkElement el = CreatePointSymbol(pointSymbol.Elts, subtractStrokeWidth);
                if (el == null)
                {
                    return false;
                }
                // The polygon check comes after the symbol element is built, so an object without
                // coordinates still returns false and adds nothing.
                if (element.Poly.Length <= 0)
                {
                    return false;
                }

                // The extent is relative to the symbol's anchor; it is rotated and then offset
                // below so it matches the placed element.
                rect = GetExtent(pointSymbol.Elts);

                // Layering follows the symbol's main color: a color earlier in the color table
                // gets a higher z-index.
                Panel.SetZIndex(el, this.GetColorDepth(GetMainColorNum(pointSymbol.Elts)));
                Canvas.SetLeft(el, GetLength(element.Poly[0].XPos));
                // The Y coordinate is negated here and in every other branch, so larger file Y
                // values land higher on the canvas.
                Canvas.SetTop(el, -GetLength(element.Poly[0].YPos));
                if (element.Ang != 0)
                {
                    // Ang is scaled by 0.1 into degrees, with the sign flipped to go with the Y
                    // flip; for example, Ang 450 gives RotateTransform(-45).
                    Transform rotation = new RotateTransform(-((double)element.Ang) * 0.1);
                    el.LayoutTransform = rotation;
                    // Rotating the extent about the origin before the offset at the end keeps the
                    // bounds aligned with the element rotated at its anchor.
                    rect.Transform(rotation.Value);
                }
                parent.Children.Add(el);

                // Moves the rotated extent to the object's anchor, using the same negated Y as
                // Canvas.SetTop above.
                rect.Offset(GetLength(element.Poly[0].XPos), -GetLength(element.Poly[0].YPos));


                return true;
            }
            // A line symbol can add up to six layers: a solid or pointed basic line, dashed parts
            // with main symbols, corner symbols, an end symbol, a start symbol, and double-line
            // borders. Each layer unions its render bounds into rect.
            if (symbol is TLineSym)
            {
                TLineSym lineSymbol = (TLineSym)symbol;

                if (element.Poly.Length == 0)
                {
                    return false;
                }
                bool basicLineDrawn = false;

                // The helper wraps the object's polygon. Its Length, Start, End, OcdSegments and
                // the figures it returns drive every line layer below.
                OcdPathHelper lineHelper = new OcdPathHelper(element.Poly);

                if (lineHelper.Length == 0)
                {
                    // don't draw empties
                    return true;
                }

                // Only undashed lines get one continuous basic line here. Dashed lines are stroked
                // part by part in the loop below, and basicLineDrawn stops that loop from stroking
                // an undashed line a second time.
                if ((lineSymbol.MainGap == 0) && (lineSymbol.SecGap == 0))
                {
                    bool pointedPathDrawn = false;
                    // Bit 2 of LineEnds, together with a nonzero DistFromStart or DistToEnd, draws
                    // the line as a filled outline from GetPointedPath instead of a stroke. The
                    // outline's width therefore comes from its geometry, not from StrokeThickness.
                    if ((lineSymbol.LineEnds & 2) == 2)
                    {
                        if ((lineSymbol.DistFromStart != 0) || (lineSymbol.DistToEnd != 0))
                        {
                            var lines = lineHelper.GetPointedPath(GetLength(lineSymbol.LineWidth), GetLength(lineSymbol.DistFromStart), GetLength(lineSymbol.DistToEnd));
                            PathGeometry commonShapeGeometry = new PathGeometry(new[] { lines });
                            Path commonShapePath = new Path();
                            commonShapePath.Data = commonShapeGeometry;
                            commonShapePath.Fill = new SolidColorBrush(GetColor(lineSymbol.LineColor));

                            // Join choice: bit 1 of LineEnds gives Round, otherwise bit 4 gives
                            // Miter, otherwise Bevel. Bit 1 wins when both bits are set, so
                            // LineEnds 5 gives Round.
                            commonShapePath.StrokeLineJoin = PenLineJoin.Bevel;
                            if ((lineSymbol.LineEnds & 1) == 1)
                            {
                                commonShapePath.StrokeLineJoin = PenLineJoin.Round;
                            }
                            else if ((lineSymbol.LineEnds & 4) == 4)
                            {
                                commonShapePath.StrokeLineJoin = PenLineJoin.Miter;
                            }
                            Panel.SetZIndex(commonShapePath, this.GetColorDepth(lineSymbol.LineColor));
                            parent.Children.Add(commonShapePath);
                            // Only the pen's thickness affects GetRenderBounds; its brush is never
                            // drawn.
                            var pen = new Pen(Brushes.Black, GetLength(lineSymbol.LineWidth));
                            rect = Rect.Union(rect, commonShapeGeometry.GetRenderBounds(pen));
                            pointedPathDrawn = true;
                        }
                    }

                    // Used for a plain line, and also for a pointed-end symbol whose start and end
                    // distances are both zero.
                    if (!pointedPathDrawn)
                    {
                        var commonShape = lineHelper.GetPathFigure();


                        PathGeometry commonShapeGeometry;
                        commonShapeGeometry = new PathGeometry(new[] { commonShape });

                        Path commonShapePath = new Path();
                        commonShapePath.Data = commonShapeGeometry;
                        commonShapePath.Stroke = new SolidColorBrush(GetColor(lineSymbol.LineColor));
                        commonShapePath.StrokeThickness = GetLength(lineSymbol.LineWidth);

                        commonShapePath.StrokeLineJoin = PenLineJoin.Bevel;
                        if ((lineSymbol.LineEnds & 1) == 1)
                        {
                            commonShapePath.StrokeLineJoin = PenLineJoin.Round;
                        }
                        else if ((lineSymbol.LineEnds & 4) == 4)
                        {
                            commonShapePath.StrokeLineJoin = PenLineJoin.Miter;
                        }

                        Panel.SetZIndex(commonShapePath, this.GetColorDepth(lineSymbol.LineColor));
                        parent.Children.Add(commonShapePath);

                        var pen = new Pen(Brushes.Black, GetLength(lineSymbol.LineWidth));
                        rect = Rect.Union(rect, commonShapeGeometry.GetRenderBounds(pen));
                    }

                    // Set whether or not the pointed variant was used, so the per-part stroke
                    // below is skipped for every undashed line.
                    basicLineDrawn = true;
                }


                //Draw main symbols and border
                if ((lineSymbol.MainSymbol.Length > 0) || (lineSymbol.MainGap != 0) || (lineSymbol.SecGap != 0))
                {
                    // Lines with dashes or main symbols are handled per corner-split part, so dash
                    // patterns and symbol spacing restart at each corner. mxDist, the longest
                    // part's length, later lets a part within 0.5 of it count as the longest or
                    // only part.
                    var parts = lineHelper.SplitByCorner();
                    double mxDist = 0;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        double lng = parts[i].Length;
                        mxDist = Math.Max(mxDist, lng);
                    }

                    for (int partIndxes = 0; partIndxes < parts.Count; partIndxes++)
                    {
                        // These lengths are rebuilt from the symbol for every part because the
                        // fitting below rewrites them to suit that part's length.
                        double mainLength = GetLength(lineSymbol.MainLength);
                        double endLength = GetLength(lineSymbol.EndLength);
                        double mainGap = GetLength(lineSymbol.MainGap);
                        double secGap = GetLength(lineSymbol.SecGap);
                        double partLen = parts[partIndxes].Length;
                        double primSymDist = GetLength(lineSymbol.PrimSymDist);
                        // n2 counts the inner dashes between the two end dashes. The
                        // symbol-placement loop runs n2 + 1 times, so -1 places no main symbols
                        // unless a later branch raises it.
                        int n2 = -1;

                        // Starting the dash pattern mainLength - endLength into a dash leaves a
                        // first visible dash that is endLength long; for example, main 20 and end
                        // 10 start the pattern 10 into its first dash.
                        double offsetFromStart = mainLength - endLength;
                        bool drawLine = true;

                        if (mainLength > 0)
                        {
                            // free is the part length left after the two end dashes. Zero or less
                            // means the part can't hold both end dashes at their nominal length.
                            double free = partLen - endLength * 2;
                            if (free <= 0)
                            {
                                // A short part becomes one dash split by a single centered gap,
                                // with no inner dashes and no secondary gap. For example, partLen
                                // 15 and mainGap 5 give endLength 5, leaving a 5-5-5 pattern.
                                endLength = (partLen - mainGap) / 2;
                                mainLength = partLen;
                                n2 = 0;
                                offsetFromStart = mainLength - endLength;
                                secGap = 0;
                                // When even the symbol's unscaled end length reaches the part
                                // length, no main symbols are placed. The part also stays solid,
                                // without a dash array, if the symbol has main symbols or the part
                                // isn't the longest one.
                                if (GetLength(lineSymbol.EndLength) >= partLen)
                                {
                                    n2 = -1;
                                    if ((lineSymbol.MainSymbol.Length > 0) || (Math.Abs(mxDist - partLen) >= 0.5))
                                    {
                                        drawLine = false;
                                    }
                                }
                            }
                            else
                            {

                                // Scales the dashes, keeping the end-to-main ratio k, so that
                                // 2·end + n2·main + (n2+1)·gap equals partLen. For example,
                                // partLen 100, main 20, end 10 and gap 5 give free 80 and n2 =
                                // round(75/25 + 0.1) = 3. Main then becomes (100 - 20)/(1 + 3) =
                                // 20 less 0.0001, and end becomes about 10. The tiny subtraction
                                // keeps the total just under partLen.
                                double k = endLength / mainLength;
                                n2 = (int)Math.Round((free - mainGap) / (mainLength + mainGap) + 0.1);
                                mainLength = (partLen - ((n2 + 1) * mainGap)) / (2 * k + n2) - 0.0001;
                                endLength = k * mainLength;
                                offsetFromStart = mainLength - endLength;
                            }
                        }

                        // A secondary gap at least as long as the dash would make each half-dash
                        // g1 = 0.5·(main - sec) zero or negative, so the gap is dropped instead.
                        if (secGap >= mainLength)
                        {
                            secGap = 0;
                        }



                        // For the longest or only part, a symbol with MinSym above -1 still gets
                        // its main symbols when no dash fitting happened.
                        if ((Math.Abs(mxDist - partLen) < 0.5) && (lineSymbol.MinSym > -1)) // if it's a single element and if it has a minumum number of symbols
                        {
                            if (n2 == -1)								// and if these symbols were not drawn yet
                            {
                                n2 = 0;
                                // Centers the symbol group when it doesn't fit after the start
                                // dash. For example, 3 symbols 4 apart with endLength 10 on a
                                // 15-long part need 18, so endLength becomes (15 - 8)/2 = 3.5.
                                if ((endLength + (lineSymbol.nPrimSym - 1) * primSymDist) > partLen)
                                {
                                    // can't accommodate evenly the line
                                    endLength = Math.Max(0, (partLen - (lineSymbol.nPrimSym - 1) * primSymDist) / 2);
                                }

                            }
                        }


                        // The part is stroked only when no basic line was drawn. StrokeDashArray
                        // and StrokeDashOffset are in multiples of StrokeThickness, so every
                        // length is divided by the line width; for example, a 20-long dash on a
                        // 2-wide line becomes 10.
                        if (!basicLineDrawn)
                        {
                            Path main = new Path();
                            var mainFigure = parts[partIndxes].GetPathFigure();
                            var mainPathGeometry = new PathGeometry(new[] { mainFigure });
                            main.Data = mainPathGeometry;
                            main.Stroke = new SolidColorBrush(GetColor(lineSymbol.LineColor));
                            main.StrokeThickness = GetLength(lineSymbol.LineWidth);
                            if (drawLine)
                            {
                                if (lineSymbol.SecGap > 0)
                                {
                                    // Each dash is split into two halves g1 around the secondary
                                    // gap, followed by the main gap; for example, main 20 and sec
                                    // 4 give 8, 4, 8, mainGap. The test uses the symbol's raw
                                    // SecGap, so when the local secGap was zeroed above, g2 is 0
                                    // and the two halves join into one full dash.
                                    double g1 = 0.5 * (mainLength - secGap);
                                    double g2 = secGap;
                                    main.StrokeDashArray = new DoubleCollection(new[] { g1 / GetLength(lineSymbol.LineWidth), g2 / GetLength(lineSymbol.LineWidth), g1 / GetLength(lineSymbol.LineWidth), mainGap / GetLength(lineSymbol.LineWidth) });

                                }
                                else
                                {
                                    // A simple dash-gap pattern with the fitted main length and
                                    // gap.
                                    main.StrokeDashArray = new DoubleCollection(new[] { mainLength / GetLength(lineSymbol.LineWidth), mainGap / GetLength(lineSymbol.LineWidth) });

                                }
                                // Scaled by the line width like the dash array, so the first
                                // visible dash keeps its endLength.
                                main.StrokeDashOffset = offsetFromStart / GetLength(lineSymbol.LineWidth);
                            }
                            // Same logic as corners
                            if (partIndxes > 0)
                            {
                                // Square caps at the inner ends of each part extend its stroke
                                // half a line width past the shared corner point, so neighbouring
                                // parts overlap there. The outer ends of the whole line keep the
                                // default cap.
                                main.StrokeStartLineCap = PenLineCap.Square;
                            }
                            if (partIndxes < (parts.Count - 1))
                            {
                                main.StrokeEndLineCap = PenLineCap.Square;
                            }

                            // The same LineEnds join rule as the basic line: Round before Miter,
                            // Bevel otherwise.
                            main.StrokeLineJoin = PenLineJoin.Bevel;
                            if ((lineSymbol.LineEnds & 1) == 1)
                            {
                                main.StrokeLineJoin = PenLineJoin.Round;
                            }
                            else if ((lineSymbol.LineEnds & 4) == 4)
                            {
                                main.StrokeLineJoin = PenLineJoin.Miter;
                            }


                            Panel.SetZIndex(main, this.GetColorDepth(lineSymbol.LineColor));
                            parent.Children.Add(main);

                            // Bounds use the stroke width so thick lines aren't clipped from the
                            // map extent.
                            Pen myPen = new Pen(Brushes.Black, GetLength(lineSymbol.LineWidth));
                            rect = Rect.Union(rect, mainPathGeometry.GetRenderBounds(myPen));
                        }



                        // The first symbol group sits after the start dash and one gap; with end
                        // 10 and gap 5 it starts at 15, and later groups follow every main + gap
                        // (40, 65 when main is 20).
                        double dist = endLength + mainGap;

                        for (int n1 = 0; n1 < n2 + 1; n1++)
                        {
                            // Stops once the whole group of nPrimSym symbols no longer fits in the
                            // part, so no symbol is placed past the part's end.
                            if ((dist + (lineSymbol.nPrimSym - 1) * primSymDist) > partLen)
                            {
                                break;
                            }



                            // Places the nPrimSym symbols of one group primSymDist apart along the
                            // part.
                            for (int n4 = 0; n4 < lineSymbol.nPrimSym; n4++)
                            {
                                double xAngle = 0;


                                // The helper's angle is divided by π and multiplied by 180, so it
                                // returns radians; the symbol is turned to follow the path's
                                // direction at that point.
                                System.Windows.Point pt = parts[partIndxes].GetPointAtDistance(dist);
                                xAngle = parts[partIndxes].GetAngleAtDistance(dist) / Math.PI * 180;
                                // A new element is built for every placement because a WPF element
                                // can have only one parent.
                                FrameworkElement x = CreatePointSymbol(lineSymbol.MainSymbol, subtractStrokeWidth);
                                var rotation = new RotateTransform(xAngle);
                                x.LayoutTransform = rotation;

                                // The symbol's extent gets the same rotation and the placement
                                // point, so the object's bounds include every placed symbol.
                                var extent = GetExtent(lineSymbol.MainSymbol);
                                extent.Transform(rotation.Value);
                                extent.Offset(pt.X, pt.Y);
                                rect = Rect.Union(rect, extent);


                                Canvas.SetLeft(x, pt.X);
                                Canvas.SetTop(x, pt.Y);
                                Panel.SetZIndex(x, this.GetColorDepth(GetMainColorNum(lineSymbol.MainSymbol)));
                                parent.Children.Add(x);
                                dist += primSymDist;

                            }

                            // The inner loop already advanced dist by nPrimSym·primSymDist. This
                            // step undoes that and adds main + gap, so successive groups start
                            // exactly one dash period apart.
                            dist += mainLength + mainGap - (lineSymbol.nPrimSym * primSymDist);
                        }
                    }

                }

                // Add corner symbols
                if (lineSymbol.CornerSymbol.Length > 0)
                {
                    // A corner symbol is placed at the start of each segment flagged as a start
                    // corner. The end-corner flag counts only on the last segment, so an interior
                    // corner isn't drawn twice.
                    for (int i = 0; i < lineHelper.OcdSegments.Count; i++)
                    {

                        Point pt;
                        double angle;
                        if (lineHelper.OcdSegments[i].IsStartCornerPoint)
                        {
                            pt = lineHelper.OcdSegments[i].Start;
                            angle = lineHelper.OcdSegments[i].GetAngleAtStart(true) / Math.PI * 180;
                        }
                        else if (lineHelper.OcdSegments[i].IsEndCornerPoint && (i == (lineHelper.OcdSegments.Count - 1)))
                        {
                            pt = lineHelper.OcdSegments[i].End;
                            angle = lineHelper.OcdSegments[i].GetAngleAtEnd(true) / Math.PI * 180;
                        }
                        else
                        {
                            continue;
                        }

                        FrameworkElement x = CreatePointSymbol(lineSymbol.CornerSymbol, subtractStrokeWidth);
                        var rotation = new RotateTransform(angle);
                        x.LayoutTransform = rotation;

                        var extent = GetExtent(lineSymbol.CornerSymbol);
                        extent.Transform(rotation.Value);
                        extent.Offset(pt.X, pt.Y);
                        rect = Rect.Union(rect, extent);


                        Canvas.SetLeft(x, pt.X);
                        Canvas.SetTop(x, pt.Y);
                        Panel.SetZIndex(x, this.GetColorDepth(GetMainColorNum(lineSymbol.CornerSymbol)));
                        parent.Children.Add(x);
                    }
                }

                // Add end symbol
                if ((lineSymbol.EndSymbol.Length > 0) && lineHelper.OcdSegments.Count > 0)
                {
                    // The end symbol is turned to the last segment's direction at its end and
                    // drawn at the line's end point; the Count check guards the index.
                    double angle = lineHelper.OcdSegments[lineHelper.OcdSegments.Count - 1].GetAngleAtEnd(false) / Math.PI * 180;
                    Point pt = lineHelper.End;

                    FrameworkElement x = CreatePointSymbol(lineSymbol.EndSymbol, subtractStrokeWidth);
                    var rotation = new RotateTransform(angle);
                    x.LayoutTransform = rotation;

                    var extent = GetExtent(lineSymbol.EndSymbol);
                    extent.Transform(rotation.Value);
                    extent.Offset(pt.X, pt.Y);
                    rect = Rect.Union(rect, extent);

                    Canvas.SetLeft(x, pt.X);
                    Canvas.SetTop(x, pt.Y);
                    Panel.SetZIndex(x, this.GetColorDepth(GetMainColorNum(lineSymbol.EndSymbol)));
                    parent.Children.Add(x);
                }

                // Add start symbol
                if ((lineSymbol.StartSymbol.Length > 0) && lineHelper.OcdSegments.Count > 0)
                {
                    // The start symbol mirrors the end symbol, using the first segment's direction
                    // at the line's start point.
                    double angle = lineHelper.OcdSegments[0].GetAngleAtStart(false) / Math.PI * 180;
                    Point pt = lineHelper.Start;

                    FrameworkElement x = CreatePointSymbol(lineSymbol.StartSymbol, subtractStrokeWidth);
                    var rotation = new RotateTransform(angle);
                    x.LayoutTransform = rotation;

                    var extent = GetExtent(lineSymbol.StartSymbol);
                    extent.Transform(rotation.Value);
                    extent.Offset(pt.X, pt.Y);
                    rect = Rect.Union(rect, extent);

                    Canvas.SetLeft(x, pt.X);
                    Canvas.SetTop(x, pt.Y);
                    Panel.SetZIndex(x, this.GetColorDepth(GetMainColorNum(lineSymbol.StartSymbol)));
                    parent.Children.Add(x);
                }

                //Draw double border
                if (lineSymbol.DblMode != 0)
                {
                    // DblMode selects the double-line layers. A nonzero DblFlags adds a center
                    // band DblWidth wide in the fill color, stroked along the whole line rather
                    // than per part.
                    if (lineSymbol.DblFlags != 0)
                    {
                        var mainFigure = lineHelper.GetPathFigure();
                        var mainPathGeometry = new PathGeometry(new[] { mainFigure });

                        Path main = new Path();
                        main.Stroke = new SolidColorBrush(GetColor(lineSymbol.DblFillColor));
                        main.StrokeThickness = GetLength(lineSymbol.DblWidth);
                        main.Data = mainPathGeometry;

                        Panel.SetZIndex(main, this.GetColorDepth(lineSymbol.DblFillColor));
                        parent.Children.Add(main);
                        Pen myPen = new Pen(Brushes.Black, GetLength(lineSymbol.DblWidth));
                        rect = Rect.Union(rect, mainPathGeometry.GetRenderBounds(myPen));
                    }

                    if (lineSymbol.DblLeftWidth > 0)
                    {
                        // The left border is shifted so its inner edge meets the band's edge: half
                        // the band plus half the border. The halves use Int16 integer division, so
                        // DblWidth 101 and DblLeftWidth 20 give 50 + 10 = 60 before GetLength.
                        var mainFigure = lineHelper.GetShiftedPath(GetLength((lineSymbol.DblWidth / 2) + (lineSymbol.DblLeftWidth / 2)));
                        var mainPathGeometry = new PathGeometry(new PathFigureCollection(new[] { mainFigure }));

                        Path main = new Path();
                        main.Stroke = new SolidColorBrush(GetColor(lineSymbol.DblLeftColor));
                        main.StrokeThickness = GetLength(lineSymbol.DblLeftWidth);
                        main.Data = mainPathGeometry;
                        // The left border is dashed in modes 2 and 3; mode 1 leaves both borders
                        // solid. Dash lengths are divided by the border width, as StrokeDashArray
                        // requires.
                        if ((lineSymbol.DblMode == 2) || (lineSymbol.DblMode == 3))
                        {
                            main.StrokeDashArray = new DoubleCollection(new[] { (GetLength(lineSymbol.DblLength) / GetLength(lineSymbol.DblLeftWidth)), (GetLength(lineSymbol.DblGap) / GetLength(lineSymbol.DblLeftWidth)) });
                        }
                        Panel.SetZIndex(main, this.GetColorDepth(lineSymbol.DblLeftColor));
                        parent.Children.Add(main);
                        Pen myPen = new Pen(Brushes.Black, GetLength(lineSymbol.DblLeftWidth));
                        rect = Rect.Union(rect, mainPathGeometry.GetRenderBounds(myPen));
                    }

                    if (lineSymbol.DblRightWidth > 0)
                    {
                        // The negated shift puts the right border on the opposite side of the line
                        // from the left one.
                        var mainFigure = lineHelper.GetShiftedPath(-GetLength((lineSymbol.DblWidth / 2) + (lineSymbol.DblRightWidth / 2)));
                        var mainPathGeometry = new PathGeometry(new PathFigureCollection(new[] { mainFigure }));

                        Path main = new Path();
                        main.Stroke = new SolidColorBrush(GetColor(lineSymbol.DblRightColor));
                        main.StrokeThickness = GetLength(lineSymbol.DblRightWidth);
                        main.Data = mainPathGeometry;
                        // Only mode 3 dashes the right border, so mode 2 gives a dashed left
                        // border beside a solid right one.
                        if (lineSymbol.DblMode == 3)
                        {
                            main.StrokeDashArray = new DoubleCollection(new[] { (GetLength(lineSymbol.DblLength) / GetLength(lineSymbol.DblRightWidth)), (GetLength(lineSymbol.DblGap) / GetLength(lineSymbol.DblRightWidth)) });

                        }
                        Panel.SetZIndex(main, this.GetColorDepth(lineSymbol.DblRightColor));
                        parent.Children.Add(main);
                        Pen myPen = new Pen(Brushes.Black, GetLength(lineSymbol.DblRightWidth));
                        rect = Rect.Union(rect, mainPathGeometry.GetRenderBounds(myPen));
                    }
                }

                return true;
            }
            if (symbol is TAreaSym)
            {
                TAreaSym areaSymbol = (TAreaSym)symbol;

                //create shape of polygon of objects
                var geom = GetAreaGeometry(element.Poly);

                // The area's bounds are the polygon geometry's own bounds; fills, hatches and
                // patterns are all clipped to the same geometry, so nothing extends past them.
                rect = geom.Bounds;



                //draw filling 
                if (areaSymbol.FillOn != 0)
                {
                    // Fill, hatch and pattern are separate elements over the same geometry. Their
                    // color-based z-indexes, not the order they are added, decide which lies on
                    // top.
                    Brush b = new SolidColorBrush(GetColor(areaSymbol.FillColor));

                    Path p = new Path();
                    p.Fill = b;
                    p.Data = geom;
                    Panel.SetZIndex(p, this.GetColorDepth(areaSymbol.FillColor));
                    parent.Children.Add(p);

                }

                //draw hatch
                if ((areaSymbol.HatchMode == 1) && (areaSymbol.HatchLineWidth > 0))
                {
                    // The hatch angle combines the object's and symbol's angles less 900, scaled
                    // by -0.1; for example, Ang 0 and HatchAngle1 450 give -0.1·(-450) = 45
                    // degrees.
                    HatchedArea shapehatch = new HatchedArea();
                    shapehatch.HatchLineWidth = GetLength(areaSymbol.HatchLineWidth);
                    shapehatch.HatchLineSpacing = GetLength(areaSymbol.HatchDist);
                    shapehatch.HatchColor = GetColor(areaSymbol.HatchColor);
                    shapehatch.FillTransform = new RotateTransform(-0.1 * (element.Ang + areaSymbol.HatchAngle1 - 900));
                    shapehatch.Data = geom;
                    Panel.SetZIndex(shapehatch, this.GetColorDepth(areaSymbol.HatchColor));
                    parent.Children.Add(shapehatch);
                }
                // Mode 2 draws two hatches over the same geometry, differing only in angle
                // (HatchAngle1 and HatchAngle2), so the lines cross.
                if ((areaSymbol.HatchMode == 2) && (areaSymbol.HatchLineWidth > 0))
                {
                    HatchedArea shapehatch1 = new HatchedArea();
                    shapehatch1.HatchLineWidth = GetLength(areaSymbol.HatchLineWidth);
                    shapehatch1.HatchLineSpacing = GetLength(areaSymbol.HatchDist);
                    shapehatch1.HatchColor = GetColor(areaSymbol.HatchColor);
                    shapehatch1.FillTransform = new RotateTransform(-0.1 * (element.Ang + areaSymbol.HatchAngle1 - 900));
                    shapehatch1.Data = geom;
                    Panel.SetZIndex(shapehatch1, this.GetColorDepth(areaSymbol.HatchColor));
                    parent.Children.Add(shapehatch1);

                    HatchedArea shapehatch2 = new HatchedArea();
                    shapehatch2.HatchLineWidth = GetLength(areaSymbol.HatchLineWidth);
                    shapehatch2.HatchLineSpacing = GetLength(areaSymbol.HatchDist);
                    shapehatch2.HatchColor = GetColor(areaSymbol.HatchColor);
                    shapehatch2.FillTransform = new RotateTransform(-0.1 * (element.Ang + areaSymbol.HatchAngle2 - 900));
                    shapehatch2.Data = geom;
                    Panel.SetZIndex(shapehatch2, this.GetColorDepth(areaSymbol.HatchColor));
                    parent.Children.Add(shapehatch2);


                }

                // draw pattern
                if ((areaSymbol.StructMode == 1) && (areaSymbol.Elts.Length > 0))
                {
                    // Mode 1 repeats the symbol's element group across the area in rows. The
                    // pattern angle uses StructAngle alone, unlike the hatch, so the object's own
                    // angle doesn't turn it.
                    TiledArea shapepat = new TiledArea();
                    shapepat.TargetDrawing = this.CreateElementsGroup(areaSymbol.Elts, subtractStrokeWidth);

                    shapepat.FillTransform = new RotateTransform(-0.1 * areaSymbol.StructAngle);
                    shapepat.SpacingMode = SpacingMode.Absolute;
                    // Both spacings are the structure size enlarged by 8%; for example, a
                    // GetLength result of 5 gives a spacing of 5.4.
                    shapepat.HorizontalSpacing = GetLength(areaSymbol.StructWidth) * 1.08;
                    shapepat.VerticalSpacing = GetLength(areaSymbol.StructHeight) * 1.08;
                    shapepat.Data = geom;
                    Panel.SetZIndex(shapepat, this.GetColorDepth(GetMainColorNum(areaSymbol.Elts)));
                    parent.Children.Add(shapepat);
                }
                // Mode 2 uses the same tile setup as mode 1 but the Honeycomb tile mode.
                if ((areaSymbol.StructMode == 2) && (areaSymbol.Elts.Length > 0))
                {
                    TiledArea shapepat = new TiledArea();
                    shapepat.TargetDrawing = this.CreateElementsGroup(areaSymbol.Elts, subtractStrokeWidth);
                    shapepat.FillTransform = new RotateTransform(-0.1 * areaSymbol.StructAngle);
                    shapepat.SpacingMode = SpacingMode.Absolute;
                    shapepat.HorizontalSpacing = GetLength(areaSymbol.StructWidth) * 1.08;
                    shapepat.VerticalSpacing = GetLength(areaSymbol.StructHeight) * 1.08;
                    shapepat.Data = geom;
                    shapepat.TileMode = CustomTileMode.Honeycomb;
                    Panel.SetZIndex(shapepat, this.GetColorDepth(GetMainColorNum(areaSymbol.Elts)));
                    parent.Children.Add(shapepat);

                }




                return true;
            }
            if (symbol is TRectSym)
            {
                TRectSym rectSym = (TRectSym)symbol;


                // The rectangle is outlined in the symbol's line color with equal corner radii; no
                // fill is set.
                Rectangle rectangle = new Rectangle();
                Brush b = new SolidColorBrush(GetColor(rectSym.LineColor));
                double lineWidth = GetLength(rectSym.LineWidth);
                rectangle.Stroke = b;
                rectangle.StrokeThickness = lineWidth;
                rectangle.RadiusX = GetLength(rectSym.Radius);
                rectangle.RadiusY = GetLength(rectSym.Radius);

                // The shape needs at least four corner points. Only points 0, 2 and 3 are read,
                // with point 3 as the anchor.
                if (element.Poly.Length < 4)
                {
                    return false;
                }
                double x = GetLength(element.Poly[3].XPos);
                double y = GetLength(element.Poly[3].YPos);
                // Width and height are taken from the corner-0-to-2 diagonal. A negative span
                // means the corners run the other way, so the anchor moves by the span and the
                // span is made positive.
                double width = GetLength(element.Poly[2].XPos - element.Poly[0].XPos);
                double height = GetLength(element.Poly[2].YPos - element.Poly[0].YPos);

                if (width < 0)
                {
                    x -= width;
                    width = -width;
                }
                if (height < 0)
                {
                    y -= height;
                    height = -height;
                }

                // A WPF Rectangle keeps its stroke inside its size, so growing the box by one line
                // width and shifting it by half makes the stroke straddle the file outline. Y
                // grows here because it is negated when placed; for example, width 10 with line
                // width 1 becomes 11, starting 0.5 further left.
                x -= lineWidth / 2;
                y += lineWidth / 2;
                width += lineWidth;
                height += lineWidth;
                rectangle.Width = width;
                rectangle.Height = height;
                Panel.SetZIndex(rectangle, this.GetColorDepth(rectSym.LineColor));
                Canvas.SetLeft(rectangle, x);
                Canvas.SetTop(rectangle, -y);
                parent.Children.Add(rectangle);
                // Bounds match the grown rectangle exactly, in canvas coordinates with Y negated.
                rect = new Rect(x, -y, width, height);
                return true;
            }
            if (symbol is TTextSym)
            {
                TTextSym textSym = (TTextSym)symbol;


                // Empty text draws nothing and returns true, so the object is skipped without
                // counting as a failure.
                string str = element.ExtraString;
                if (string.IsNullOrEmpty(str))
                {
                    return true;
                }

                if (element.Poly.Length <= 0)
                {
                    return false;
                }

                // Drops at most one leading "\r" and then one leading "\n", so a single leading
                // line break doesn't start the block with an empty paragraph.
                if (str.StartsWith("\r"))
                {
                    str = str.Substring(1);
                }
                if (str.StartsWith("\n"))
                {
                    str = str.Substring(1);
                }

                StackPanel textPanel = new StackPanel();

                // FontSize / 10 is treated as a point size and converted with 96/72 to WPF units;
                // for example, 120 gives 12 points and then 16.
                double fontSize = ((textSym.FontSize / 10.0) * 96) / 72;
                // LineSpace is a percentage of the font size; 100 with a 16 font size gives a 16
                // line height, and 150 gives 24.
                double lineHeight = (textSym.LineSpace * fontSize) / 100.0;
                Brush blr = new SolidColorBrush(GetColor(textSym.FontColor));
                FontFamily ff = new FontFamily(textSym.FontName);
                var fs = FontStyles.Normal;
                FontWeight fw = FontWeights.Normal;

                TextAlignment ta = TextAlignment.Left;

                // Alignment 1 centers and 2 right-aligns; any other value stays left-aligned.
                if (textSym.Alignment == 1)
                {
                    ta = TextAlignment.Center;
                }
                else if (textSym.Alignment == 2)
                {
                    ta = TextAlignment.Right;
                }

                // Only a weight of exactly 700 turns bold; every other value renders normal.
                if (textSym.Weight == 700)
                {
                    fw = FontWeights.Bold;
                }
                if (textSym.Italic)
                {
                    fs = FontStyles.Italic;
                }
                double vSpace = 0;

                // Paragraphs are split only on "\r\n"; a lone "\r" or "\n" stays inside a
                // paragraph's text.
                foreach (var pline in str.Split(new[] { "\r\n" }, StringSplitOptions.None))
                {
                    // Tabbed paragraphs become a horizontal row of TextBlocks, one per
                    // tab-separated piece. When the symbol defines no tabs, tab characters are
                    // simply removed.
                    if ((textSym.Tabs.Length > 0) && (pline.IndexOf("\t") >= 0))
                    {
                        var parts = pline.Split('\t');

                        var xpline = new StackPanel();
                        xpline.Orientation = Orientation.Horizontal;

                        double lastwidth = 0;
                        double currentTabPosition = 0;
                        // Tabs hold absolute stop positions. Beyond the last defined stop, the
                        // spacing repeats the last interval, or the first stop's value when only
                        // one is defined.
                        double tabWidth = GetLength(textSym.Tabs[0]);

                        double spaceLeft = 0.0;
                        if (textSym.Tabs.Length > 1)
                        {
                            tabWidth = GetLength(textSym.Tabs[textSym.Tabs.Length - 1] - textSym.Tabs[textSym.Tabs.Length - 2]);
                        }
                        int idxCurtab = 0;
                        for (int i = 0; i < parts.Length; i++)
                        {
                            if (i > 0)
                            {
                                // spaceLeft starts at minus the previous piece's width and then
                                // grows by tab intervals until it is non-negative. The result is
                                // the left margin that moves the next piece to the next stop that
                                // piece's predecessor doesn't overlap.
                                spaceLeft = -lastwidth;

                                // at least one tab space is added, if string exceeds space to the left, additional tab spaces are added
                                do
                                {
                                    // For example, stops at 10 and 20 with a 14-wide first piece:
                                    // -14 + 10 = -4 is still negative, so the next interval (20 -
                                    // 10) is added, giving a margin of 6 and a start at 20.
                                    // idxCurtab keeps counting across pieces, so each stop is used
                                    // at most once per paragraph.
                                    if (idxCurtab == 0)
                                    {
                                        currentTabPosition = GetLength(textSym.Tabs[0]);
                                    }
                                    else if (idxCurtab < textSym.Tabs.Length)
                                    {
                                        currentTabPosition = GetLength(textSym.Tabs[idxCurtab] - textSym.Tabs[idxCurtab - 1]);
                                    }
                                    else
                                    {
                                        currentTabPosition = tabWidth;
                                    }
                                    idxCurtab++;
                                    spaceLeft += currentTabPosition;
                                }
                                while (spaceLeft < 0.0);
                            }
                            else
                            {
                                spaceLeft = 0.0;
                            }

                            TextBlock x = new TextBlock();
                            x.Text = parts[i];
                            x.Foreground = blr;
                            x.FontFamily = ff;
                            x.FontStyle = fs;
                            x.LineHeight = lineHeight;
                            x.FontSize = fontSize;
                            x.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                            x.FontWeight = fw;
                            x.TextAlignment = ta;
                            x.TextWrapping = TextWrapping.Wrap;
                            // Measured with unlimited space to get the piece's natural width,
                            // which the next piece's tab computation needs.
                            x.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
                            lastwidth = x.DesiredSize.Width;

                            //this overrides the alignment if it's set
                            x.Margin = new Thickness(spaceLeft, vSpace, 0, 0);
                            // Each piece also carries the paragraph spacing as its top margin,
                            // since the row itself has none.
                            xpline.Children.Add(x);
                        }


                        textPanel.Children.Add(xpline);
                    }
                    else
                    {

                        // The untabbed paragraph is one wrapping TextBlock with the tab characters
                        // removed; its top margin is the paragraph spacing.
                        TextBlock pl = new TextBlock();
                        pl.Text = pline.Replace("\t", "");
                        pl.Foreground = blr;
                        pl.FontFamily = ff;
                        pl.FontStyle = fs;

                        pl.LineHeight = lineHeight;
                        pl.FontSize = fontSize;
                        pl.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;

                        pl.FontWeight = fw;
                        pl.TextAlignment = ta;

                        pl.TextWrapping = TextWrapping.Wrap;
                        pl.Margin = new Thickness(0, vSpace, 0, 0);

                        textPanel.Children.Add(pl);

                    }

                    // LBOn and a positive LBWidth add a rule after each paragraph, with both its
                    // color and thickness from the symbol.
                    if ((textSym.LBOn != 0) && (textSym.LBWidth > 0))
                    {
                        //It's a line which is drawn over each text line. It is essential to set the height of the textline accordingly
                        Rectangle r = new Rectangle();
                        r.Height = GetLength(textSym.LBWidth);
                        r.Margin = new Thickness(0, GetLength(textSym.LBDist) - (lineHeight * 0.2), 0, (lineHeight * 0.2)); // avoid duplicating the space added by the textbox
                        r.Fill = new SolidColorBrush(GetColor(textSym.LBColor));
                        // A z-index of -1 inside the text panel draws the rule beneath that
                        // panel's text blocks.
                        Panel.SetZIndex(r, -1);
                        textPanel.Children.Add(r);
                    }

                    // The first paragraph gets no top spacing; every later one gets ParaSpace.
                    vSpace = GetLength(textSym.ParaSpace);
                }

                System.Windows.Size size = new System.Windows.Size();

                Rect textBounds;

                //Handle the case that a rectangle is corresponding to the text element
                //in a map file.
                if (element.Poly.Length == 4)
                {
                    // A four-point polygon is a text box: its anchor is point 3, its width comes
                    // from points 0 to 1 and its height from points 1 to 2. Negative spans are
                    // flipped like the rectangle symbol's.
                    double x = GetLength(element.Poly[3].XPos);
                    double y = GetLength(element.Poly[3].YPos);
                    double width = GetLength(element.Poly[1].XPos - element.Poly[0].XPos);
                    double height = GetLength(element.Poly[2].YPos - element.Poly[1].YPos);

                    if (width < 0)
                    {
                        x -= width;
                        width = -width;
                    }
                    if (height < 0)
                    {
                        y -= height;
                        height = -height;
                    }
                    // The panel is fixed to the box size, so text wraps inside it and the bounds
                    // are the box itself.
                    textPanel.Width = width;
                    textPanel.Height = height;
                    textBounds = new Rect(x, -y, width, height);
                }
                else
                {
                    // Free text is measured at its natural size because no box limits it.
                    textPanel.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    size = textPanel.DesiredSize;
                    // The panel's top is placed 0.8 line heights above the anchor point; for a 16
                    // line height that is 12.8 units higher.
                    textBounds = new Rect(GetLength(element.Poly[0].XPos), -GetLength(element.Poly[0].YPos) - (lineHeight * 0.8), size.Width, size.Height);
                }
                rect = textBounds;
                Panel.SetZIndex(textPanel, this.GetColorDepth(textSym.FontColor));
                // Centered and right-aligned free text is moved left by half or all of its
                // measured width, so the anchor marks its middle or right edge. Box text isn't
                // moved, and size stays 0×0 for it anyway.
                if (textSym.Alignment == 1)
                {
                    if (element.Poly.Length != 4)
                    {
                        rect.Offset(-size.Width / 2.0, 0);
                    }
                }
                else if ((textSym.Alignment == 2) && (element.Poly.Length != 4))
                {
                    rect.Offset(-size.Width, 0);
                }
                Canvas.SetLeft(textPanel, rect.Left);
                Canvas.SetTop(textPanel, rect.Top);
                if (element.Ang != 0)
                {
                    // The panel turns about the panel-local point (0, 0.8·lineHeight), which is
                    // the anchor point. The bounds are rotated about the same point in canvas
                    // coordinates and become the axis-aligned box around the rotated panel.
                    Transform transform = new RotateTransform(-((double)element.Ang) * 0.1, 0, lineHeight * 0.8);
                    textPanel.RenderTransform = transform;
                    transform = new RotateTransform(-((double)element.Ang) * 0.1, rect.Left, rect.Top + (lineHeight * 0.8));
                    rect.Transform(transform.Value);
                }
                parent.Children.Add(textPanel);
                return true;
            }
            if (symbol is TLTextSym)
            {
                // Path text places each character on its own along the object's polyline,
                // measuring each one to advance the distance.
                TLTextSym lTextSym = (TLTextSym)symbol;

                Brush blr = new SolidColorBrush(GetColor(lTextSym.FontColor));
                double fontSize = ((lTextSym.FontSize / 10.0) * 96) / 72;

                // Null text becomes empty; one leading "\r" and one "\n" are dropped and all tabs
                // removed, as for block text.
                string str = element.ExtraString ?? string.Empty;
                if (str.StartsWith("\r"))
                {
                    str = str.Substring(1);
                }
                if (str.StartsWith("\n"))
                {
                    str = str.Substring(1);
                }
                str = str.Replace("\t", "");


                FontFamily ff = new FontFamily(lTextSym.FontName);
                FontWeight fw = FontWeights.Normal;
                var fs = FontStyles.Normal;

                if (lTextSym.Italic)
                {
                    fs = FontStyles.Italic;
                }

                if (lTextSym.Weight == 700)
                {
                    fw = FontWeights.Bold;
                }
                // Missing coordinates fail before empty text is checked, so an empty path-text
                // object with no points returns false rather than true.
                if (element.Poly.Length <= 0)
                {
                    return false;
                }
                if (str == "")
                {
                    return true;
                }


                OcdPathHelper ocdPathHelper = new OcdPathHelper(element.Poly);

                ocdPathHelper.GetPathFigure();
                // Letters are placed until the running distance passes this path length.
                var len = ocdPathHelper.Length;
                double sum = 0;

                for (int j = 0; j < str.Length; j++)
                {
                    var tl = new TextBlock();
                    tl.FontSize = fontSize;
                    tl.FontFamily = ff;
                    tl.FontWeight = fw;
                    tl.FontStyle = fs;
                    tl.Text = str.Substring(j, 1);
                    tl.Foreground = blr;
                    // resize
                    tl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    // The measured width drives both the letter's bounds and the distance to the
                    // next letter.
                    var letterWidth = tl.DesiredSize.Width;
                    double angle = 0;

                    var pt = ocdPathHelper.GetPointAtDistance(sum);
                    angle = ocdPathHelper.GetAngleAtDistance(sum);

                    // Moves the letter's top-left one font size perpendicular to the path, so the
                    // letter sits on the path rather than hanging below it. At angle 0 this is
                    // straight up by fontSize; at π/2 it is right by fontSize.
                    pt.Offset(fontSize * Math.Sin(angle), -fontSize * Math.Cos(angle)); // move the letter box above the path

                    // Turns the letter about its own top-left, the point just placed, to follow
                    // the path direction.
                    var rotation = new RotateTransform(angle / Math.PI * 180, 0, 0);
                    tl.RenderTransform = rotation;

                    //  bounds of a letter
                    Rect rectBounds = new Rect(new Point(0, 0), tl.DesiredSize);
                    // The letter's box is rotated the same way and moved to its placement point so
                    // the bounds include the tilted letter.
                    rectBounds.Transform(rotation.Value);
                    rectBounds.Offset(pt.X, pt.Y);
                    rect = Rect.Union(rect, rectBounds);


                    Canvas.SetLeft(tl, pt.X);
                    Canvas.SetTop(tl, pt.Y);
                    Panel.SetZIndex(tl, this.GetColorDepth(lTextSym.FontColor));

                    parent.Children.Add(tl);
                    // The advance is the width scaled by (1 + CharSpace/100) / 1.1. CharSpace 10
                    // keeps a 10-wide letter at 10, and CharSpace 0 gives about 9.09.
                    letterWidth *= (1 + (((double)lTextSym.CharSpace) / 100.0)) / 1.1;

                    sum += letterWidth;
                    //we are at the end of the line
                    if (sum > len)
                    {
                        // The letter that crosses the path's end is still drawn; only the letters
                        // after it are dropped.
                        break;
                    }

                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a color number to a z-index of minus its table position plus one: the first entry
        /// gives -1 and the tenth gives -10. Colors earlier in the table therefore draw above later
        /// ones. An unlisted color gives 0, which is above every listed color; with duplicate
        /// numbers the first entry wins.
        /// </summary>
        protected override int GetColorDepth(int num)
        {
            for (int i = 0; i < this.symHeader.aColorInfo.Length; i++)
            {
                if (this.symHeader.aColorInfo[i].ColorNum == num)
                {
                    return -(i + 1);
                }
            }
            return 0;
        }

        /// <summary>
        /// Follows the linked list of symbol blocks from FirstSymBlk. Each block lists file
        /// positions of symbol records, and each position is parsed in place. The loop ends when a
        /// seek returns position 0, which happens when a block's NextBlock is 0 or FirstSymBlk
        /// itself is 0.
        /// </summary>
        private List<TBaseSym> ReadSymbols(Stream stream)
        {
            List<TBaseSym> symbols = new List<TBaseSym>();

            long pos = stream.Seek(this.header.FirstSymBlk, SeekOrigin.Begin);

            while (pos > 0)
            {
                TSymbolBlock sb = new TSymbolBlock();
                sb.Load(stream);
                for (int i = 0; i < sb.FilePos.Length; i++)
                {
                    // Zero positions mark unused slots in a block and are skipped.
                    if (sb.FilePos[i] != 0)
                    {
                        stream.Seek(sb.FilePos[i], SeekOrigin.Begin);
                        // Symbol types that Create doesn't recognise come back as null and are
                        // left out, so objects that use them fail their lookup in CreateObject.
                        TBaseSym bs = TBaseSym.Create(stream);
                        if (bs != null)
                        {
                            symbols.Add(bs);
                        }
                    }
                }

                // NextBlock is read as part of the block before its entries, so seeking around to
                // read symbols doesn't lose the link.
                pos = stream.Seek(sb.NextBlock, SeekOrigin.Begin);
            }

            return symbols;
        }

        /// <summary>
        /// Walks the linked list of index blocks from FirstIdxBlk like ReadSymbols does, loading
        /// one element from the file position of each used entry.
        /// </summary>
        private List<TElement> ReadObjects(Stream stream)
        {
            List<TElement> objects = new List<TElement>();

            long pos = stream.Seek(this.header.FirstIdxBlk, SeekOrigin.Begin);

            while (pos > 0)
            {
                TIndexBlock ib = new TIndexBlock();
                ib.Load(stream);
                for (int i = 0; i < ib.IndexArr.Length; i++)
                {
                    // An entry is used only when its length, position and symbol number are all
                    // nonzero. The element's own symbol number, read from its record, is the one
                    // CreateObject looks up.
                    if ((ib.IndexArr[i].Len != 0) && (ib.IndexArr[i].Pos != 0) && (ib.IndexArr[i].Sym != 0))
                    {
                        stream.Seek(ib.IndexArr[i].Pos, SeekOrigin.Begin);
                        TElement element = new TElement();
                        element.Load(stream);
                        objects.Add(element);
                    }
                }
                pos = stream.Seek(ib.NextBlock, SeekOrigin.Begin);
            }

            return objects;
        }

        /// <summary>
        /// Seeks to the header's setup offset and parses from there. TStp.Load handles its own read
        /// errors and returns true, so this always yields a setup object.
        /// </summary>
        private TStp ReadSetup(Stream stream)
        {
            TStp setup = new TStp();
            stream.Seek(this.header.SetupPos, SeekOrigin.Begin);
            setup.Load(stream);
            return setup;
        }

        /// <summary>
        /// Returns the RGB form of the first table entry with the given number. Unlisted numbers
        /// give transparent, so shapes in those colors draw but can't be seen.
        /// </summary>
        protected override System.Windows.Media.Color GetColor(Int16 num)
        {
            for (int i = 0; i < this.symHeader.aColorInfo.Length; i++)
            {
                if (this.symHeader.aColorInfo[i].ColorNum == num)
                {
                    TCmyk color = this.symHeader.aColorInfo[i].Color;
                    return GetColor(color);
                }
            }
            return Colors.Transparent;
        }

        /// <summary>
        /// A linear scan, which also means that with duplicate numbers the symbol read first is
        /// used.
        /// </summary>
        private TBaseSym GetSymbolByNum(int symbolNum)
        {
            for (int i = 0; i < this.symbols.Count; i++)
            {
                if (this.symbols[i].Sym == symbolNum)
                {
                    return this.symbols[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Converts the table's CMYK bytes to RGB.
        /// </summary>
        private System.Windows.Media.Color GetColor(TCmyk cmyk)
        {
            System.Windows.Media.Color color;
            byte r, g, b;
            double vR, vG, vB;
            double c = cmyk.cyan;
            double m = cmyk.magenta;
            double y = cmyk.yellow;
            double k = cmyk.black;

            // Each channel byte is divided by 200, so 200 means full ink and 0 none.
            c /= 200.0;
            m /= 200.0;
            y /= 200.0;
            k /= 200.0;

            // Black is mixed into each ink as c·(1 - k) + k, and the result is inverted into
            // 0–255. For example, c 0, m 100, y 200, k 0 gives 255, 127.5 and 0.
            vR = (c * (1 - k)) + k;
            vG = (m * (1 - k)) + k;
            vB = (y * (1 - k)) + k;

            vR = (1 - vR) * 255;
            vG = (1 - vG) * 255;
            vB = (1 - vB) * 255;

            // Math.Round rounds halves to even by default, so 127.5 becomes 128 and the example
            // color is (255, 128, 0); k 200 gives black whatever the inks.
            r = (byte)Math.Round(vR);
            g = (byte)Math.Round(vG);
            b = (byte)Math.Round(vB);
            color = System.Windows.Media.Color.FromRgb(r, g, b);

            return color;
        }

        /// <summary>
        /// The fixed-layout file header, read field by field in file order as little-endian
        /// integers through BinaryReader.
        /// </summary>
        private class TFileHeader
        {
            public Int16 OCADMark;
            public Int16 SectionMark;
            public Int16 Version;
            public Int16 Subversion;
            public Int32 FirstSymBlk;
            public Int32 FirstIdxBlk;
            public Int32 SetupPos;
            public Int32 SetupSize;
            public Int32 InfoPos;
            public Int32 InfoSize;
            public Int32 FirstStIndexBlk;
            public Int32 Reserved2;
            public Int32 Reserved3;
            public Int32 Reserved4;

            public bool Load(Stream stream)
            {
                // Each record creates its own BinaryReader over the shared stream and doesn't
                // dispose it, since disposing would also close the stream that the following
                // records still need.
                BinaryReader reader = new BinaryReader(stream);

                this.OCADMark = reader.ReadInt16();
                // A first value other than 3245 rejects the stream before anything else is read,
                // leaving the later fields at zero.
                if (this.OCADMark != 3245)
                {
                    return false;
                }
                this.SectionMark = reader.ReadInt16();
                this.Version = reader.ReadInt16();
                // Only Version 6 through 8 is accepted; any other value makes LoadFile fail.
                if ((this.Version < 6) || (this.Version > 8))
                {
                    return false;
                }
                this.Subversion = reader.ReadInt16();
                this.FirstSymBlk = reader.ReadInt32();
                this.FirstIdxBlk = reader.ReadInt32();
                this.SetupPos = reader.ReadInt32();
                this.SetupSize = reader.ReadInt32();
                this.InfoPos = reader.ReadInt32();
                this.InfoSize = reader.ReadInt32();
                this.FirstStIndexBlk = reader.ReadInt32();
                this.Reserved2 = reader.ReadInt32();
                this.Reserved3 = reader.ReadInt32();
                this.Reserved4 = reader.ReadInt32();
                return true;
            }
        }

        /// <summary>
        /// The symbol header: twelve Int16 fields followed by the full color table and separation
        /// table.
        /// </summary>
        protected class TSymHeader
        {
            public Int16 nColors;
            public Int16 nColorSep;
            public Int16 CyanFreq;
            public Int16 CyanAng;
            public Int16 MagentaFreq;
            public Int16 MagentaAng;
            public Int16 YellowFreq;
            public Int16 YellowAng;
            public Int16 BlackFreq;
            public Int16 BlackAng;
            public Int16 Res1;
            public Int16 Res2;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);

                this.nColors = reader.ReadInt16();
                this.nColorSep = reader.ReadInt16();
                this.CyanFreq = reader.ReadInt16();
                this.CyanAng = reader.ReadInt16();
                this.MagentaFreq = reader.ReadInt16();
                this.MagentaAng = reader.ReadInt16();
                this.YellowFreq = reader.ReadInt16();
                this.YellowAng = reader.ReadInt16();
                this.BlackFreq = reader.ReadInt16();
                this.BlackAng = reader.ReadInt16();
                this.Res1 = reader.ReadInt16();
                this.Res2 = reader.ReadInt16();

                // Exactly 256 color entries and 32 separations are read whatever nColors and
                // nColorSep hold, so unused entries are in the table as well, and GetColor can
                // match them by number.
                for (int i = 0; i < this.aColorInfo.Length; i++)
                {
                    TColorInfo colInfo = new TColorInfo();
                    colInfo.Load(stream);
                    this.aColorInfo[i] = colInfo;
                }

                for (int i = 0; i < this.aColorSep.Length; i++)
                {
                    TColorSep colSep = new TColorSep();
                    colSep.Load(stream);
                    this.aColorSep[i] = colSep;
                }

                return true;
            }

            public TColorInfo[] aColorInfo = new TColorInfo[256];
            public TColorSep[] aColorSep = new TColorSep[32];
        }

        /// <summary>
        /// One color table entry: number, CMYK value, name and 32 separation percentages.
        /// </summary>
        protected class TColorInfo
        {
            public Int16 ColorNum;
            public Int16 Reserved;
            public TCmyk Color;
            public string ColorName;
            public byte[] SepPercentage = new byte[32];

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);

                this.ColorNum = reader.ReadInt16();
                this.Reserved = reader.ReadInt16();
                TCmyk color = new TCmyk();
                color.Load(stream);
                this.Color = color;

                byte[] colorName = reader.ReadBytes(32);
                // Names are stored as a length byte followed by up to 31 characters in a fixed
                // 32-byte field; only the first length bytes after the prefix become the string.
                string str = System.Text.Encoding.ASCII.GetString(colorName, 1, colorName[0]);
                this.ColorName = str;
                this.SepPercentage = reader.ReadBytes(32);
                return true;
            }
        }

        /// <summary>
        /// One separation entry, with the same length-prefixed name format in a 16-byte field.
        /// </summary>
        protected class TColorSep
        {
            public string SepName;
            public TCmyk Color;
            public Int16 RasterFreq;
            public Int16 RasterAngle;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                byte[] sname = reader.ReadBytes(16);
                string str = System.Text.Encoding.ASCII.GetString(sname, 1, sname[0]);
                this.SepName = str;
                TCmyk color = new TCmyk();
                color.Load(stream);
                this.Color = color;
                this.RasterFreq = reader.ReadInt16();
                this.RasterAngle = reader.ReadInt16();
                return true;
            }
        }

        /// <summary>
        /// Four ink bytes read in the order cyan, magenta, yellow, black; GetColor(TCmyk) scales
        /// each by 200.
        /// </summary>
        protected class TCmyk
        {
            public Byte cyan;
            public Byte magenta;
            public Byte yellow;
            public Byte black;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.cyan = reader.ReadByte();
                this.magenta = reader.ReadByte();
                this.yellow = reader.ReadByte();
                this.black = reader.ReadByte();
                return true;
            }
        }

        /// <summary>
        /// Fields shared by every symbol record. Load reads them in file order, 348 bytes in all,
        /// and each subclass then continues reading its own fields straight after them.
        /// </summary>
        private abstract class TBaseSym
        {
            public Int16 Size;
            public Int16 Sym;
            public Int16 Otp;
            public byte SymTp;
            public byte Flags;
            public Int16 Extent;
            public bool Selected;
            public byte Status;
            public Int16 Res2;
            public Int16 Res3;
            public Int32 FilePos;
            public byte[] Cols = new byte[32];
            public string Description;
            public byte[] IconBits = new byte[264];
            /// <summary>
            /// Reads the type fields ahead and picks the matching subclass, whose Load then parses
            /// the record from its start.
            /// </summary>
            public static TBaseSym Create(Stream stream)
            {
                TBaseSym result;
                long pos = stream.Position;
                // Skips Size and Sym (4 bytes) and reads the Otp field as tp and the SymTp byte as
                // etp.
                stream.Seek(4, SeekOrigin.Current);
                BinaryReader reader = new BinaryReader(stream);
                Int16 tp = reader.ReadInt16();
                byte etp = reader.ReadByte();
                // Seeks back so the subclass's Load starts at the record's first byte.
                stream.Seek(pos, SeekOrigin.Begin);

                // tp 1 point, 3 area, 4 text and 5 rectangle. tp 2 is a line when etp is 0 and
                // path text when etp is 1. Any other value returns null with the stream back at
                // the record start.
                switch (tp)
                {
                    case 1:
                        result = new TPointSym();
                        break;
                    case 2:
                        if (etp == 0)
                        {
                            result = new TLineSym();
                        }
                        else if (etp == 1)
                        {
                            result = new TLTextSym();
                        }
                        else
                        {
                            return null;
                        }
                        break;
                    case 3:
                        result = new TAreaSym();
                        break;
                    case 4:
                        result = new TTextSym();
                        break;
                    case 5:
                        result = new TRectSym();
                        break;
                    default:
                        return null;
                }
                result.Load(stream);
                return result;
            }

            public virtual bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.Size = reader.ReadInt16();
                this.Sym = reader.ReadInt16();
                this.Otp = reader.ReadInt16();
                this.SymTp = reader.ReadByte();
                this.Flags = reader.ReadByte();
                this.Extent = reader.ReadInt16();
                this.Selected = reader.ReadBoolean();
                this.Status = reader.ReadByte();
                this.Res2 = reader.ReadInt16();
                this.Res3 = reader.ReadInt16();
                this.FilePos = reader.ReadInt32();
                this.Cols = reader.ReadBytes(32);
                byte[] smallname = reader.ReadBytes(32);
                string str = System.Text.Encoding.ASCII.GetString(smallname, 1, smallname[0]);
                this.Description = str;
                this.IconBits = reader.ReadBytes(264);
                return true;
            }
        }

        /// <summary>
        /// Point symbol with a variable-length run of elements whose total size is given by
        /// DataSize.
        /// </summary>
        private class TPointSym : TBaseSym
        {
            public Int16 DataSize;
            public Int16 Reserved;
            public TSymElt[] Elts;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader reader = new BinaryReader(stream);
                this.DataSize = reader.ReadInt16();
                this.Reserved = reader.ReadInt16();
                int n = 0;
                List<TSymElt> list = new List<TSymElt>();
                // Each element counts as its stnPoly + 2 toward DataSize, and reading stops once
                // the count reaches it. For example, DataSize 10 with elements of stnPoly 3 and 5
                // reads both (5, then 12). DataSize 0 gives an empty array.
                while (n < this.DataSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    n += symElt.stnPoly + 2;
                }
                this.Elts = list.ToArray();
                return true;
            }
        }

        /// <summary>
        /// Line symbol: dash, double-line and decoration settings followed by five element groups.
        /// </summary>
        private class TLineSym : TBaseSym
        {
            public Int16 LineColor;
            public Int16 LineWidth;
            public UInt16 LineEnds;
            public Int16 DistFromStart;
            public Int16 DistToEnd;
            public Int16 MainLength;
            public Int16 EndLength;
            public Int16 MainGap;
            public Int16 SecGap;
            public Int16 EndGap;
            public Int16 MinSym;
            public Int16 nPrimSym;
            public Int16 PrimSymDist;
            public UInt16 DblMode;
            public UInt16 DblFlags;
            public Int16 DblFillColor;
            public Int16 DblLeftColor;
            public Int16 DblRightColor;
            public Int16 DblWidth;
            public Int16 DblLeftWidth;
            public Int16 DblRightWidth;
            public Int16 DblLength;
            public Int16 DblGap;
            public Int16[] DblRes = new Int16[3];
            public UInt16 DecMode;
            public Int16 DecLast;
            public Int16 DecRes;
            public Int16 FrColor;
            public Int16 FrWidth;
            public Int16 FrStyle;
            public Int16 PrimDSize;
            public Int16 SecDSize;
            public Int16 CornerDSize;
            public Int16 StartDSize;
            public Int16 EndDSize;
            public Int16 Reserved;
            public TSymElt[] MainSymbol;
            public TSymElt[] SecondarySymbol;
            public TSymElt[] CornerSymbol;
            public TSymElt[] StartSymbol;
            public TSymElt[] EndSymbol;

            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                this.LineColor = reader.ReadInt16();
                this.LineWidth = reader.ReadInt16();
                this.LineEnds = reader.ReadUInt16();
                this.DistFromStart = reader.ReadInt16();
                this.DistToEnd = reader.ReadInt16();
                this.MainLength = reader.ReadInt16();
                this.EndLength = reader.ReadInt16();
                this.MainGap = reader.ReadInt16();
                this.SecGap = reader.ReadInt16();
                this.EndGap = reader.ReadInt16();
                this.MinSym = reader.ReadInt16();
                this.nPrimSym = reader.ReadInt16();
                this.PrimSymDist = reader.ReadInt16();
                this.DblMode = reader.ReadUInt16();
                this.DblFlags = reader.ReadUInt16();
                this.DblFillColor = reader.ReadInt16();
                this.DblLeftColor = reader.ReadInt16();
                this.DblRightColor = reader.ReadInt16();
                this.DblWidth = reader.ReadInt16();
                this.DblLeftWidth = reader.ReadInt16();
                this.DblRightWidth = reader.ReadInt16();
                this.DblLength = reader.ReadInt16();
                this.DblGap = reader.ReadInt16();
                for (int i = 0; i < this.DblRes.Length; i++)
                {
                    this.DblRes[i] = reader.ReadInt16();
                }
                this.DecMode = reader.ReadUInt16();
                this.DecLast = reader.ReadInt16();
                this.DecRes = reader.ReadInt16();
                this.FrColor = reader.ReadInt16();
                this.FrWidth = reader.ReadInt16();
                this.FrStyle = reader.ReadInt16();
                this.PrimDSize = reader.ReadInt16();
                this.SecDSize = reader.ReadInt16();
                this.CornerDSize = reader.ReadInt16();
                this.StartDSize = reader.ReadInt16();
                this.EndDSize = reader.ReadInt16();
                this.Reserved = reader.ReadInt16();

                // The groups are read back to back in this fixed order: main, secondary, corner,
                // start, end. Each uses the stnPoly + 2 counting of TPointSym against its own size
                // field, and a size of 0 yields an empty array.
                int i0;
                List<TSymElt> list = new List<TSymElt>();
                i0 = 0;
                while (i0 < PrimDSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    i0 += symElt.stnPoly + 2;
                }
                this.MainSymbol = list.ToArray();
                list = new List<TSymElt>();
                i0 = 0;
                while (i0 < SecDSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    i0 += symElt.stnPoly + 2;
                }
                this.SecondarySymbol = list.ToArray();
                list = new List<TSymElt>();
                i0 = 0;
                while (i0 < CornerDSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    i0 += symElt.stnPoly + 2;
                }
                this.CornerSymbol = list.ToArray();
                list = new List<TSymElt>();
                i0 = 0;
                while (i0 < StartDSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    i0 += symElt.stnPoly + 2;
                }
                this.StartSymbol = list.ToArray();
                list = new List<TSymElt>();
                i0 = 0;
                while (i0 < EndDSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    i0 += symElt.stnPoly + 2;
                }
                this.EndSymbol = list.ToArray();
                return true;
            }
        }

        /// <summary>
        /// Area symbol: fill, hatch and structure settings plus the structure's elements, which use
        /// the same DataSize counting as TPointSym.
        /// </summary>
        private class TAreaSym : TBaseSym
        {
            public UInt16 AreaFlags;
            public Int16 FillOn;
            public Int16 FillColor;
            public Int16 HatchMode;
            public Int16 HatchColor;
            public Int16 HatchLineWidth;
            public Int16 HatchDist;
            public Int16 HatchAngle1;
            public Int16 HatchAngle2;
            public Int16 HatchRes;
            public Int16 StructMode;
            public Int16 StructWidth;
            public Int16 StructHeight;
            public Int16 StructAngle;
            public Int16 StructRes;
            public Int16 DataSize;
            public TSymElt[] Elts;

            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                this.AreaFlags = reader.ReadUInt16();
                this.FillOn = reader.ReadInt16();
                this.FillColor = reader.ReadInt16();
                this.HatchMode = reader.ReadInt16();
                this.HatchColor = reader.ReadInt16();
                this.HatchLineWidth = reader.ReadInt16();
                this.HatchDist = reader.ReadInt16();
                this.HatchAngle1 = reader.ReadInt16();
                this.HatchAngle2 = reader.ReadInt16();
                this.HatchRes = reader.ReadInt16();
                this.StructMode = reader.ReadInt16();
                this.StructWidth = reader.ReadInt16();
                this.StructHeight = reader.ReadInt16();
                this.StructAngle = reader.ReadInt16();
                this.StructRes = reader.ReadInt16();
                this.DataSize = reader.ReadInt16();

                int n = 0;
                List<TSymElt> list = new List<TSymElt>();
                while (n < this.DataSize)
                {
                    TSymElt symElt = new TSymElt();
                    symElt.Load(stream);
                    list.Add(symElt);
                    n += symElt.stnPoly + 2;
                }
                this.Elts = list.ToArray();

                return true;
            }
        }

        /// <summary>
        /// Block text symbol: font, paragraph layout, tab stops, line-below settings and framing
        /// fields.
        /// </summary>
        private class TTextSym : TBaseSym
        {
            public string FontName;
            public Int16 FontColor;
            public Int16 FontSize;
            public Int16 Weight;
            public bool Italic;
            public Byte CharSet;
            public Int16 CharSpace;
            public Int16 WordSpace;
            public Int16 Alignment;
            public Int16 LineSpace;
            public Int16 ParaSpace;
            public Int16 IndentFirst;
            public Int16 IndentOther;
            public Int16 nTabs;
            public int[] Tabs;
            public Int16 LBOn;
            public Int16 LBColor;
            public Int16 LBWidth;
            public Int16 LBDist;
            public Int16 Res4;
            public Int16 FrMode;
            public string FrName;
            public Int16 FrColor;
            public Int16 FrSize;
            public Int16 FrWeight;
            public UInt16 FrItalic;
            public Int16 FrOfX;
            public Int16 FrOfY;

            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                byte[] name = reader.ReadBytes(32);
                string str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                this.FontName = str;
                this.FontColor = reader.ReadInt16();
                this.FontSize = reader.ReadInt16();
                this.Weight = reader.ReadInt16();
                this.Italic = reader.ReadBoolean();
                this.CharSet = reader.ReadByte();
                this.CharSpace = reader.ReadInt16();
                this.WordSpace = reader.ReadInt16();
                this.Alignment = reader.ReadInt16();
                this.LineSpace = reader.ReadInt16();
                this.ParaSpace = reader.ReadInt16();
                this.IndentFirst = reader.ReadInt16();
                this.IndentOther = reader.ReadInt16();
                this.nTabs = reader.ReadInt16();
                // Only the first nTabs stops are kept; the rest of the 32 Int32 slots are read and
                // discarded so the fields after them line up.
                this.Tabs = new int[this.nTabs];
                int i = 0;
                for (; i < this.Tabs.Length; i++)
                {
                    this.Tabs[i] = reader.ReadInt32();
                }
                for (; i < 32; i++)
                {
                    reader.ReadInt32();
                }
                this.LBOn = reader.ReadInt16();
                this.LBColor = reader.ReadInt16();
                this.LBWidth = reader.ReadInt16();
                this.LBDist = reader.ReadInt16();
                this.Res4 = reader.ReadInt16();
                this.FrMode = reader.ReadInt16();
                name = reader.ReadBytes(32);
                str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                this.FrName = str;
                this.FrColor = reader.ReadInt16();
                this.FrSize = reader.ReadInt16();
                this.FrWeight = reader.ReadInt16();
                this.FrItalic = reader.ReadUInt16();
                this.FrOfX = reader.ReadInt16();
                this.FrOfY = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Rectangle symbol: outline settings plus grid and label fields.
        /// </summary>
        private class TRectSym : TBaseSym
        {
            public Int16 LineColor;
            public Int16 LineWidth;
            public Int16 Radius;
            public UInt16 GridFlags;
            public Int16 CellWidth;
            public Int16 CellHeight;
            public Int16 ResGridLineColor;
            public Int16 ResGridLineWidth;
            public Int16 UnnumCells;
            public string UnnumText;
            public Int16 GridRes2;
            public string ResFontName;
            public Int16 ResFontColor;
            public Int16 ResFontSize;
            public Int16 ResWeight;
            public Int16 ResItalic;
            public Int16 ResOfsX;
            public Int16 ResOfsY;

            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                this.LineColor = reader.ReadInt16();
                this.LineWidth = reader.ReadInt16();
                this.Radius = reader.ReadInt16();
                this.GridFlags = reader.ReadUInt16();
                this.CellWidth = reader.ReadInt16();
                this.CellHeight = reader.ReadInt16();
                this.ResGridLineColor = reader.ReadInt16();
                this.ResGridLineWidth = reader.ReadInt16();
                this.UnnumCells = reader.ReadInt16();
                // The unnumbered-cell text is a length-prefixed string in a fixed 4-byte field.
                byte[] str = reader.ReadBytes(4);
                string s = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.UnnumText = s;
                this.GridRes2 = reader.ReadInt16();
                str = reader.ReadBytes(32);
                s = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.ResFontName = s;
                this.ResFontColor = reader.ReadInt16();
                this.ResFontSize = reader.ReadInt16();
                this.ResWeight = reader.ReadInt16();
                this.ResItalic = reader.ReadInt16();
                this.ResOfsX = reader.ReadInt16();
                this.ResOfsY = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Path text symbol: the same font fields as TTextSym up to Alignment, but without
        /// paragraph, tab or line-below settings.
        /// </summary>
        private class TLTextSym : TBaseSym
        {
            public string FontName;
            public Int16 FontColor;
            public Int16 FontSize;
            public Int16 Weight;
            public bool Italic;
            public Byte CharSet;
            public Int16 CharSpace;
            public Int16 WordSpace;
            public Int16 Alignment;
            public Int16 FrMode;
            public string FrName;
            public Int16 FrColor;
            public Int16 FrSize;
            public Int16 FrWeight;
            public Int16 FrItalic;
            public Int16 FrOfX;
            public Int16 FrOfY;

            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                byte[] name = reader.ReadBytes(32);
                string str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                this.FontName = str;
                this.FontColor = reader.ReadInt16();
                this.FontSize = reader.ReadInt16();
                this.Weight = reader.ReadInt16();
                this.Italic = reader.ReadBoolean();
                this.CharSet = reader.ReadByte();
                this.CharSpace = reader.ReadInt16();
                this.WordSpace = reader.ReadInt16();
                this.Alignment = reader.ReadInt16();
                this.FrMode = reader.ReadInt16();
                name = reader.ReadBytes(32);
                str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                this.FrName = str;
                this.FrColor = reader.ReadInt16();
                this.FrSize = reader.ReadInt16();
                this.FrWeight = reader.ReadInt16();
                this.FrItalic = reader.ReadInt16();
                this.FrOfX = reader.ReadInt16();
                this.FrOfY = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// One index block: the link to the next block followed by 256 object entries.
        /// </summary>
        private class TIndexBlock
        {
            public TIndex[] IndexArr = new TIndex[256];
            public Int32 NextBlock;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.NextBlock = reader.ReadInt32();
                for (int i = 0; i < this.IndexArr.Length; i++)
                {
                    TIndex idx = new TIndex();
                    idx.Load(stream);
                    this.IndexArr[i] = idx;
                }

                return true;
            }
        }

        /// <summary>
        /// One object index entry: two bounding coordinates, the object's file position, its length
        /// and its symbol number.
        /// </summary>
        private class TIndex
        {
            public TCord LowerLeft;
            public TCord UpperRight;
            public Int32 Pos;
            public UInt16 Len;
            public Int16 Sym;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                TCord ll = new TCord();
                ll.Load(stream);
                this.LowerLeft = ll;
                ll = new TCord();
                ll.Load(stream);
                this.UpperRight = ll;
                this.Pos = reader.ReadInt32();
                this.Len = reader.ReadUInt16();
                this.Sym = reader.ReadInt16();
                return true;
            }
        }

        /// <summary>
        /// One object record: its symbol, angle, coordinate list and optional text.
        /// </summary>
        private class TElement
        {
            public Int16 Sym;
            public Byte Otp;
            public Byte Unicode;
            public Int16 nItem;
            public Int16 nText;
            public Int16 Ang;
            public Int16 Res1;
            public Int32 ResHeight;
            public string ResId;
            public TCord[] Poly;
            public string ExtraString;

            public bool Load(Stream stream)
            {
                // The reader uses UTF-16 encoding so ReadChars below decodes two bytes per
                // character.
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Unicode);
                this.Sym = reader.ReadInt16();
                this.Otp = reader.ReadByte();
                this.Unicode = reader.ReadByte();
                this.nItem = reader.ReadInt16();
                this.nText = reader.ReadInt16();
                this.Ang = reader.ReadInt16();
                this.Res1 = reader.ReadInt16();
                this.ResHeight = reader.ReadInt32();
                byte[] name = reader.ReadBytes(16);
                string str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                this.ResId = str;
                // nItem coordinates follow the 16-byte id field; nItem 0 gives an empty Poly,
                // which the drawing code checks for.
                this.Poly = new TCord[this.nItem];
                for (int i = 0; i < this.nItem; i++)
                {
                    TCord c = new TCord();
                    c.Load(stream);
                    this.Poly[i] = c;
                }
                if (this.nText > 0)
                {
                    // Both text forms occupy 8·nText bytes: as 4·nText UTF-16 characters or as
                    // 8·nText single bytes. Either form is cut at the first zero, so nText 2 reads
                    // 16 bytes and a 5-character text keeps 5 characters.
                    if (this.Unicode == 1)
                    {
                        char[] ctext = reader.ReadChars(4 * this.nText);
                        int length = ctext.Length;
                        for (int i = 0; i < ctext.Length; i++)
                        {
                            if (ctext[i] == 0)
                            {
                                length = i;
                                break;
                            }
                        }
                        this.ExtraString = new string(ctext, 0, length);
                    }
                    else
                    {
                        byte[] text = reader.ReadBytes(8 * this.nText);
                        int length = text.Length;
                        for (int i = 0; i < text.Length; i++)
                        {
                            if (text[i] == 0)
                            {
                                length = i;
                                break;
                            }
                        }
                        // Single-byte text is decoded as Windows code page 1252.
                        Encoding enc = Encoding.GetEncoding(1252);
                        this.ExtraString = enc.GetString(text, 0, length);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Setup record with view, real-world, print and template settings; only MapScale is used
        /// by the reader.
        /// </summary>
        private class TStp
        {
            public TCord Offset;
            public double rGridDist;
            public Int16 WorkMode;
            public Int16 LineMode;
            public Int16 EditMode;
            public Int16 ActSym;
            public double MapScale;
            public double RealWorldOfsX;
            public double RealWorldOfsY;
            public double RealWorldAngle;
            public double RealWorldGrid;
            public double GpsAngle;
            public TGpsAdjPoint[] aGpsAdjust = new OcdToXamlConverter.Ocd8FileReader.TGpsAdjPoint[12];
            public Int32 nGpsAdjust;
            public double DraftScaleX;
            public double DraftScaleY;
            public TCord TempOffset;
            public string TemplateFileName;
            public Int16 TemplateEnabled;
            public Int16 TempResol;
            public double rTempAng;
            public TCord Reserved1;
            public double Reserved2;
            public TCord PrLowerLeft;
            public TCord PrUpperRight;
            public Int16 PrGrid;
            public Int16 PrGridColor;
            public Int16 PrOverlapX;
            public Int16 PrOverlapY;
            public double PrintScale;
            public Int16 PrIntensity;
            public Int16 PrLineWidth;
            public Int16 PrReserved;
            public Int16 PrStdFonts;
            public Int16 PrReserved2;
            public Int16 PrReserved3;
            public TCord PartialLowerLeft;
            public TCord PartialUpperRight;
            public double Zoom;
            public TZoomRec[] ZoomHist = new Ocd8FileReader.TZoomRec[9];
            public Int32 nZoomHist;
            public Int16 RealWorldCord;
            public string FileName;
            public Int16 HatchAreas;
            public Int16 DimTemp;
            public Int16 HideTemp;
            public Int16 TempMode;
            public Int16 TempColor;

            public bool Load(Stream stream)
            {
                // Reading is split into two guarded parts. Failure in the first keeps whatever was
                // read before it, so MapScale may stay 0.0. Failure in the second keeps all of the
                // first part. Load returns true in every case.
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Unicode);
                try
                {
                    this.Offset = new TCord();
                    this.Offset.Load(stream);
                    this.rGridDist = reader.ReadDouble();
                    this.WorkMode = reader.ReadInt16();
                    this.LineMode = reader.ReadInt16();
                    this.EditMode = reader.ReadInt16();
                    this.ActSym = reader.ReadInt16();
                    this.MapScale = reader.ReadDouble();
                }
                catch (System.Exception)
                {
                    // Stops at the first part's failure without reading the rest.
                    return true;
                }

                try
                {
                    this.RealWorldOfsX = reader.ReadDouble();
                    this.RealWorldOfsY = reader.ReadDouble();
                    this.RealWorldAngle = reader.ReadDouble();
                    this.RealWorldGrid = reader.ReadDouble();
                    this.GpsAngle = reader.ReadDouble();
                    // The 12 GPS points and, later, the 9 zoom records are read in full whatever
                    // nGpsAdjust and nZoomHist say, matching the fixed array sizes.
                    for (int i = 0; i < 12; i++)
                    {
                        this.aGpsAdjust[i] = new TGpsAdjPoint();
                        this.aGpsAdjust[i].Load(stream);
                    }
                    this.nGpsAdjust = reader.ReadInt32();
                    this.DraftScaleX = reader.ReadDouble();
                    this.DraftScaleY = reader.ReadDouble();
                    this.TempOffset = new TCord();
                    this.TempOffset.Load(stream);
                    // The template and file names are length-prefixed strings in fixed 256-byte
                    // fields.
                    byte[] name = reader.ReadBytes(256);
                    string str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                    this.TemplateFileName = str;
                    this.TemplateEnabled = reader.ReadInt16();
                    this.TempResol = reader.ReadInt16();
                    this.rTempAng = reader.ReadDouble();
                    this.Reserved1 = new TCord();
                    this.Reserved1.Load(stream);
                    this.Reserved2 = reader.ReadDouble();
                    this.PrLowerLeft = new TCord();
                    this.PrLowerLeft.Load(stream);
                    this.PrUpperRight = new TCord();
                    this.PrUpperRight.Load(stream);
                    this.PrGrid = reader.ReadInt16();
                    this.PrGridColor = reader.ReadInt16();
                    this.PrOverlapX = reader.ReadInt16();
                    this.PrOverlapY = reader.ReadInt16();
                    this.PrintScale = reader.ReadDouble();
                    this.PrIntensity = reader.ReadInt16();
                    this.PrLineWidth = reader.ReadInt16();
                    this.PrReserved = reader.ReadInt16();
                    this.PrStdFonts = reader.ReadInt16();
                    this.PrReserved2 = reader.ReadInt16();
                    this.PrReserved3 = reader.ReadInt16();
                    this.PartialLowerLeft = new TCord();
                    this.PartialLowerLeft.Load(stream);
                    this.PartialUpperRight = new TCord();
                    this.PartialUpperRight.Load(stream);
                    this.Zoom = reader.ReadDouble();
                    for (int i = 0; i < 9; i++)
                    {
                        this.ZoomHist[i] = new TZoomRec();
                        this.ZoomHist[i].Load(stream);
                    }
                    this.nZoomHist = reader.ReadInt32();
                    this.RealWorldCord = reader.ReadInt16();
                    name = reader.ReadBytes(256);
                    str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                    this.FileName = str;
                    this.HatchAreas = reader.ReadInt16();
                    this.DimTemp = reader.ReadInt16();
                    this.HideTemp = reader.ReadInt16();
                    this.TempMode = reader.ReadInt16();
                    this.TempColor = reader.ReadInt16();
                }
                catch (Exception)
                {
                    // A failure in the second part still returns true, leaving later fields at
                    // their defaults.
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// One GPS adjustment point: a map coordinate, latitude and longitude doubles, and a
        /// 16-byte length-prefixed name.
        /// </summary>
        private class TGpsAdjPoint
        {
            public TCord lpMap;
            public double Lat;
            public double Long;
            public string Name;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Unicode);
                this.lpMap = new TCord();
                this.lpMap.Load(stream);
                this.Lat = reader.ReadDouble();
                this.Long = reader.ReadDouble();
                byte[] name = reader.ReadBytes(16);
                string str = System.Text.Encoding.ASCII.GetString(name, 1, name[0]);
                this.Name = str;
                return true;
            }
        }

        /// <summary>
        /// One zoom history entry: a zoom factor followed by an offset coordinate.
        /// </summary>
        private class TZoomRec
        {
            public double Zoom;
            public TCord Offset;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Unicode);
                this.Zoom = reader.ReadDouble();
                this.Offset = new TCord();
                this.Offset.Load(stream);
                return true;
            }
        }
    }
}
