/*
 * Reads an OCAD map file with header version 9 or 10 from a stream and turns its symbols, objects
 * and parameter strings into the library's MapColor, MapSymbol and MapObject models. LoadMap
 * checks the header, then follows three chains of blocks whose start offsets come from it: symbol
 * blocks, object index blocks and string index blocks, each ended by a next-block offset of zero.
 * The raw records stay in private lists until UnloadMap clears them. GetMapInfo, GetColors,
 * GetSymbols and GetObjects convert those records afresh on every call and return null while
 * nothing is loaded. The nested record classes read their fields in file order through a
 * BinaryReader on the shared stream, so a subclass's Load continues exactly where the base record
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;

namespace OcadMapLibrary
{
    /// <summary>
    /// Holds the raw records of one loaded file; every public getter checks IsLoaded first and
    /// builds new output lists from these records.
    /// </summary>
    public class Ocad9FileReader : OcadBaseFileReader
    {

        /// <summary>
        /// Starts with no map loaded, so every getter returns null until LoadMap succeeds.
        /// </summary>
        public Ocad9FileReader()
        {
            // Never changed after construction; every CreatePointSymbol call in this reader
            // receives this value, so all point symbols are built with it set to false.
            substractStrokeWidth = false;
            UnloadMap();
        }

        /// <summary>
        /// Filled by LoadMap; its three block offsets are the entry points of the symbol, object
        /// and string passes.
        /// </summary>
        private TFileHeader header;
        /// <summary>
        /// Symbol records in file order; GetSymbolByNum searches this list linearly for every
        /// object that is converted.
        /// </summary>
        private List<TBaseSym> symbols;
        /// <summary>
        /// Holds only objects whose index entry had a nonzero position, length and symbol and a
        /// status of 1.
        /// </summary>
        private List<TElement> objects;
        /// <summary>
        /// Parameter string records; GetColors uses the type 9 records and GetScale the first type
        /// 1039 record.
        /// </summary>
        private List<CustomParameterString> strings;

        bool substractStrokeWidth;

        /// <summary>
        /// Drops all records and clears IsLoaded; LoadMap calls it first, so a failed or repeated
        /// load never leaves records from an earlier file behind.
        /// </summary>
        public override void UnloadMap()
        {

            header = null;
            symbols = null;
            objects = null;
            strings = null;
            this.IsLoaded = false;
        }

        /// <summary>
        /// The stream must be seekable and positioned at the file header, since the header is read
        /// from the current position while every later read seeks to absolute offsets taken from
        /// that header.
        /// </summary>
        public override bool LoadMap(Stream stream)
        {
            UnloadMap();

            header = new TFileHeader();
            bool isSuc = header.Load(stream);
            // A wrong mark or a version other than 9 or 10 clears the partly filled header and
            // reports failure without reading any blocks.
            if (!isSuc)
            {
                UnloadMap();
                return false;
            }
            // Each pass seeks to its own absolute start offset, so none depends on where the
            // previous pass left the stream.
            symbols = ReadSymbols(stream);
            objects = ReadObjects(stream);
            strings = ReadStrings(stream);

            // IsLoaded becomes true only after all three passes have returned.
            this.IsLoaded = true;
            
            return true;
        }

        

        /// <summary>
        /// Version and subversion come straight from the header; the scale is parsed from a
        /// parameter string and is 0 when it is absent or unreadable.
        /// </summary>
        public override MapInfo GetMapInfo()
        {
            if (!IsLoaded)
            {
                return null;
            }

            MapInfo info = new MapInfo();
            info.OcadMainVersion = header.Version;
            info.OcadSubVersion = header.Subversion;
            info.Scale = GetScale();

            return info;
        }

        public override List<MapColor> GetColors()
        {
            if (!IsLoaded)
            {
                return null;
            }

            List<MapColor> colors = new List<MapColor>();

            // Only type 9 records describe colors; CustomColor parses each into its number and a
            // WPF color.
            for (int i = 0; i < strings.Count; i++)
            {
                if (strings[i].Type == 9)
                {
                    CustomColor cc = new CustomColor();
                    cc.Load(strings[i]);
                    MapColor mc = new MapColor();
                    mc.Color = cc.Color;
                    mc.ID = cc.Num;
                    // Inserting at index 0 reverses record order: color records numbered 1, 2 and
                    // 3 in the file come out as 3, 2, 1.
                    colors.Insert(0, mc);
                }
            }

            return colors;
        }

        /// <summary>
        /// Converts each stored record; records whose class CreateSymbol does not handle give null
        /// and are left out, so the result can be shorter than the record list.
        /// </summary>
        public override List<MapSymbol> GetSymbols()
        {
            if (!IsLoaded)
            { return null; }

            // This local list shadows the symbols field, which is why the field is reached through
            // this. below.
            List<MapSymbol> symbols = new List<MapSymbol>();
            for (int i = 0; i < this.symbols.Count; i++)
            {
                if (this.symbols[i] != null)
                {
                    MapSymbol mSym = CreateSymbol(this.symbols[i]);
                    if (mSym != null)
                    {
                        symbols.Add(mSym);
                    }
                }
            }
            return symbols;
        }

        /// <summary>
        /// Objects with no coordinates, with a symbol number not among the loaded symbols, or with
        /// an empty rectangle are dropped by CreateObject.
        /// </summary>
        public override List<MapObject> GetObjects()
        {
            if (!IsLoaded)
            {
                return null;
            }

            List<MapObject> objects = new List<MapObject>();
            for (int i = 0; i < this.objects.Count; i++)
            {
                MapObject mapObj = this.CreateObject(this.objects[i]);
                if (mapObj != null)
                {
                    objects.Add(mapObj);
                }
            }

            return objects;
        }

        /// <summary>
        /// Reads the m parameter of the first type 1039 string record. Example: m = "15,000" parses
        /// to 15000, because thousands separators are allowed under the invariant culture; a
        /// missing record, a missing or empty value or unparsable text gives 0.
        /// </summary>
        private double GetScale()
        {
            if (!IsLoaded)
            {
                return 0;
            }

            CustomParameterString param = GetString(1039);
            if (param == null)
            {
                return 0;
            }
            string m = param["m"];
            if (m == null || m == "")
            {
                return 0;
            }

            double value = 0.0;
            if (!double.TryParse(m, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Returns the first record of the given type in file order, or null; later records of the
        /// same type are never reached.
        /// </summary>
        private CustomParameterString GetString(int code)
        {
            for (int i = 0; i < strings.Count; i++)
            {
                if (strings[i].Type == code)
                {
                    return strings[i];
                }
            }

            return null;
        }

        

        #region read

        /// <summary>
        /// Walks the chain of symbol blocks starting at the header's offset; each block lists
        /// record offsets and the offset of the next block.
        /// </summary>
        private List<TBaseSym> ReadSymbols(Stream stream)
        {
            List<TBaseSym> symbols = new List<TBaseSym>();
            long res = stream.Seek(header.FirstSymBlk, SeekOrigin.Begin);

            // Stream.Seek returns the new position, so a next-block offset of 0 ends the loop, and
            // a header offset of 0 gives an empty list.
            while (res > 0)
            {
                TSymbolBlock tsb = new TSymbolBlock();
                tsb.Load(stream);

                for (int i = 0; i < tsb.FilePos.Length; i++)
                {
                    // Zero entries are empty slots in the block and are skipped.
                    if (tsb.FilePos[i] != 0)
                    {
                        // Seeking to each record moves the stream away from the block, which is
                        // why the next block is reached through NextBlock rather than by reading
                        // on.
                        stream.Seek(tsb.FilePos[i], SeekOrigin.Begin);
                        // Create returns null for record kinds it does not know; those are not
                        // added.
                        TBaseSym sym = TBaseSym.Create(stream);
                        if (sym != null)
                        {
                            symbols.Add(sym);
                        }
                    }
                }

                res = stream.Seek(tsb.NextBlock, SeekOrigin.Begin);

            }

            return symbols;
        }

        /// <summary>
        /// Walks the chain of object index blocks the same way: each block holds 256 entries and a
        /// link to the next, and a link of 0 stops the walk.
        /// </summary>
        private List<TElement> ReadObjects(Stream stream)
        {
            List<TElement> objects = new List<TElement>();

            long res = stream.Seek(header.FirstIdxBlk, SeekOrigin.Begin);
            while (res > 0)
            {
                TIndexBlock tir = new TIndexBlock();
                tir.Load(stream);

                for (int i = 0; i < tir.IndexArr.Length; i++)
                {
                    // An entry is loaded only with a nonzero position, length and symbol number
                    // and a status of exactly 1; every other entry, such as one with status 2, is
                    // skipped.
                    if (tir.IndexArr[i].Len != 0 && tir.IndexArr[i].Pos != 0
                        && tir.IndexArr[i].Sym != 0 && tir.IndexArr[i].Status == 1)
                    {
                        stream.Seek(tir.IndexArr[i].Pos, SeekOrigin.Begin);
                        TElement elm = new TElement();
                        elm.Load(stream);
                        objects.Add(elm);
                    }
                }

                res = stream.Seek(tir.NextBlock, SeekOrigin.Begin);
            }
            return objects;
        }

        /// <summary>
        /// Walks the string index chain, where the link to the next block is the block's FilePos
        /// field.
        /// </summary>
        private List<CustomParameterString> ReadStrings(Stream stream)
        {
            List<CustomParameterString> strings = new List<CustomParameterString>();

            long res = stream.Seek(header.FirstStIndexBlk, SeekOrigin.Begin);
            while (res > 0)
            {
                TStringIndexBlock tir = new TStringIndexBlock();
                tir.Load(stream);

                for (int i = 0; i < tir.Table.Length; i++)
                {
                    // Entries with zero position or length are empty slots; for each other entry
                    // CustomParameterString seeks to and reads its own text.
                    if (tir.Table[i].Pos != 0 && tir.Table[i].Len != 0)
                    {
                        CustomParameterString str = new CustomParameterString();
                        str.Load(stream, tir.Table[i]);
                        strings.Add(str);
                    }
                }

                res = stream.Seek(tir.FilePos, SeekOrigin.Begin);
            }

            return strings;
        }
        #endregion


        #region Create symbols

        /// <summary>
        /// Dispatches on the runtime record class to the matching builder, then copies the fields
        /// every kind shares. A null record or an unhandled class gives null.
        /// </summary>
        private MapSymbol CreateSymbol(TBaseSym symbol)
        {
            MapSymbol mSym = null;
            if (symbol == null)
            {
                return mSym;
            }
            if (symbol is TPointSym)
            {
                mSym = CreatePointSymbol(((TPointSym)symbol).Elts, substractStrokeWidth);
            }
            else if (symbol is TLineSym)
            {
                mSym = CreateLineSymbol((TLineSym)symbol);

            }
            else if (symbol is TAreaSym)
            {
                mSym = CreateAreaSymbol((TAreaSym)symbol);
            }
            else if (symbol is TRectSym)
            {
                mSym = CreateRectangleSymbol((TRectSym)symbol);
            }
            else if (symbol is TTextSym)
            {
                mSym = CreateTextSymbol((TTextSym)symbol);
            }
            else if (symbol is TLTextSym)
            {
                mSym = CreateLineTextSymbol((TLTextSym)symbol);
            }

            if (mSym != null)
            {
                // Status 2 marks the symbol hidden; any other status leaves IsHidden at its
                // default.
                if (symbol.Status == 2)
                {
                    mSym.IsHidden = true;
                }
                // Objects refer to symbols by this number through MapSymbolRef, so it carries the
                // raw Sym value.
                mSym.ID = symbol.Sym;
                mSym.Name = symbol.Description;
            }

            return mSym;
        }

        /// <summary>
        /// Builds the main stroke and dash settings in every case and adds each optional part only
        /// when the record says it is present: point symbols when their element arrays are
        /// non-empty, the double line when DblMode is nonzero, and pointed ends when bit 0x02 of
        /// LineEnds is set. All lengths pass through GetLength.
        /// </summary>
        private LineSymbol CreateLineSymbol(TLineSym symbol)
        {
            LineSymbol lineSym = new LineSymbol();
            //main stroke
            MapStroke mainStroke = new MapStroke();
            mainStroke.Thickness = GetLength(symbol.LineWidth);
            mainStroke.Color = new MapColorRef(symbol.LineColor);
            // The whole LineEnds flag word goes to FlagsToLineJoin; bit 0x02 is also tested
            // separately below for pointed ends.
            mainStroke.LineJoinStyle = FlagsToLineJoin(symbol.LineEnds);
            lineSym.MainStroke = mainStroke;

            //dash
            DashInfo dash = new DashInfo();
            dash.DashMainLength = GetLength(symbol.MainLength);
            dash.DashEndGap = GetLength(symbol.EndGap);
            dash.DashEndLength = GetLength(symbol.EndLength);
            dash.DashMainGap = GetLength(symbol.MainGap);
            dash.DashSecondaryGap = GetLength(symbol.SecGap);
            // The stored value is one less than the gap count used here: MinSym 0 gives MinNumGaps
            // 1.
            dash.MinNumGaps = symbol.MinSym + 1;
            lineSym.MainDashInfo = dash;

            // Primary symbol
            if (symbol.MainSymbol.Length > 0)
            {
                // The count and separation are set only together with the main symbol.
                lineSym.MainSymbol = CreatePointSymbol(symbol.MainSymbol, substractStrokeWidth);
                lineSym.NumMainSymbols = symbol.nPrimSym;
                lineSym.MainSymbolSeparation = GetLength(symbol.PrimSymDist);
            }

            // Corner symbol
            if (symbol.CornerSymbol.Length > 0)
            {
                lineSym.CornerSymbol = CreatePointSymbol(symbol.CornerSymbol, substractStrokeWidth);
            }

            // Start symbol
            if (symbol.StartSymbol.Length > 0)
            {
                lineSym.StartSymbol = CreatePointSymbol(symbol.StartSymbol, substractStrokeWidth);
            }
            // End symbol
            if (symbol.EndSymbol.Length > 0)
            {
                lineSym.EndSymbol = CreatePointSymbol(symbol.EndSymbol, substractStrokeWidth);
            }

            // double line
            if (symbol.DblMode != 0)
            {
                lineSym.DoubleMiddleWidth = GetLength(symbol.DblWidth);
                lineSym.DoubleDashGap = GetLength(symbol.DblGap);
                lineSym.DoubleDashLength = GetLength(symbol.DblLength);
                // DblMode 1 leaves both side lines solid, 2 dashes only the left one and 3 dashes
                // both; the middle width, dash gap and dash length above are set for any nonzero
                // mode.
                if (symbol.DblMode == 2 || symbol.DblMode == 3)
                {
                    lineSym.DoubleIsDashedLeft = true;
                }
                if (symbol.DblMode == 3)
                {
                    lineSym.DoubleIsDashedRight = true;
                }
                // Any nonzero DblFlags value turns on the fill between the two lines.
                if (symbol.DblFlags != 0)
                {
                    lineSym.DoubleFillColor = new MapColorRef(symbol.DblFillColor);
                }
                // A side line is added only for a positive width, so a zero or negative width
                // leaves that stroke unset.
                if (symbol.DblLeftWidth > 0)
                {
                    MapStroke dblStroke = new MapStroke();
                    dblStroke.Thickness = GetLength(symbol.DblLeftWidth);
                    dblStroke.Color = new MapColorRef(symbol.DblLeftColor);
                    lineSym.DoubleLeftStroke = dblStroke;
                }
                if (symbol.DblRightWidth > 0)
                {
                    MapStroke dblStroke = new MapStroke();
                    dblStroke.Thickness = GetLength(symbol.DblRightWidth);
                    dblStroke.Color = new MapColorRef(symbol.DblRightColor);
                    lineSym.DoubleRightStroke = dblStroke;
                }
            }

            // The start and end distances are copied only when pointed ends are on.
            if ((symbol.LineEnds & 0x02) == 0x02)
            {
                lineSym.HasPointedEnds = true;
                lineSym.PointedStartDistance = GetLength(symbol.DistFromStart);
                lineSym.PointedEndDistance = GetLength(symbol.DistToEnd);
            }

            return lineSym;
        }

        /// <summary>
        /// Combines up to four independent parts: a solid fill when FillOn, one or two hatch
        /// patterns chosen by HatchMode, and a tiled point pattern chosen by StructMode.
        /// </summary>
        private AreaSymbol CreateAreaSymbol(TAreaSym symbol)
        {
            AreaSymbol areaSym = new AreaSymbol();
            if (symbol.FillOn)
            {
                areaSym.FillColor = new MapColorRef(symbol.FillColor);
            }
            // HatchMode 1 gives one hatch and 2 gives two; both share width, spacing and color and
            // differ only in angle.
            if (symbol.HatchMode == 1 || symbol.HatchMode == 2)
            {
                MapHatchInfo hatch = new MapHatchInfo();
                hatch.StrokeThickness = GetLength(symbol.HatchLineWidth);
                hatch.HatchSpacing = GetLength(symbol.HatchDist);
                hatch.Color = new MapColorRef(symbol.HatchColor);
                // The stored angle minus 90 × 10 is scaled by -0.1: HatchAngle1 450 gives -0.1 ×
                // (450 − 900) = 45, and 0 gives 90.
                hatch.HatchAngle = (-0.1) * (symbol.HatchAngle1 - 90.0 * 10);
                areaSym.Hatching1 = hatch;
            }
            if (symbol.HatchMode == 2)
            {
                MapHatchInfo hatch = new MapHatchInfo();
                hatch.StrokeThickness = GetLength(symbol.HatchLineWidth);
                hatch.HatchSpacing = GetLength(symbol.HatchDist);
                hatch.Color = new MapColorRef(symbol.HatchColor);
                hatch.HatchAngle = (-0.1) * (symbol.HatchAngle2 - 90.0 * 10);
                areaSym.Hatching2 = hatch;
            }

            // A tile is made only when StructMode is 1 or 2 and the record has pattern elements;
            // mode 2 lays the tiles out as honeycomb, mode 1 as a plain grid.
            if (symbol.StructMode == 1 || symbol.StructMode == 2)
            {
                if (symbol.Elts.Length > 0)
                {
                    MapTileInfo tile = new MapTileInfo();
                    tile.TileSymbol = CreatePointSymbol(
                        symbol.Elts, substractStrokeWidth);
                    // Example: StructAngle 450 gives a rotation of -45.
                    tile.Rotation = (-0.1)*symbol.StructAngle;
                    tile.TileWidth = GetLength(symbol.StructWidth);
                    tile.TileHeight = GetLength(symbol.StructHeight);
                    if (symbol.StructMode == 2)
                    {
                        tile.TileMode = MapTileMode.Honeycomb;
                    }
                    else
                    {
                        tile.TileMode = MapTileMode.Normal;
                    }
                    areaSym.TileInfo = tile;
                }
            }

            return areaSym;
        }

        /// <summary>
        /// The single stored radius is used for both corner radii, so they are always equal.
        /// </summary>
        private RectangleSymbol CreateRectangleSymbol(TRectSym symbol)
        {
            RectangleSymbol rectSym = new RectangleSymbol();
            rectSym.StrokeThickness = GetLength(symbol.LineWidth);
            rectSym.StrokeColor = new MapColorRef(symbol.LineColor);
            rectSym.CornerRadiusX = GetLength(symbol.Radius);
            rectSym.CornerRadiusY = GetLength(symbol.Radius);

            return rectSym;
        }

        /// <summary>
        /// Maps font, color, alignment, weight, style, size, line spacing, tab columns, the line
        /// below and paragraph spacing into a WPF-based TextSymbol.
        /// </summary>
        private TextSymbol CreateTextSymbol(TTextSym symbol)
        {
            TextSymbol txtSym = new TextSymbol();
            txtSym.TextColor = new MapColorRef(symbol.FontColor);
            txtSym.FontFamily = new System.Windows.Media.FontFamily(symbol.FontName);
            txtSym.Style = System.Windows.FontStyles.Normal;
            txtSym.Weight = System.Windows.FontWeights.Normal;
            txtSym.Alignment = System.Windows.TextAlignment.Left;
            // Alignment 1 centers, 2 aligns right, and 0 or any other value stays left.
            if (symbol.Alignment == 1)
            {
                txtSym.Alignment = System.Windows.TextAlignment.Center;
            }
            else if (symbol.Alignment == 2)
            {
                txtSym.Alignment = System.Windows.TextAlignment.Right;
            }

            // Only a weight of exactly 700 becomes bold; every other weight stays normal.
            if (symbol.Weight == 700)
            {
                txtSym.Weight = System.Windows.FontWeights.Bold;
            }
            if (symbol.Italic)
            {
                txtSym.Style = System.Windows.FontStyles.Italic;
            }

            // FontSize is divided by 10 to points, then converted at 96 pixels per 72 points: 100
            // gives 10 pt and 10 × 96 / 72 ≈ 13.33.
            double fontSizeinPoint = (double)symbol.FontSize / 10;
            double fontSize = (fontSizeinPoint * 96) / 72;
            txtSym.FontSize = fontSize;
            // LineSpace is a percentage of the font size: 120 with a size of 13.33 gives a line
            // height of 16.
            txtSym.LineHeight = symbol.LineSpace * fontSize / 100;

            // Tab stops are cumulative positions, turned into column widths by subtracting the
            // running total: stops that GetLength turns into 10, 25 and 40 give widths 10, 15 and
            // 15.
            if (symbol.Tabs.Length > 0)
            {
                List<double> colWidth = new List<double>();
                double w = 0f;
                for (int i = 0; i < symbol.Tabs.Length; i++)
                {
                    double newWidth = GetLength(symbol.Tabs[i]) - w;
                    colWidth.Add(newWidth);
                    w = w + newWidth;
                }
                txtSym.ColumnWidths = colWidth;
            }

            // The line below is set only when LBOn is nonzero.
            if (symbol.LBOn != 0)
            {
                txtSym.LineBelowColor = new MapColorRef(symbol.LBColor);
                txtSym.LineBelowWidth = GetLength(symbol.LBWidth);
                txtSym.LineBelowOffset = GetLength(symbol.LBDist);
            }

            txtSym.ParagraphSpace = GetLength(symbol.ParaSpace);

            return txtSym;
        }

        /// <summary>
        /// Uses the same font, weight, style and size mapping as CreateTextSymbol, adds alignment 3
        /// as Justify, and copies CharSpace as stored without GetLength.
        /// </summary>
        private LineTextSymbol CreateLineTextSymbol(TLTextSym symbol)
        {
            LineTextSymbol ltxtSym = new LineTextSymbol();
            ltxtSym.TextColor = new MapColorRef(symbol.FontColor);
            ltxtSym.FontFamily = new System.Windows.Media.FontFamily(symbol.FontName);
            ltxtSym.Style = System.Windows.FontStyles.Normal;
            ltxtSym.Weight = System.Windows.FontWeights.Normal;
            ltxtSym.Alignment = System.Windows.TextAlignment.Left;
            if (symbol.Alignment == 1)
            {
                ltxtSym.Alignment = System.Windows.TextAlignment.Center;
            }
            else if (symbol.Alignment == 2)
            {
                ltxtSym.Alignment = System.Windows.TextAlignment.Right;
            }
            else if (symbol.Alignment == 3)
            {
                ltxtSym.Alignment = System.Windows.TextAlignment.Justify;
            }
            if (symbol.Weight == 700)
            {
                ltxtSym.Weight = System.Windows.FontWeights.Bold;
            }
            if (symbol.Italic)
            {
                ltxtSym.Style = System.Windows.FontStyles.Italic;
            }

            double fontSizeinPoint = (double)symbol.FontSize / 10;
            double fontSize  = (fontSizeinPoint* 96)/ 72;
            ltxtSym.FontSize = fontSize;

            ltxtSym.CharacterSpace = symbol.CharSpace;

            return ltxtSym;
        }

        #endregion

        #region Create objects

        /// <summary>
        /// Linear search by symbol number, first match wins; null means the object refers to a
        /// symbol that was not loaded. It runs once per object, so conversion cost grows with
        /// objects times symbols.
        /// </summary>
        private TBaseSym GetSymbolByNum(int symbolNum)
        {
            for (int i = 0; i < symbols.Count; i++)
            {
                if (symbols[i].Sym == symbolNum)
                {
                    return symbols[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses the object class from the class of the symbol the element uses, not from the
        /// element's own type byte, and builds geometry from its coordinate list through the
        /// base-class converters. Every object produced gets a reference to its symbol number.
        /// </summary>
        private MapObject CreateObject(TElement element)
        {
            // With no coordinates there is no position or geometry to build, so the element is
            // dropped.
            if (element.Poly.Length <= 0)
            {
                return null;
            }
            TBaseSym symbol = GetSymbolByNum(element.Sym);
            if (symbol == null)
            {
                return null;
            }

            
            MapSymbolRef ms = new MapSymbolRef();
            ms.MapSymbolID = element.Sym;
            MapObject mapObj = null;
            
            if (symbol is TPointSym)
            {
                PointObject po = new PointObject();
                po.Position = ConvertToPoint(element.Poly[0]);
                // Ang is scaled by -0.1, so a stored 900 becomes a rotation of -90.
                po.Rotation = -(double)element.Ang * 0.1;
                mapObj = po;
            }
            else if (symbol is TLineSym)
            {
                LineObject lo = new LineObject();
                lo.Data = ConvertToMapPathFigure(element.Poly);
                mapObj = lo;
            }
            else if (symbol is TAreaSym)
            {
                AreaObject ao = new AreaObject();
                ao.Data = ConvertToMapAreaGeometry(element.Poly);
                ao.FillRotation = (-0.1)*element.Ang;
                mapObj = ao;
            }
            else if (symbol is TRectSym)
            {
                RectangleObject ro = new RectangleObject();
                System.Windows.Rect rect = ConvertToRect(element.Poly);
               
                // An empty rectangle from the converter drops the whole object instead of
                // producing a zero-area shape.
                if (rect.IsEmpty)
                {
                    return null;
                }
                ro.Data = rect;
                mapObj = ro;
            }
            else if (symbol is TTextSym)
            {
                TextObject to = new TextObject();
                // Four coordinates are treated as a layout box; any other count uses the first
                // point as the corner of a zero-size box.
                if (element.Poly.Length == 4)
                {
                    System.Windows.Rect rect = ConvertToRect(element.Poly);

                    if (rect.IsEmpty)
                    {
                        return null;
                    }
                    to.LayoutRect = rect;
                }
                else
                {
                    to.LayoutRect = new System.Windows.Rect(ConvertToPoint(element.Poly[0]),new System.Windows.Size(0,0));
                }

                

                // ExtraString stays null when the element has no text.
                to.Text = element.ExtraString;
                to.Rotation = -(double)element.Ang * 0.1;
                mapObj = to;
            }
            else if (symbol is TLTextSym)
            {
                LineTextObject lto = new LineTextObject();
                lto.Text = element.ExtraString;
                lto.Data = ConvertToMapPathFigure(element.Poly);
                mapObj = lto;
            }

            if (mapObj != null)
            {
                mapObj.TargetSymbol = ms;
            }

            return mapObj;
        }

        #endregion

        #region Structs

        /// <summary>
        /// Fixed header at the start of the file; this reader uses only the mark, version,
        /// subversion and the three block offsets.
        /// </summary>
        private class TFileHeader
        {
            public short OCADMark;
            public Byte FileType;
            public Byte FileStatus;
            public short Version;
            public short Subversion;
            public int FirstSymBlk; //pos of first symbol block
            public int FirstIdxBlk; //pos of first objects index block
            public int Res0;
            public int Res1;
            public int Res2;
            public int InfoSize;
            public int FirstStIndexBlk;
            public int FileNamePos;
            public int FileNameSize;
            public int Res4;

            /// <summary>
            /// Reads from the current stream position and stops right after the mark or the version
            /// if its check fails, leaving later fields at their defaults. The mark must equal
            /// 0x0CAD and only versions 9 and 10 pass.
            /// </summary>
            public bool Load(Stream stream)
            {
                BinaryReader sr = new BinaryReader(stream);
                OCADMark = sr.ReadInt16();
                if (OCADMark != 0x0CAD)
                {
                    return false;
                }
                FileType = sr.ReadByte();
                FileStatus = sr.ReadByte();
                Version = sr.ReadInt16();
                if (Version!= 9 && Version!= 10)
                {
                    return false;
                }
                Subversion = sr.ReadInt16();
                FirstSymBlk = sr.ReadInt32();
                FirstIdxBlk = sr.ReadInt32();
                Res0 = sr.ReadInt32();
                Res1 = sr.ReadInt32();
                Res2 = sr.ReadInt32();
                InfoSize = sr.ReadInt32();
                FirstStIndexBlk = sr.ReadInt32();
                FileNamePos = sr.ReadInt32();
                FileNameSize = sr.ReadInt32();
                Res4 = sr.ReadInt32();

                return true;
            }
        }

        /// <summary>
        /// Fields shared by every symbol record, read in this exact order; each subclass's Load
        /// calls base.Load first and reads its own fields from where this left off, so field order
        /// and sizes must match the file layout byte for byte.
        /// </summary>
        private abstract class TBaseSym
        {
            public int Size;
            public int Sym;
            public byte Otp;
            public byte Flags;
            public bool Selected;
            public byte Status;
            public byte DrawingTool;
            public byte CsMode;
            public byte CsObjType;
            public byte CsCdFlags;
            public int Extent;
            public int FilePos;
            public Int16 Group;
            public Int16 nColors;
            public Int16[] Colors = new short[14];
            public string Description;
            public byte[] IconBits = new byte[484];

            /// <summary>
            /// Peeks the kind byte at offset 8 of the record, where Otp lands after the two 4-byte
            /// fields Size and Sym, then rewinds so the chosen subclass reads the whole record from
            /// its start.
            /// </summary>
            public static TBaseSym Create(Stream stream)
            {
                TBaseSym tSym;

                // get byte 9
                long curPos = stream.Position;
                stream.Seek(8, SeekOrigin.Current);
                BinaryReader reader = new BinaryReader(stream);
                byte symType = reader.ReadByte();
                stream.Seek(curPos, SeekOrigin.Begin);

                // 1 point, 2 line, 3 area, 4 text, 6 line text and 7 rectangle; any other value,
                // including 5, returns null with the stream back at the record start.
                switch (symType)
                {
                    case 1:
                        {
                            tSym = new TPointSym();
                            break;
                        }
                    case 2:
                        {
                            tSym = new TLineSym();
                            break;
                        }
                    case 3:
                        {
                            tSym = new TAreaSym();
                            break;
                        }
                    case 4:
                        {
                            tSym = new TTextSym();
                            break;
                        }
                    case 6:
                        {
                            tSym = new TLTextSym();
                            break;
                        }
                    case 7:
                        {
                            tSym = new TRectSym();
                            break;
                        }
                    default:
                        {
                            return null;
                        }
                }
                tSym.Load(stream);
                return tSym;
            }

            public virtual bool Load(Stream stream)
            {
                BinaryReader sr = new BinaryReader(stream);

                Size = sr.ReadInt32();
                Sym = sr.ReadInt32();
                Otp = sr.ReadByte();
                Flags = sr.ReadByte();

                Selected = sr.ReadBoolean();
            
                Status = sr.ReadByte();
                DrawingTool = sr.ReadByte();
                CsMode = sr.ReadByte();
                CsObjType = sr.ReadByte();
                CsCdFlags = sr.ReadByte();
                Extent = sr.ReadInt32();
                FilePos = sr.ReadInt32();
                Group = sr.ReadInt16();

                nColors = sr.ReadInt16();
                // All 14 color slots are read whatever nColors says, keeping the following fields
                // in place.
                for (int i = 0; i < Colors.Length; i++)
                {
                    Colors[i] = sr.ReadInt16();
                }
                // The description fills 32 bytes: the first byte is the length and the ASCII text
                // follows; all 32 bytes are consumed even when the text is shorter.
                byte[] descarr = sr.ReadBytes(32);
                
                string description = Encoding.ASCII.GetString(descarr, 1, descarr[0]);
                Description = description;
                // IconBits is replaced by the 484 bytes read here, which leaves the stream at the
                // first subclass field.
                IconBits = sr.ReadBytes(484);

                return true;
            }
        }

        private class TPointSym : TBaseSym
        {
            public Int16 DataSize;
            public Int16 Reserved;
            public OcadBaseFileReader.TSymElt[] Elts;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader sr = new BinaryReader(stream);
                DataSize = sr.ReadInt16();
                Reserved = sr.ReadInt16();
                int size = 0;

                List<OcadBaseFileReader.TSymElt> ts = new List<OcadBaseFileReader.TSymElt>();
                // Elements are read until the running total of stnPoly + 2 per element reaches
                // DataSize: with DataSize 10 and elements whose stnPoly are 3 and 5, the total
                // goes 5 then 12 and two elements are read. A DataSize of 0 or less reads none.
                while (size < DataSize)
                {
                    TSymElt ts1 = new TSymElt();
                    ts1.Load(stream);
                    ts.Add(ts1);
                    size += ts1.stnPoly + 2;
                }
                Elts = ts.ToArray();
                return true;
            }

        }

        /// <summary>
        /// Line symbol record: scalar settings first, then five element lists whose sizes are given
        /// by PrimDSize, SecDSize, CornerDSize, StartDSize and EndDSize.
        /// </summary>
        private class TLineSym : TBaseSym
        {
            public Int16 LineColor;
            public Int16 LineWidth;
            public ushort LineEnds;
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
            public ushort DblMode;
            public ushort DblFlags;
            public Int16 DblFillColor;
            public Int16 DblLeftColor;
            public Int16 DblRightColor;
            public Int16 DblWidth;
            public Int16 DblLeftWidth;
            public Int16 DblRightWidth;
            public Int16 DblLength;
            public Int16 DblGap;
            public Int16[] DblRes = new Int16[3];
            public ushort DecMode;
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
            public OcadBaseFileReader.TSymElt[] MainSymbol;
            public OcadBaseFileReader.TSymElt[] SecondarySymbol;
            public OcadBaseFileReader.TSymElt[] CornerSymbol;
            public OcadBaseFileReader.TSymElt[] StartSymbol;
            public OcadBaseFileReader.TSymElt[] EndSymbol;
            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader sr = new BinaryReader(stream);
                LineColor = sr.ReadInt16();
                LineWidth = sr.ReadInt16();
                LineEnds = sr.ReadUInt16();
                DistFromStart = sr.ReadInt16();
                DistToEnd = sr.ReadInt16();
                MainLength = sr.ReadInt16();
                EndLength = sr.ReadInt16();
                MainGap = sr.ReadInt16();
                SecGap = sr.ReadInt16();
                EndGap = sr.ReadInt16();
                MinSym = sr.ReadInt16();
                nPrimSym = sr.ReadInt16();
                PrimSymDist = sr.ReadInt16();
                DblMode = sr.ReadUInt16();
                DblFlags = sr.ReadUInt16();
                DblFillColor = sr.ReadInt16();
                DblLeftColor = sr.ReadInt16();
                DblRightColor = sr.ReadInt16();
                DblWidth = sr.ReadInt16();
                DblLeftWidth = sr.ReadInt16();
                DblRightWidth = sr.ReadInt16();
                DblLength = sr.ReadInt16();
                DblGap = sr.ReadInt16();
                for (int i = 0; i < DblRes.Length; i++)
                {
                    DblRes[i] = sr.ReadInt16();
                }
                DecMode = sr.ReadUInt16();
                DecLast = sr.ReadInt16();
                DecRes = sr.ReadInt16();
                FrColor = sr.ReadInt16();
                FrWidth = sr.ReadInt16();
                FrStyle = sr.ReadInt16();
                PrimDSize = sr.ReadInt16();
                SecDSize = sr.ReadInt16();
                CornerDSize = sr.ReadInt16();
                StartDSize = sr.ReadInt16();
                EndDSize = sr.ReadInt16();
                Reserved = sr.ReadInt16();

                int size;

                // Each list uses the same stnPoly + 2 total as TPointSym; the five loops must run
                // in this order because each list starts where the previous one stopped.
                List<OcadBaseFileReader.TSymElt> ts = new List<OcadBaseFileReader.TSymElt>();
                size = 0;
                while (size < PrimDSize)
                {
                    TSymElt ts1 = new TSymElt();
                    ts1.Load(stream);
                    ts.Add(ts1);
                    size += ts1.stnPoly + 2;
                }
                MainSymbol = ts.ToArray();
                
                ts = new List<OcadBaseFileReader.TSymElt>();
                size = 0;
                while (size < SecDSize)
                {
                    TSymElt ts1 = new TSymElt();
                    ts1.Load(stream);
                    ts.Add(ts1);
                    size += ts1.stnPoly + 2;
                }
                SecondarySymbol = ts.ToArray();

                ts = new List<OcadBaseFileReader.TSymElt>();
                size = 0;
                while (size < CornerDSize)
                {
                    TSymElt ts1 = new TSymElt();
                    ts1.Load(stream);
                    ts.Add(ts1);
                    size += ts1.stnPoly + 2;
                }
                CornerSymbol = ts.ToArray();
                
                ts = new List<OcadBaseFileReader.TSymElt>();
                size = 0;
                while (size < StartDSize)
                {
                    TSymElt ts1 = new TSymElt();
                    ts1.Load(stream);
                    ts.Add(ts1);
                    size += ts1.stnPoly + 2;
                }
                StartSymbol = ts.ToArray();
                
                ts = new List<OcadBaseFileReader.TSymElt>();
                size = 0;
                while (size < EndDSize)
                {
                    TSymElt ts1 = new TSymElt();
                    ts1.Load(stream);
                    ts.Add(ts1);
                    size += ts1.stnPoly + 2;
                }
                EndSymbol = ts.ToArray();
                return true;
            }

        }

        /// <summary>
        /// Area symbol record; its trailing element list, sized by DataSize with the same stnPoly +
        /// 2 total, becomes the tile pattern in CreateAreaSymbol.
        /// </summary>
        private class TAreaSym : TBaseSym
        {
            public int BorderSym;
            public Int16 FillColor;
            public Int16 HatchMode;
            public Int16 HatchColor;
            public Int16 HatchLineWidth;
            public Int16 HatchDist;
            public Int16 HatchAngle1;
            public Int16 HatchAngle2;
            public bool FillOn;
            public bool BorderOn;
            public Int16 StructMode;
            public Int16 StructWidth;
            public Int16 StructHeight;
            public Int16 StructAngle;
            public Int16 Res;
            public Int16 DataSize;
            public OcadBaseFileReader.TSymElt[] Elts;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader sr = new BinaryReader(stream);
                 BorderSym = sr.ReadInt32();
                        FillColor = sr.ReadInt16();
                        HatchMode = sr.ReadInt16();
                        HatchColor = sr.ReadInt16();
                        HatchLineWidth = sr.ReadInt16();
                        HatchDist = sr.ReadInt16();
                        HatchAngle1 = sr.ReadInt16();
                        HatchAngle2 = sr.ReadInt16();
                        FillOn = sr.ReadBoolean();
                    BorderOn = sr.ReadBoolean();
                        StructMode = sr.ReadInt16();
                        StructWidth = sr.ReadInt16();
                        StructHeight = sr.ReadInt16();
                        StructAngle = sr.ReadInt16();
                        Res = sr.ReadInt16();
                        DataSize = sr.ReadInt16();

                        int size = 0;
                        List<OcadBaseFileReader.TSymElt> ts = new List<OcadBaseFileReader.TSymElt>();
                        while (size < DataSize)
                        {
                            TSymElt ts1 = new TSymElt();
                            ts1.Load(stream);
                            ts.Add(ts1);
                            size += ts1.stnPoly + 2;
                        }
                        Elts = ts.ToArray();
                return true;
            }
        }

        private class TTextSym : TBaseSym
        {
            public string FontName;
            public Int16 FontColor;
            public Int16 FontSize;
            public Int16 Weight;
            public bool Italic;
            public byte CharSet;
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
            public byte FrMode;
            public byte FrLineStyle;
            public string Res2;
            public Int16 FrLeft;
            public Int16 FrBottom;
            public Int16 FrRight;
            public Int16 FrTop;
            public Int16 FrColor;
            public Int16 FrSize;
            public Int16 FrWeight;
            public ushort FrItalic;
            public Int16 FrOfX;
            public Int16 FrOfY;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader sr = new BinaryReader(stream);

                // The font name is a length-prefixed ASCII string in a fixed 32-byte field.
                byte[] descarr = sr.ReadBytes(32);
                string fontname = Encoding.ASCII.GetString(descarr, 1, descarr[0]);
                FontName = fontname;
                FontColor = sr.ReadInt16();
                FontSize = sr.ReadInt16();
                Weight = sr.ReadInt16();
                Italic = sr.ReadBoolean();
                CharSet = sr.ReadByte();
                CharSpace = sr.ReadInt16();
                WordSpace = sr.ReadInt16();
                Alignment = sr.ReadInt16();
                LineSpace = sr.ReadInt16();
                ParaSpace = sr.ReadInt16();
                IndentFirst = sr.ReadInt16();
                IndentOther = sr.ReadInt16();
                nTabs = sr.ReadInt16();

                // Tab stops sit in a fixed table of 32 four-byte slots: the first nTabs values are
                // kept and the rest are read and discarded so the following fields start at the
                // right offset. With nTabs 3, three values are kept and 29 skipped.
                Tabs = new int[nTabs];
                int i = 0;
                for (; i < Tabs.Length; i++)
                {
                    Tabs[i] = sr.ReadInt32();
                }
                for (; i < 32; i++)
                {
                    sr.ReadInt32();
                }

                LBOn = sr.ReadInt16();
                LBColor = sr.ReadInt16();
                LBWidth = sr.ReadInt16();
                LBDist = sr.ReadInt16();
                Res4 = sr.ReadInt16();
                FrMode = sr.ReadByte();
                FrLineStyle = sr.ReadByte();
                // These 24 bytes are consumed only to keep the layout aligned; Res2 is set to an
                // empty string rather than decoded.
                descarr = sr.ReadBytes(24);
                Res2 = "";
                FrLeft = sr.ReadInt16();
                FrBottom = sr.ReadInt16();
                FrRight = sr.ReadInt16();
                FrTop = sr.ReadInt16();
                FrColor = sr.ReadInt16();
                FrSize = sr.ReadInt16();
                FrWeight = sr.ReadInt16();
                FrItalic = sr.ReadUInt16();
                FrOfX = sr.ReadInt16();
                FrOfY = sr.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Rectangle symbol record; CreateRectangleSymbol uses LineColor, LineWidth and Radius, and
        /// the remaining fields are read to keep the layout.
        /// </summary>
        private class TRectSym : TBaseSym
        {
            public Int16 LineColor;
            public Int16 LineWidth;
            public Int16 Radius;
            public ushort GridFlags;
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
                BinaryReader sr = new BinaryReader(stream);
                LineColor = sr.ReadInt16();
                LineWidth = sr.ReadInt16();
                Radius = sr.ReadInt16();
                GridFlags = sr.ReadUInt16();
                CellWidth = sr.ReadInt16();
                CellHeight = sr.ReadInt16();
                ResGridLineColor= sr.ReadInt16();
                ResGridLineWidth= sr.ReadInt16();
                UnnumCells= sr.ReadInt16();
                // UnnumText is a length-prefixed ASCII string in a 4-byte field, so at most three
                // characters fit.
                byte[] descarr = sr.ReadBytes(4);
                string unnumText = Encoding.ASCII.GetString(descarr, 1, descarr[0]);
                UnnumText = unnumText;
                GridRes2 = sr.ReadInt16();
                descarr = sr.ReadBytes(32);
                string fontname = Encoding.ASCII.GetString(descarr, 1, descarr[0]);
                ResFontName = fontname;
                ResFontColor = sr.ReadInt16();
                ResFontSize = sr.ReadInt16();
                ResWeight= sr.ReadInt16();
                ResItalic= sr.ReadInt16();
                ResOfsX= sr.ReadInt16();
                ResOfsY= sr.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Line text symbol record holding two 32-byte length-prefixed ASCII strings, the font name
        /// and FrName.
        /// </summary>
        private class TLTextSym : TBaseSym
        {
            public string FontName;
            public Int16 FontColor;
            public Int16 FontSize;
            public Int16 Weight;
            public bool Italic;
            public byte  CharSet;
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
                BinaryReader sr = new BinaryReader(stream);
                        byte[] descarr = sr.ReadBytes(32);

                        string fontname = Encoding.ASCII.GetString(descarr, 1, descarr[0]);
                        FontName = fontname;
                        FontColor = sr.ReadInt16();
                        FontSize = sr.ReadInt16();
                        Weight = sr.ReadInt16();
                        Italic = sr.ReadBoolean();
                        CharSet = sr.ReadByte();
                        CharSpace = sr.ReadInt16();
                        WordSpace = sr.ReadInt16();
                        Alignment = sr.ReadInt16();
                        FrMode = sr.ReadInt16();
                        descarr = sr.ReadBytes(32);
                        string frname = Encoding.ASCII.GetString(descarr, 1, descarr[0]);
                        FrName = frname;
                        FrColor = sr.ReadInt16();
                        FrSize = sr.ReadInt16();
                        FrWeight = sr.ReadInt16();
                        FrItalic = sr.ReadInt16();
                        FrOfX = sr.ReadInt16();
                        FrOfY = sr.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// One link of the object index chain: the offset of the next block followed by exactly 256
        /// entries, all of them read even when empty.
        /// </summary>
        private class TIndexBlock
        {
            public int NextBlock;
            public TIndex[] IndexArr = new TIndex[256];

            public bool Load(Stream stream)
            {
                BinaryReader sr = new BinaryReader(stream);
                // ReadObjects seeks to this offset only after handling all 256 entries.
                NextBlock = sr.ReadInt32();

                for (int i = 0; i < IndexArr.Length; i++)
                {
                    TIndex ind = new TIndex();
                    ind.Load(stream);
                    IndexArr[i] = ind;
                }
                return true;
            }
        }

        /// <summary>
        /// Index entry for one object: a bounding box as two coordinates, the position and length
        /// of the object record, its symbol number and status bytes that ReadObjects checks before
        /// loading.
        /// </summary>
        private class TIndex
        {
            public OcadBaseFileReader.TCord LowerLeft;
            public OcadBaseFileReader.TCord UpperRight;
            public int Pos;
            public int Len;
            public int Sym;
            public byte ObjType;
            public byte Res1;
            public byte Status;
            public byte ViewType;
            public Int16 Color;
            public Int16 Res2;
            public Int16 ImpLayer;
            public Int16 Res3;
            public bool Load(Stream stream)
            {
                // TCord reads itself from the shared stream, so this reader's later reads continue
                // after both coordinates.
                BinaryReader sr = new BinaryReader(stream);
                OcadBaseFileReader.TCord ldc = new OcadBaseFileReader.TCord();
                ldc.Load(stream);
                LowerLeft = ldc;
                ldc = new OcadBaseFileReader.TCord();
                ldc.Load(stream);
                UpperRight = ldc;
                Pos = sr.ReadInt32();
                Len = sr.ReadInt32();
                Sym = sr.ReadInt32();
                ObjType = sr.ReadByte();
                Res1 = sr.ReadByte();
                Status = sr.ReadByte();
                ViewType = sr.ReadByte();
                Color = sr.ReadInt16();
                Res2 = sr.ReadInt16();
                ImpLayer = sr.ReadInt16();
                Res3 = sr.ReadInt16();
                return true;
            }
        }

        /// <summary>
        /// Object record: fixed fields, nItem coordinates and an optional text of nText groups of
        /// four characters. CreateObject uses Sym, Ang, Poly and ExtraString.
        /// </summary>
        private class TElement
        {
            public int Sym;
            public byte Otp;
            public byte Res0;
            public Int16 Ang;
            public int nItem;
            public Int16 nText;
            public Int16 Res1;
            public int Col;
            public Int16 LineWidth;
            public Int16 DiamFlags;
            public double Res2;
            public double Res3;
            public OcadBaseFileReader.TCord[] Poly;
            public string ExtraString;
            public bool Load(Stream stream)
            {   
                // Encoding.Unicode makes ReadChars decode UTF-16, two bytes per character.
                BinaryReader sr = new BinaryReader(stream, Encoding.Unicode);
                Sym = sr.ReadInt32();
                Otp = sr.ReadByte();
                Res0 = sr.ReadByte();
                Ang = sr.ReadInt16();
                nItem = sr.ReadInt32();
                nText = sr.ReadInt16();
                Res1 = sr.ReadInt16();
                Col = sr.ReadInt32();
                LineWidth = sr.ReadInt16();
                DiamFlags = sr.ReadInt16();
                Res2 = sr.ReadDouble();
                Res3 = sr.ReadDouble();
                
                // Poly gets exactly nItem entries, read one TCord at a time from the current
                // position.
                Poly = new OcadBaseFileReader.TCord[nItem];
                for (int i = 0; i < nItem; i++)
                {
                    TCord cord = new TCord();
                    cord.Load(stream);
                    Poly[i] = cord;
                }
                if (nText > 0)
                {
                    // 4 × nText characters are read and the text is cut at the first NUL: with
                    // nText 2 and "Lake" followed by NULs, 8 characters are read and ExtraString
                    // is "Lake". Without a NUL all characters are kept.
                    char[] charArr = sr.ReadChars(4 * nText);
                    int firstNull = charArr.Length;
                    for (int i = 0; i < charArr.Length; i++)
                    { if (charArr[i] == 0x00000000) { 
                        firstNull = i; 
                        break; } }
                    ExtraString = new string(charArr,0,firstNull);
                }
                return true;
            }
        }

        /// <summary>
        /// One link of the string index chain; FilePos is the offset of the next block, 0 ends the
        /// chain, and exactly 256 entries follow it.
        /// </summary>
        private class TStringIndexBlock
        {
            public int FilePos;
            public TStringIndex[] Table = new TStringIndex[256];

            public bool Load(Stream stream)
            {
                BinaryReader sr = new BinaryReader(stream);
                FilePos = sr.ReadInt32();

                for (int i = 0; i < Table.Length; i++)
                {
                    TStringIndex ind = new TStringIndex();
                    ind.Load(stream);
                    Table[i] = ind;
                }
                return true;
            }

        }

        /// <summary>
        /// Locates one parameter string: its position and length in the file, and the record type
        /// that GetColors and GetScale filter on.
        /// </summary>
        private class TStringIndex
        {
            public int Pos;
            public int Len;
            public int RecType;
            public int ObjIndex;
            public bool Load(Stream stream)
            {
                BinaryReader sr = new BinaryReader(stream);
                Pos = sr.ReadInt32();
                Len = sr.ReadInt32();
                RecType = sr.ReadInt32();
                ObjIndex = sr.ReadInt32();
                return true;
            }
        }

        /// <summary>
        /// Tab-separated parameter string: the first field is a free value and each later field is
        /// a one-character key followed by its value.
        /// </summary>
        class CustomParameterString
        {
            private string rawString;

            private int type;
            public int Type
            {
                get { return type; }
            }
            private string firstField;
            public string FirstField
            {
                get { return firstField; }
            }
            private List<KeyValuePair<string, string>> parameters;

            /// <summary>
            /// An entry with zero length or position gives an empty raw string with type 0 and no
            /// parsed parameters; ReadStrings never passes such entries.
            /// </summary>
            public bool Load(Stream stream, TStringIndex tStringIndex)
            {
                //seek
                if (tStringIndex.Len == 0 || tStringIndex.Pos == 0)
                {
                    rawString = "";
                    return true;
                }
                stream.Seek(tStringIndex.Pos, SeekOrigin.Begin);
                string str = "";
                // Reads up to Len characters from the seek position and cuts the text at the first
                // NUL, as TElement does for object text.
                StreamReader sr = new StreamReader(stream);
                char[] charbuf = new char[tStringIndex.Len];
                sr.Read(charbuf, 0, tStringIndex.Len);
                int firstNull = charbuf.Length;
                for (int i = 0; i < charbuf.Length; i++)
                {
                    if (charbuf[i] == 0x00000000)
                    {
                        firstNull = i;
                        break;
                    }
                }
                str = new string(charbuf, 0, firstNull);


                rawString = str;
                type = tStringIndex.RecType;


                parameters = new List<KeyValuePair<string, string>>();
                // Example: "Green\tn5\tc100\tt" gives FirstField "Green" and keys n → "5" and c →
                // "100"; the lone "t" has fewer than 2 characters and is dropped.
                string[] sarr = rawString.Split(new char[] { '\t' });
                if (sarr.Length == 0)
                {
                    return true;
                }
                firstField = sarr[0];
                for (int i = 1; i < sarr.Length; i++)
                {
                    if (sarr[i].Length >= 2)
                    {
                        KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(sarr[i].Substring(0, 1), sarr[i].Substring(1));
                        parameters.Add(kvp);
                    }
                }
                return true;
            }


            /// <summary>
            /// Returns the value of the first parameter with this key, or null when no field has
            /// it; keys compare case-sensitively as single-character strings.
            /// </summary>
            public string this[string key]
            {
                get
                {
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        KeyValuePair<string, string> kvp = parameters[i];
                        if (kvp.Key == key)
                        {
                            return parameters[i].Value;
                        }
                    }

                    return null;

                }
            }
        }

        /// <summary>
        /// Turns a type 9 parameter string into a color number and a WPF color computed from its c,
        /// m, y, k and t parameters.
        /// </summary>
        private class CustomColor
        {
            public CustomColor()
            {
                this.isTransparent = false;
            }

            private Int16 num;
            public Int16 Num {
                get { return this.num; }
            }

            private System.Windows.Media.Color color;
            public System.Windows.Media.Color Color {
                get { return this.color; }
            
            }

            /// <summary>
            /// Ink and transparency percentages as read from the string; any that are absent stay
            /// 0.
            /// </summary>
            private double c;
            private double m;
            private double y;
            private double k;
            private double t;
            private bool isTransparent;

            /// <summary>
            /// Refuses records of any type other than 9. Every parameter is optional and keeps its
            /// default when absent; n is parsed as a 16-bit integer and the rest as
            /// invariant-culture doubles.
            /// </summary>
            public bool Load(CustomParameterString str)
            {
                if (str.Type != 9)
                {
                    return false;
                }

                string str1 = str["n"];
                if (str1 != null)
                {
                    num = System.Convert.ToInt16(str1);
                }

                str1 = str["c"];
                double param;
                if (str1 != null)
                {
                    param = System.Convert.ToDouble(str1, CultureInfo.InvariantCulture);
                    c = param;
                }

                str1 = str["m"];
                if (str1 != null)
                {
                    param = System.Convert.ToDouble(str1, CultureInfo.InvariantCulture);
                    m = param;
                }

                str1 = str["y"];
                if (str1 != null)
                {
                    param = System.Convert.ToDouble(str1, CultureInfo.InvariantCulture);
                    y = param;
                }

                str1 = str["k"];
                if (str1 != null)
                {
                    param = System.Convert.ToDouble(str1, CultureInfo.InvariantCulture);
                    k = param;
                }

                str1 = str["t"];
                if (str1 != null)
                {
                    param = System.Convert.ToDouble(str1, CultureInfo.InvariantCulture);
                    t = param;
                    // A t parameter marks the color transparent; GetColor applies it only when the
                    // value is below 100.
                    this.isTransparent = true;
                }

                this.color = GetColor();
                return true;
            }

            /// <summary>
            /// Converts CMYK percentages to RGB: each channel is 255 × (1 − (ink × (1 − k) + k))
            /// with ink and k as fractions. Example: c 100, m 0, y 0, k 0 gives red 0, green 255,
            /// blue 255, and k 100 gives black whatever the inks.
            /// </summary>
            private System.Windows.Media.Color GetColor()
            {
                System.Windows.Media.Color ret;

                byte alpha;
                double _alpha;
                byte red, green, blue;
                double _r, _g, _b;
                double _cscale = this.c / 100;
                double _mscale = this.m / 100;
                double _yscale = this.y / 100;
                double _kscale = this.k / 100;
                _alpha = this.t / 100;
                _r = _cscale * (1.0 - _kscale) + _kscale;
                _g = _mscale * (1.0 - _kscale) + _kscale;
                _b = _yscale * (1.0 - _kscale) + _kscale;
                _alpha *= 255;
                _r = (1.0 - _r) * 255;
                _g = (1.0 - _g) * 255;
                _b = (1.0 - _b) * 255;
                // Math.Round rounds halves to even, so t 50 gives 127.5 and an alpha of 128.
                alpha = (byte)Math.Round(_alpha);
                red = (byte)Math.Round(_r);
                green = (byte)Math.Round(_g);
                blue = (byte)Math.Round(_b);

                // With no t parameter, or t of 100 or more, the color is opaque; otherwise alpha
                // is t percent of 255.
                if (this.isTransparent && this.t < 100)
                {
                    ret = System.Windows.Media.Color.FromArgb(alpha, red, green, blue);
                }
                else
                {
                    ret = System.Windows.Media.Color.FromRgb(red, green, blue);
                }

                return ret;
            }
        }

        #endregion
    }
}
