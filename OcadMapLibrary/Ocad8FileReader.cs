/*
 * Reads a binary map file of format versions 6 to 8 from a seekable stream and turns its records
 * into the library's colour, symbol and object types. LoadMap reads the file header and the symbol
 * header one after the other, then follows the two chains of blocks at the offsets the header
 * gives: symbol blocks and object index blocks. Last it reads the setup record at its stored
 * offset. The parsed records stay in private fields until UnloadMap runs or the next LoadMap
 * starts. Each public getter returns null until a load has succeeded, and otherwise builds a new
 * list from those fields on every call. Objects find their symbol by symbol number, so the objects
 * depend on the symbols read before them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OcadMapLibrary
{
    /// <summary>
    /// Holds the parsed records of one loaded file in the fields below. Every public getter works
    /// only from these fields and checks IsLoaded first.
    /// </summary>
    public class Ocad8FileReader : OcadBaseFileReader
    {
        /// <summary>
        /// Holds the file offsets of the first symbol block, the first index block and the setup
        /// record; the Read helpers seek to these.
        /// </summary>
        TFileHeader header;
        /// <summary>
        /// Holds the colour table that GetColors reads; only the first nColors of its 256 entries
        /// are used.
        /// </summary>
        TSymHeader symHeader;
        /// <summary>
        /// Symbol records in the order they appear in the block chain. GetSymbolByNum searches this
        /// list to link each object to its symbol.
        /// </summary>
        List<TBaseSym> symbols;
        /// <summary>
        /// Object records taken from index entries that passed the non-zero checks in ReadObjects.
        /// </summary>
        List<TElement> objects;
        /// <summary>
        /// Setup record; GetMapInfo reads the map scale from it.
        /// </summary>
        TStp setup;

        /// <summary>
        /// Passed to every CreatePointSymbol call in this class. Only the constructor sets it.
        /// </summary>
        bool substractStrokeWidth;

        public Ocad8FileReader()
        {
            substractStrokeWidth = true;
            // Starts the reader in the same empty, not-loaded state that UnloadMap leaves after a
            // failed load.
            UnloadMap();
        }

        /// <summary>
        /// Drops every parsed record and clears IsLoaded. The getters then return null until the
        /// next successful LoadMap.
        /// </summary>
        public override void UnloadMap()
        {
            header = null;
            symHeader = null;
            symbols = null;
            objects = null;
            IsLoaded = false;
            setup = null;
        }

        public override bool LoadMap(Stream stream)
        {
            // Clearing first means a failed or throwing load cannot leave data from an earlier map
            // reachable through the getters.
            UnloadMap();
            header = new TFileHeader();
            // No seek comes first, so the stream must already sit at the start of the file header.
            // Load returns false for a wrong mark or a version outside 6–8.
            bool b = header.Load(stream);
            if (!b)
            {
                UnloadMap();
                return false;
            }

            // Read with no seek, straight after the header. This depends on the header having just
            // consumed exactly its fixed size of four shorts and ten ints.
            symHeader = new TSymHeader();
            b = symHeader.Load(stream);
            if (!b)
            {
                UnloadMap();
                return false;
            }

            // These three readers seek to absolute offsets from the header, so their order does
            // not matter for the stream position. None of them reports failure, and an exception
            // from a short read reaches the caller with IsLoaded still false.
            symbols = ReadSymbols(stream);
            objects = ReadObjects(stream);
            setup = ReadSetup(stream);
            // Set only after every record has been read, so a load that throws part way is never
            // treated as loaded.
            IsLoaded = true;
            return true;
        }

        public override MapInfo GetMapInfo()
        {
            // The version fields come from the file header. The scale keeps its default of 0 if
            // TStp.Load stopped before reaching MapScale.
            if (!IsLoaded) return null;

            MapInfo info = new MapInfo();
            info.OcadMainVersion = header.Version;
            info.OcadSubVersion = header.Subversion;
            info.Scale = setup.MapScale;

            return info;
        }

        /// <summary>
        /// Turns a stored colour into an opaque RGB colour. The components are stored on a 0–200
        /// scale, and each one is divided by 200 to give a fraction.
        /// </summary>
        Color GetColor(TCmyk cmyk)
        {
            Color c;
            // Worked example: cyan 200 with the other inks at 0 gives fractions 1,0,0,0. The
            // channels come out as red 0, green 255 and blue 255.
            double cyan = cmyk.cyan;
            double magenta = cmyk.magenta;
            double yellow = cmyk.yellow;
            double black = cmyk.black;

            // convert [0,200] -> [0,1]
            cyan /= 200;
            magenta /= 200;
            yellow /= 200;
            black /= 200;

            // CMYK -> RGB
            double red = cyan * (1 - black) + black;
            // Each channel's coverage combines its ink with black as ink + black − ink×black.
            // Black alone at 100 (0.5) gives 0.5 on every channel.
            double green = magenta * (1 - black) + black;
            double blue = yellow * (1 - black) + black;

            // [0,1] -> [0,255]
            red = (1.0 - red) * 255;
            // Inverting coverage turns it into light: coverage 0.5 becomes 127.5 before rounding.
            green = (1.0 - green) * 255;
            blue = (1.0 - blue) * 255;

            // Math.Round rounds half to even by default, so 127.5 becomes 128. A pure 50% black
            // therefore comes out as grey (128,128,128).
            byte r = (byte)Math.Round(red);
            byte g = (byte)Math.Round(green);
            byte b = (byte)Math.Round(blue);

            c = Color.FromRgb(r, g, b);
            return c;
        }

        /// <summary>
        /// Builds one MapColor per used entry of the colour table. The ID is the colour number
        /// stored in the entry, not the table index.
        /// </summary>
        public override List<MapColor> GetColors()
        {
            if (!IsLoaded) return null;
            List<MapColor> l = new List<MapColor>();

            for (int i = 0; i < symHeader.nColors; i++)
            {
                MapColor mc = new MapColor();
                mc.ID = symHeader.aColorInfo[i].ColorNum;
                mc.Color = GetColor(symHeader.aColorInfo[i].Color);
                // Inserting at the front reverses the table order: the last used entry ends up
                // first in the returned list.
                l.Insert(0, mc);
            }

            return l;
        }

        /// <summary>
        /// Keeps the file order of the symbols. It skips null entries and any symbol for which
        /// CreateSymbol returns null.
        /// </summary>
        public override List<MapSymbol> GetSymbols()
        {
            if (!IsLoaded) return null;
            List<MapSymbol> syms = new List<MapSymbol>();

            MapSymbol ms;
            for (int i = 0; i < symbols.Count; i++)
            {
                if (symbols[i] != null)
                {
                    ms = CreateSymbol(symbols[i]);
                    if (ms != null) syms.Add(ms);
                }
            }

            return syms;
        }

        /// <summary>
        /// Converts every stored element. Elements with no coordinates, an unknown symbol number or
        /// an empty rectangle are dropped. Each lookup scans the whole symbol list.
        /// </summary>
        public override List<MapObject> GetObjects()
        {
            if (!IsLoaded) return null;
            List<MapObject> mobjects = new List<MapObject>();

            MapObject obj;
            for (int i = 0; i < objects.Count; i++)
            {
                obj = CreateObject(objects[i]);
                if (obj != null) mobjects.Add(obj);
            }

            return mobjects;
        }

        /// <summary>
        /// Walks the linked chain of symbol blocks, starting at FirstSymBlk. Seek returns the new
        /// position, so the loop stops once the next-block offset is 0 (a first offset of 0 reads
        /// nothing).
        /// </summary>
        List<TBaseSym> ReadSymbols(Stream stream)
        {
            List<TBaseSym> list = new List<TBaseSym>();
            long pos = stream.Seek(header.FirstSymBlk, SeekOrigin.Begin);

            while (pos > 0)
            {
                TSymbolBlock block = new TSymbolBlock();
                // A block holds an array of absolute offsets, one per symbol slot, and the offset
                // of the next block.
                block.Load(stream);

                for (int i = 0; i < block.FilePos.Length; i++)
                {
                    // A zero offset marks an empty slot and is skipped. Each non-zero slot is read
                    // wherever it points, in slot order.
                    if (block.FilePos[i] != 0)
                    {
                        stream.Seek(block.FilePos[i], SeekOrigin.Begin);
                        TBaseSym sym = TBaseSym.Create(stream);
                        // Create returns null for symbol types it does not handle, so those
                        // records simply leave no entry.
                        if (sym != null) list.Add(sym);
                    }

                }

                // The symbol reads moved the stream away from the block, so the chain continues
                // only through the NextBlock value saved in the block.
                pos = stream.Seek(block.NextBlock, SeekOrigin.Begin);

            }

            return list;
        }

        /// <summary>
        /// Walks the chain of index blocks in the same way as ReadSymbols, starting at FirstIdxBlk
        /// and stopping when a next-block offset is 0.
        /// </summary>
        List<TElement> ReadObjects(Stream stream)
        {
            List<TElement> list = new List<TElement>();
            long pos = stream.Seek(header.FirstIdxBlk, SeekOrigin.Begin);

            while (pos > 0)
            {
                TIndexBlock block = new TIndexBlock();
                block.Load(stream);

                for (int i = 0; i < block.IndexArr.Length; i++)
                {

                    // An entry counts only when its length, offset and symbol number are all
                    // non-zero. Any zero marks a free or deleted slot, which is skipped.
                    if ((block.IndexArr[i].Len != 0) &&
                        (block.IndexArr[i].Pos != 0) &&
                        (block.IndexArr[i].Sym != 0))
                    {
                        // Seeks to the entry's own offset. The element's size comes from its
                        // header, not from the index Len field.
                        stream.Seek(block.IndexArr[i].Pos, SeekOrigin.Begin);

                        TElement elt = new TElement();
                        elt.Load(stream);

                        list.Add(elt);
                    }
                }

                pos = stream.Seek(block.NextBlock, SeekOrigin.Begin);

            }

            return list;
        }

        /// <summary>
        /// Seeks to the offset stored in the header. TStp.Load swallows read errors, so this always
        /// returns a record, even one that is only partly filled.
        /// </summary>
        TStp ReadSetup(Stream stream)
        {
            TStp st = new TStp();
            stream.Seek(header.SetupPos, SeekOrigin.Begin);
            st.Load(stream);

            return st;
        }

        /// <summary>
        /// Picks the converter from the runtime subclass made by TBaseSym.Create. A null input, or
        /// a subclass not listed here, gives null.
        /// </summary>
        MapSymbol CreateSymbol(TBaseSym symbol)
        {
            MapSymbol ms = null;
            if (symbol == null) return ms;

            if (symbol is TPointSym)
            {
                ms = CreatePointSymbol(((TPointSym)symbol).Elts, substractStrokeWidth);
            }
            else if (symbol is TLineSym)
            {
                ms = CreateLineSymbol((TLineSym)symbol);
            }
            else if (symbol is TAreaSym)
            {
                ms = CreateAreaSymbol((TAreaSym)symbol);
            }
            else if (symbol is TRectSym)
            {
                ms = CreateRectangleSymbol((TRectSym)symbol);
            }
            else if (symbol is TTextSym)
            {
                ms = CreateTextSymbol((TTextSym)symbol);
            }
            else if (symbol is TLTextSym)
            {
                ms = CreateLineTextSymbol((TLTextSym)symbol);
            }

            if (ms != null)
            {
                // Status 2 marks the symbol hidden; every other status leaves IsHidden at its
                // default.
                if (symbol.Status == 2) ms.IsHidden = true;
                // The symbol number becomes the ID that objects later refer to through
                // MapSymbolRef.
                ms.ID = symbol.Sym;
                ms.Name = symbol.Description;
            }

            return ms;
        }

        /// <summary>
        /// Builds a line symbol. Every stored length goes through GetLength; the LineEnds flags
        /// feed both the join style and the pointed-end check below.
        /// </summary>
        LineSymbol CreateLineSymbol(TLineSym symbol)
        {
            LineSymbol prop = new LineSymbol();

            MapStroke ms = new MapStroke();
            ms.Thickness = GetLength(symbol.LineWidth);
            ms.Color = new MapColorRef(symbol.LineColor);
            ms.LineJoinStyle = FlagsToLineJoin(symbol.LineEnds);
            prop.MainStroke = ms;

            DashInfo di = new DashInfo();
            di.DashMainLength = GetLength(symbol.MainLength);
            di.DashEndGap = GetLength(symbol.EndGap);
            di.DashEndLength = GetLength(symbol.EndLength);
            di.DashMainGap = GetLength(symbol.MainGap);
            di.DashSecondaryGap = GetLength(symbol.SecGap);
            // The stored value is one less than the count used here: MinSym 0 gives MinNumGaps 1,
            // and MinSym 2 gives 3.
            di.MinNumGaps = symbol.MinSym + 1;
            prop.MainDashInfo = di;


            // Each decoration symbol is attached only when its element array is non-empty. The
            // main symbol also brings its repeat count and spacing.
            if (symbol.MainSymbol.Length > 0)
            {
                prop.MainSymbol = CreatePointSymbol(symbol.MainSymbol, substractStrokeWidth);
                prop.NumMainSymbols = symbol.nPrimSym;
                prop.MainSymbolSeparation = GetLength(symbol.PrimSymDist);
            }
            if (symbol.CornerSymbol.Length > 0)
            {
                prop.CornerSymbol = CreatePointSymbol(symbol.CornerSymbol, substractStrokeWidth);
            }
            if (symbol.StartSymbol.Length > 0)
            {
                prop.StartSymbol = CreatePointSymbol(symbol.StartSymbol, substractStrokeWidth);
            }
            if (symbol.EndSymbol.Length > 0)
            {
                prop.EndSymbol = CreatePointSymbol(symbol.EndSymbol, substractStrokeWidth);
            }

            // A DblMode of 0 means no double line. In that case the width, dash and side-stroke
            // fields are all ignored.
            if (symbol.DblMode != 0)
            {
                prop.DoubleMiddleWidth = GetLength(symbol.DblWidth);
                prop.DoubleDashGap = GetLength(symbol.DblGap);
                prop.DoubleDashLength = GetLength(symbol.DblLength);

                // Modes 2 and 3 dash the left side, and mode 3 also dashes the right side. Mode 1
                // gives a double line with neither side dashed.
                if (symbol.DblMode == 2 || symbol.DblMode == 3)
                {
                    prop.DoubleIsDashedLeft = true;
                }
                if (symbol.DblMode == 3) prop.DoubleIsDashedRight = true;
                // Any non-zero flag value turns on the fill between the two sides. The flag bits
                // are not checked one by one.
                if (symbol.DblFlags != 0)
                {
                    prop.DoubleFillColor = new MapColorRef(symbol.DblFillColor);
                }

                // A side line is created only for a positive width, so a zero width leaves
                // DoubleLeftStroke unset.
                if (symbol.DblLeftWidth > 0)
                {
                    ms = new MapStroke();
                    ms.Thickness = GetLength(symbol.DblLeftWidth);
                    ms.Color = new MapColorRef(symbol.DblLeftColor);
                    prop.DoubleLeftStroke = ms;
                }

                // Same rule for the right side: it is drawn only when its width is above zero.
                if (symbol.DblRightWidth > 0)
                {
                    ms = new MapStroke();
                    ms.Thickness = GetLength(symbol.DblRightWidth);
                    ms.Color = new MapColorRef(symbol.DblRightColor);
                    prop.DoubleRightStroke = ms;
                }

            }


            // Bit 0x0002 of the line-end flags turns on pointed ends. The start and end distances
            // are copied only in that case.
            if (((symbol.LineEnds & 0x0002) == 2))
            {
                prop.HasPointedEnds = true;
                prop.PointedStartDistance = GetLength(symbol.DistFromStart);
                prop.PointedEndDistance = GetLength(symbol.DistToEnd);
            }

            return prop;
        }

        /// <summary>
        /// Builds an area symbol from its fill, hatching and structure settings. Each part is set
        /// only when its mode or on-flag asks for it.
        /// </summary>
        AreaSymbol CreateAreaSymbol(TAreaSym symbol)
        {
            AreaSymbol prop = new AreaSymbol();

            // A FillOn of 0 leaves FillColor unset, so the area has no solid fill.
            if (symbol.FillOn != 0) prop.FillColor = new MapColorRef(symbol.FillColor);

            // Hatch mode 1 gives a single hatching, and mode 2 gives two crossing hatchings. Any
            // other mode gives none.
            if (symbol.HatchMode == 1 || symbol.HatchMode == 2)
            {
                MapHatchInfo mhi = new MapHatchInfo();
                mhi.StrokeThickness = GetLength(symbol.HatchLineWidth);
                // The spacing passed on is the gap plus the line width: HatchDist 100 with
                // HatchLineWidth 20 gives GetLength(120).
                mhi.HatchSpacing = GetLength(symbol.HatchDist + symbol.HatchLineWidth);
                mhi.Color = new MapColorRef(symbol.HatchColor);
                // Angles are stored in tenths of a degree, and 900 maps to 0. A stored 0 gives 90,
                // 450 gives 45, and 1350 gives −45.
                mhi.HatchAngle = -0.1 * (symbol.HatchAngle1 - 900);
                prop.Hatching1 = mhi;
            }

            if (symbol.HatchMode == 2)
            {
                MapHatchInfo mhi = new MapHatchInfo();
                mhi.StrokeThickness = GetLength(symbol.HatchLineWidth);
                mhi.HatchSpacing = GetLength(symbol.HatchDist + symbol.HatchLineWidth);
                mhi.Color = new MapColorRef(symbol.HatchColor);
                // The second hatching repeats the first one's width, spacing and colour, and takes
                // only its angle from HatchAngle2.
                mhi.HatchAngle = -0.1 * (symbol.HatchAngle2 - 900);
                prop.Hatching2 = mhi;
            }

            // A tile pattern needs structure mode 1 or 2 and at least one element. Otherwise
            // TileInfo stays unset.
            if (symbol.StructMode == 1 || symbol.StructMode == 2)
            {
                if (symbol.Elts.Length > 0)
                {
                    MapTileInfo mti = new MapTileInfo();
                    mti.TileSymbol = CreatePointSymbol(symbol.Elts, substractStrokeWidth);
                    // Tenths of a degree, with the sign flipped: a stored 300 becomes a rotation
                    // of −30.
                    mti.Rotation = -0.1 * symbol.StructAngle;
                    mti.TileWidth = GetLength(symbol.StructWidth);
                    mti.TileHeight = GetLength(symbol.StructHeight);
                    // Mode 2 gives honeycomb tiling, and mode 1 gives normal tiling.
                    if (symbol.StructMode == 2)
                    {
                        mti.TileMode = MapTileMode.Honeycomb;
                    }
                    else
                    {
                        mti.TileMode = MapTileMode.Normal;
                    }

                    prop.TileInfo = mti;
                }
            }

            return prop;
        }

        /// <summary>
        /// A rectangle symbol keeps only the outline and the corner radius. The stored grid and
        /// label fields are not used here.
        /// </summary>
        RectangleSymbol CreateRectangleSymbol(TRectSym symbol)
        {
            RectangleSymbol prop = new RectangleSymbol();
            prop.StrokeThickness = GetLength(symbol.LineWidth);
            prop.StrokeColor = new MapColorRef(symbol.LineColor);
            prop.CornerRadiusX = GetLength(symbol.Radius);
            // One stored radius is used for both corner axes, so corners are always circular arcs.
            prop.CornerRadiusY = GetLength(symbol.Radius);
            return prop;
        }

        /// <summary>
        /// Builds a text symbol. Alignment, weight and style start at left, normal and upright, and
        /// only the stored values tested below change them.
        /// </summary>
        TextSymbol CreateTextSymbol(TTextSym symbol)
        {
            TextSymbol prop = new TextSymbol();
            prop.TextColor = new MapColorRef(symbol.FontColor);
            prop.FontFamily = new FontFamily(symbol.FontName);

            prop.Style = FontStyles.Normal;
            prop.Weight = FontWeights.Normal;
            prop.Alignment = TextAlignment.Left;

            // Alignment 1 gives centre, 2 gives right, and any other value stays left.
            if (symbol.Alignment == 1)
                prop.Alignment = TextAlignment.Center;
            else if (symbol.Alignment == 2)
            {
                prop.Alignment = TextAlignment.Right;
            }

            // Only a weight of exactly 700 becomes bold. Any other weight value stays normal.
            if (symbol.Weight == 700) prop.Weight = FontWeights.Bold;
            if (symbol.Italic) prop.Style = FontStyles.Italic;

            // The size is stored in tenths of a point and turned into 96-per-inch units: 120 gives
            // 12 pt, and 12 × 96/72 gives 16.
            double fontsize = (double)symbol.FontSize / 10.0 * 96.0 / 72.0;
            prop.FontSize = fontsize;
            // Line spacing is a percentage of the font size: LineSpace 120 with font size 16 gives
            // a line height of 19.2.
            prop.LineHeight = symbol.LineSpace * fontsize / 100.0;

            // Tabs are stored as absolute positions and are turned into widths between them.
            // Positions 10, 25 and 40 give widths 10, 15 and 15.
            if (symbol.Tabs.Length > 0)
            {
                List<double> cols = new List<double>();
                double sum = 0;
                for (int i = 0; i < symbol.Tabs.Length; i++)
                {
                    // sum always equals the previous tab position, because it adds up every width
                    // so far. Each width is therefore the distance from the previous tab.
                    double val = GetLength(symbol.Tabs[i]) - sum;
                    cols.Add(val);
                    sum += val;
                }
                prop.ColumnWidths = cols;
            }

            // The line below the text is set only when LBOn is non-zero. Its width and offset both
            // go through GetLength.
            if (symbol.LBOn != 0)
            {
                prop.LineBelowColor = new MapColorRef(symbol.LBColor);
                prop.LineBelowWidth = GetLength(symbol.LBWidth);
                prop.LineBelowOffset = GetLength(symbol.LBDist);
            }

            // Set on every symbol, whether or not the stored spacing is zero.
            prop.ParagraphSpace = GetLength(symbol.ParaSpace);

            return prop;
        }

        /// <summary>
        /// Builds a text symbol that follows a line. It has the same alignment, weight and size
        /// rules as CreateTextSymbol, plus justify.
        /// </summary>
        LineTextSymbol CreateLineTextSymbol(TLTextSym symbol)
        {
            LineTextSymbol prop = new LineTextSymbol();
            prop.TextColor = new MapColorRef(symbol.FontColor);
            prop.FontFamily = new FontFamily(symbol.FontName);

            prop.Style = FontStyles.Normal;
            prop.Weight = FontWeights.Normal;
            prop.Alignment = TextAlignment.Left;

            if (symbol.Alignment == 1)
                prop.Alignment = TextAlignment.Center;
            else if (symbol.Alignment == 2)
            {
                prop.Alignment = TextAlignment.Right;
            }
            else if (symbol.Alignment == 3)
            {
                // Alignment 3 is handled only for text that follows a line, where it gives
                // justify.
                prop.Alignment = TextAlignment.Justify;
            }

            if (symbol.Weight == 700) prop.Weight = FontWeights.Bold;
            if (symbol.Italic) prop.Style = FontStyles.Italic;

            double fontsize = (double)symbol.FontSize / 10.0 * 96.0 / 72.0;
            prop.FontSize = fontsize;
            // The character spacing is copied as stored, without going through GetLength.
            prop.CharacterSpace = symbol.CharSpace;

            return prop;
        }

        /// <summary>
        /// A linear scan that returns the first symbol whose number matches. With duplicate numbers
        /// the earlier symbol in file order wins, and an unknown number gives null.
        /// </summary>
        TBaseSym GetSymbolByNum(int symbolNum)
        {
            TBaseSym tbs;
            for (int i = 0; i < symbols.Count; i++)
            {
                tbs = symbols[i];
                if (tbs.Sym == symbolNum)
                {
                    return tbs;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a map object from an element according to the kind of symbol its number points
        /// to. It returns null when the element can't be placed.
        /// </summary>
        MapObject CreateObject(TElement element)
        {
            //minor fix: possibly fixes problems with corrupt objects in older OCAD versions
            if (element.Poly.Length <= 0) return null;

            // Elements without coordinates are dropped earlier in this method. Here an element
            // whose symbol number matches no loaded symbol is dropped as well, so only objects
            // with a known symbol come out.
            TBaseSym baseSym = GetSymbolByNum(element.Sym);
            if (baseSym == null) return null;

            MapSymbolRef msr = new MapSymbolRef();
            msr.MapSymbolID = element.Sym;

            MapObject prop = null;

            if (baseSym is TPointSym)
            {
                PointObject mapProp = new PointObject();
                // A point object uses only its first coordinate; any further coordinates are
                // ignored.
                mapProp.Position = ConvertToPoint(element.Poly[0]);
                // Ang is in tenths of a degree, with the sign flipped: 900 gives a rotation of
                // −90.
                mapProp.Rotation = -(double)element.Ang * 0.1;
                prop = mapProp;
            }
            else if (baseSym is TLineSym)
            {
                LineObject mapProp = new LineObject();
                mapProp.Data = ConvertToMapPathFigure(element.Poly);
                prop = mapProp;
            }
            else if (baseSym is TAreaSym)
            {
                AreaObject mapProp = new AreaObject();
                mapProp.Data = ConvertToMapAreaGeometry(element.Poly);
                // The same tenths-of-a-degree conversion, applied to the rotation of the fill
                // pattern.
                mapProp.FillRotation = -0.1 * element.Ang;
                prop = mapProp;
            }
            else if (baseSym is TRectSym)
            {
                RectangleObject mapProp = new RectangleObject();
                Rect r = ConvertToRect(element.Poly);
                // A coordinate list that ConvertToRect turns into an empty rectangle makes the
                // whole object be dropped.
                if (r.IsEmpty) return null;
                mapProp.Data = r;
                prop = mapProp;
            }
            else if (baseSym is TTextSym)
            {
                TextObject mapProp = new TextObject();
                // Exactly four coordinates give a layout box. Any other count anchors the text at
                // the first point with a zero-size box.
                if (element.Poly.Length == 4)
                {
                    Rect r = ConvertToRect(element.Poly);
                    if (r.IsEmpty) return null;
                    mapProp.LayoutRect = r;
                }
                else
                {
                    mapProp.LayoutRect = new Rect(ConvertToPoint(element.Poly[0]), new Size(0.0, 0.0));
                }

                mapProp.Text = element.ExtraString; //still experimental
                mapProp.Rotation = -(double)element.Ang * 0.1;

                prop = mapProp;
            }
            else if (baseSym is TLTextSym)
            {
                LineTextObject mapProp = new LineTextObject();
                mapProp.Text = element.ExtraString; //still experimental
                mapProp.Data = ConvertToMapPathFigure(element.Poly);
                prop = mapProp;
            }

            // Each object points back to its symbol by number rather than by holding the symbol
            // itself.
            if (prop != null) prop.TargetSymbol = msr;
            return prop;
        }
        /// <summary>
        /// Fixed file header: four 16-bit values followed by ten 32-bit values, read in file order.
        /// It supplies the offsets that the Read methods seek to.
        /// </summary>
        class TFileHeader
        {
            public short OCADMark;
            public short SectionMark;
            public short Version;
            public short Subversion;
            public int FirstSymBlk;
            public int FirstIdxBlk;
            public int SetupPos;
            public int SetupSize;
            public int InfoPos;
            public int InfoSize;
            public int FirstStIndexBlk;
            public int Reserved2;
            public int Reserved3;
            public int Reserved4;

            public bool Load(Stream stream)
            {
                // Disposing a BinaryReader also closes its stream, so these readers are never
                // disposed. The shared stream stays open for the next record.
                BinaryReader br = new BinaryReader(stream);

                OCADMark = br.ReadInt16();
                // The first value must equal the expected mark. If not, Load returns false after
                // reading only two bytes, and nothing is reset.
                if (OCADMark != 3245) return false;
                SectionMark = br.ReadInt16();
                Version = br.ReadInt16();
                // Only versions 6, 7 and 8 are accepted. Subversion is read but never checked.
                if (Version < 6 || Version > 8) return false;
                Subversion = br.ReadInt16();
                FirstSymBlk = br.ReadInt32();
                FirstIdxBlk = br.ReadInt32();
                SetupPos = br.ReadInt32();
                SetupSize = br.ReadInt32();
                InfoPos = br.ReadInt32();
                InfoSize = br.ReadInt32();
                FirstStIndexBlk = br.ReadInt32();
                Reserved2 = br.ReadInt32();
                Reserved3 = br.ReadInt32();
                Reserved4 = br.ReadInt32();
                return true;
            }
        }

        /// <summary>
        /// Symbol header: twelve 16-bit values, then all 256 colour entries and 32 separation
        /// entries. These are always read in full, whatever nColors says.
        /// </summary>
        protected class TSymHeader
        {
            public short nColors;
            public short nColorSep;
            public short CyanFreq;
            public short CyanAng;
            public short MagentaFreq;
            public short MagentaAng;
            public short YellowFreq;
            public short YellowAng;
            public short BlackFreq;
            public short BlackAng;
            public short Res1;
            public short Res2;
            public TColorInfo[] aColorInfo = new TColorInfo[256];
            public TColorSep[] aColorSep = new TColorSep[32];

            public bool Load(Stream stream)
            {
                BinaryReader br = new BinaryReader(stream);
                this.nColors = br.ReadInt16();
                this.nColorSep = br.ReadInt16();
                this.CyanFreq = br.ReadInt16();
                this.CyanAng = br.ReadInt16();
                this.MagentaFreq = br.ReadInt16();
                this.MagentaAng = br.ReadInt16();
                this.YellowFreq = br.ReadInt16();
                this.YellowAng = br.ReadInt16();
                this.BlackFreq = br.ReadInt16();
                this.BlackAng = br.ReadInt16();
                this.Res1 = br.ReadInt16();
                this.Res2 = br.ReadInt16();

                // All 256 slots are read so that the stream ends up past the whole table. Unused
                // slots are parsed like the used ones.
                for (int i = 0; i < this.aColorInfo.Length; i++)
                {
                    TColorInfo ci = new TColorInfo();
                    ci.Load(stream);
                    this.aColorInfo[i] = ci;
                }

                for (int i = 0; i < this.aColorSep.Length; i++)
                {
                    TColorSep cs = new TColorSep();
                    cs.Load(stream);
                    this.aColorSep[i] = cs;
                }

                return true;
            }
        }

        /// <summary>
        /// One colour table entry: a number, a reserved value, a CMYK colour, a 32-byte name and 32
        /// separation bytes.
        /// </summary>
        protected class TColorInfo
        {
            public short ColorNum;
            public short Reserved;
            public TCmyk Color;
            public string ColorName;
            public byte[] SepPercentage = new byte[32];

            public bool Load(Stream stream)
            {

                BinaryReader br = new BinaryReader(stream);

                this.ColorNum = br.ReadInt16();
                this.Reserved = br.ReadInt16();
                TCmyk tc = new TCmyk();
                tc.Load(stream);
                this.Color = tc;


                byte[] buff = br.ReadBytes(32);
                // The name is length-prefixed: byte 0 holds the length and the characters follow
                // it. A first byte of 3 followed by "Red" yields "Red".
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.ColorName = s;
                // The 32 separation bytes follow the name field directly, one byte per separation
                // entry.
                this.SepPercentage = br.ReadBytes(32);

                return true;

            }
        }



        /// <summary>
        /// One separation entry: a 16-byte length-prefixed name, a CMYK colour and two 16-bit
        /// raster values.
        /// </summary>
        protected class TColorSep
        {
            public string SepName;
            public TCmyk Color;
            public short RasterFreq;
            public short RasterAngle;

            public bool Load(Stream stream)
            {

                BinaryReader br = new BinaryReader(stream);
                byte[] buff = br.ReadBytes(16);
                // The same length-prefixed form as the colour names, with the name's length stored
                // in byte 0.
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.SepName = s;
                TCmyk tc = new TCmyk();
                tc.Load(stream);
                this.Color = tc;


                this.RasterFreq = br.ReadInt16();
                this.RasterAngle = br.ReadInt16();

                return true;

            }
        }

        /// <summary>
        /// Four single-byte ink values in cyan, magenta, yellow, black order. GetColor treats each
        /// one as a share out of 200.
        /// </summary>
        protected class TCmyk
        {
            public byte cyan;
            public byte magenta;
            public byte yellow;
            public byte black;

            public bool Load(Stream stream)
            {
                BinaryReader br = new BinaryReader(stream);
                this.cyan = br.ReadByte();
                this.magenta = br.ReadByte();
                this.yellow = br.ReadByte();
                this.black = br.ReadByte();

                return true;
            }
        }

        /// <summary>
        /// The header shared by every symbol kind. Create uses it to pick the right subclass, and
        /// each subclass's Load reads it first through base.Load.
        /// </summary>
        abstract class TBaseSym
        {
            public short Size;
            public short Sym;
            public short Otp;
            public byte SymTp;
            public byte Flags;
            public short Extent;
            public bool Selected;
            public byte Status;
            public short Res2;
            public short Res3;
            public int FilePos;
            public byte[] Cols = new byte[32];
            public string Description;
            public byte[] IconBits = new byte[264];

            public static TBaseSym Create(Stream stream)
            {
                TBaseSym tbs;

                // Peeks at the type fields and then goes back to the saved position, so the chosen
                // subclass reads the record from its first byte.
                long oldpos = stream.Position;
                stream.Seek(4, SeekOrigin.Current);
                BinaryReader br = new BinaryReader(stream);
                // Skipping 4 bytes passes Size and Sym. That puts this read on the same bytes that
                // Load stores in Otp, and the byte after it on SymTp.
                short symType = br.ReadInt16();
                byte subType = br.ReadByte();
                stream.Seek(oldpos, SeekOrigin.Begin);

                switch (symType)
                {
                    case 1:
                        tbs = new TPointSym();
                        break;
                    case 2:
                        // Type 2 covers two kinds: subtype 0 is a line and subtype 1 is text along
                        // a line. Any other subtype gives null.
                        if (subType == 0) tbs = new TLineSym();
                        else if (subType == 1) tbs = new TLTextSym();
                        else return null;
                        break;
                    case 3:
                        tbs = new TAreaSym();
                        break;
                    case 4:
                        tbs = new TTextSym();
                        break;
                    case 5:
                        tbs = new TRectSym();
                        break;
                    // Unknown types return null with the stream back at the record start. The
                    // caller then seeks to the next slot.
                    default:
                        return null;
                }

                tbs.Load(stream);
                return tbs;
            }

            /// <summary>
            /// Reads the fixed common part. When it returns, the stream sits where the
            /// subclass-specific fields begin.
            /// </summary>
            public virtual bool Load(Stream stream)
            {
                BinaryReader br = new BinaryReader(stream);
                this.Size = br.ReadInt16();
                this.Sym = br.ReadInt16();
                this.Otp = br.ReadInt16();
                this.SymTp = br.ReadByte();
                this.Flags = br.ReadByte();
                this.Extent = br.ReadInt16();
                // ReadBoolean consumes one byte, and any non-zero value becomes true.
                this.Selected = br.ReadBoolean();
                this.Status = br.ReadByte();
                this.Res2 = br.ReadInt16();
                this.Res3 = br.ReadInt16();
                this.FilePos = br.ReadInt32();
                this.Cols = br.ReadBytes(32);

                byte[] buff = br.ReadBytes(32);
                // The description is a length-prefixed name in a 32-byte field. The 264 icon bytes
                // come right after it.
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.Description = s;
                this.IconBits = br.ReadBytes(264);

                return true;
            }

        }
        /// <summary>
        /// A point symbol: the common header, a data size, a reserved value, then drawing elements
        /// until that size is used up.
        /// </summary>
        class TPointSym : TBaseSym
        {
            public short DataSize;
            public short Reserved;
            public OcadBaseFileReader.TSymElt[] Elts;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader br = new BinaryReader(stream);
                this.DataSize = br.ReadInt16();
                this.Reserved = br.ReadInt16();
                int pos = 0;
                List<TSymElt> list = new List<TSymElt>();
                // The size is counted in the element's own units, and each element uses stnPoly +
                // 2. With DataSize 10, elements of stnPoly 3 and 3 consume 5 + 5, and the loop
                // stops. A size of 0 gives an empty array.
                while (pos < this.DataSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.Elts = list.ToArray();

                return true;
            }
        }

        /// <summary>
        /// A line symbol: the common header, a fixed block of 16-bit fields, then five element
        /// lists stored one after another.
        /// </summary>
        class TLineSym : TBaseSym
        {
            public short LineColor;
            public short LineWidth;
            public ushort LineEnds;
            public short DistFromStart;
            public short DistToEnd;
            public short MainLength;
            public short EndLength;
            public short MainGap;
            public short SecGap;
            public short EndGap;
            public short MinSym;
            public short nPrimSym;
            public short PrimSymDist;
            public ushort DblMode;
            public ushort DblFlags;
            public short DblFillColor;
            public short DblLeftColor;
            public short DblRightColor;
            public short DblWidth;
            public short DblLeftWidth;
            public short DblRightWidth;
            public short DblLength;
            public short DblGap;
            public short[] DblRes = new short[3];
            public ushort DecMode;
            public short DecLast;
            public short DecRes;
            public short FrColor;
            public short FrWidth;
            public short FrStyle;
            public short PrimDSize;
            public short SecDSize;
            public short CornerDSize;
            public short StartDSize;
            public short EndDSize;
            public short Reserved;
            public OcadBaseFileReader.TSymElt[] MainSymbol;
            public OcadBaseFileReader.TSymElt[] SecondarySymbol;
            public OcadBaseFileReader.TSymElt[] CornerSymbol;
            public OcadBaseFileReader.TSymElt[] StartSymbol;
            public OcadBaseFileReader.TSymElt[] EndSymbol;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader br = new BinaryReader(stream);
                this.LineColor = br.ReadInt16();
                this.LineWidth = br.ReadInt16();
                this.LineEnds = br.ReadUInt16();
                this.DistFromStart = br.ReadInt16();
                this.DistToEnd = br.ReadInt16();
                this.MainLength = br.ReadInt16();
                this.EndLength = br.ReadInt16();
                this.MainGap = br.ReadInt16();
                this.SecGap = br.ReadInt16();
                this.EndGap = br.ReadInt16();
                this.MinSym = br.ReadInt16();
                this.nPrimSym = br.ReadInt16();
                this.PrimSymDist = br.ReadInt16();
                this.DblMode = br.ReadUInt16();
                this.DblFlags = br.ReadUInt16();
                this.DblFillColor = br.ReadInt16();
                this.DblLeftColor = br.ReadInt16();
                this.DblRightColor = br.ReadInt16();
                this.DblWidth = br.ReadInt16();
                this.DblLeftWidth = br.ReadInt16();
                this.DblRightWidth = br.ReadInt16();
                this.DblLength = br.ReadInt16();
                this.DblGap = br.ReadInt16();
                // Always exactly three values, which keeps the following fields at their fixed
                // positions.
                for (int i = 0; i < this.DblRes.Length; i++)
                {
                    this.DblRes[i] = br.ReadInt16();
                }
                this.DecMode = br.ReadUInt16();
                this.DecLast = br.ReadInt16();
                this.DecRes = br.ReadInt16();
                this.FrColor = br.ReadInt16();
                this.FrWidth = br.ReadInt16();
                this.FrStyle = br.ReadInt16();
                this.PrimDSize = br.ReadInt16();
                this.SecDSize = br.ReadInt16();
                this.CornerDSize = br.ReadInt16();
                this.StartDSize = br.ReadInt16();
                this.EndDSize = br.ReadInt16();
                this.Reserved = br.ReadInt16();

                // The five lists are stored back to back with no offsets, so they must be read in
                // the order main, secondary, corner, start, end. Each uses its own size field and
                // the stnPoly + 2 step.
                int pos;
                List<TSymElt> list = new List<TSymElt>();
                //main
                pos = 0;
                // The loop stops once pos reaches PrimDSize, so a size of 0 leaves MainSymbol
                // empty. CreateLineSymbol then skips the main symbol.
                while (pos < this.PrimDSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.MainSymbol = list.ToArray();

                //secondary
                list = new List<TSymElt>();
                pos = 0;
                // The secondary elements are read even though no converter here uses them, because
                // the corner, start and end lists come after them.
                while (pos < this.SecDSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.SecondarySymbol = list.ToArray();

                //corner
                list = new List<TSymElt>();
                pos = 0;
                // The corner list starts where the secondary list ended; its size field
                // CornerDSize bounds the loop.
                while (pos < this.CornerDSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.CornerSymbol = list.ToArray();

                //start
                list = new List<TSymElt>();
                pos = 0;
                // The start list follows the corner list and stops once StartDSize is reached.
                while (pos < this.StartDSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.StartSymbol = list.ToArray();

                //end
                list = new List<TSymElt>();
                pos = 0;
                // The end list is read last; after it the stream sits at the end of the line
                // symbol.
                while (pos < this.EndDSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.EndSymbol = list.ToArray();

                return true;
            }
        }

        /// <summary>
        /// An area symbol: flags, fill settings, hatch settings, structure settings, then the
        /// elements of the tile pattern, which fill DataSize units.
        /// </summary>
        class TAreaSym : TBaseSym
        {
            public ushort AreaFlags;
            public short FillOn;
            public short FillColor;
            public short HatchMode;
            public short HatchColor;
            public short HatchLineWidth;
            public short HatchDist;
            public short HatchAngle1;
            public short HatchAngle2;
            public short HatchRes;
            public short StructMode;
            public short StructWidth;
            public short StructHeight;
            public short StructAngle;
            public short StructRes;
            public short DataSize;
            public OcadBaseFileReader.TSymElt[] Elts;
            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader br = new BinaryReader(stream);
                this.AreaFlags = br.ReadUInt16();
                this.FillOn = br.ReadInt16();
                this.FillColor = br.ReadInt16();
                this.HatchMode = br.ReadInt16();
                this.HatchColor = br.ReadInt16();
                this.HatchLineWidth = br.ReadInt16();
                this.HatchDist = br.ReadInt16();
                this.HatchAngle1 = br.ReadInt16();
                this.HatchAngle2 = br.ReadInt16();
                this.HatchRes = br.ReadInt16();
                this.StructMode = br.ReadInt16();
                this.StructWidth = br.ReadInt16();
                this.StructHeight = br.ReadInt16();
                this.StructAngle = br.ReadInt16();
                this.StructRes = br.ReadInt16();
                this.DataSize = br.ReadInt16();
                int pos = 0;
                List<TSymElt> list = new List<TSymElt>();
                // The same stnPoly + 2 stepping as in the point symbol. CreateAreaSymbol builds a
                // tile only when this yields at least one element.
                while (pos < this.DataSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    pos += elt.stnPoly + 2;
                }
                this.Elts = list.ToArray();
                return true;
            }

        }

        /// <summary>
        /// A text symbol: the common header, a length-prefixed font name, font settings, a fixed
        /// table of 32 tab slots, settings for the line below, and settings for the frame text.
        /// </summary>
        class TTextSym : TBaseSym
        {
            public string FontName;
            public short FontColor;
            public short FontSize;
            public short Weight;
            public Boolean Italic;
            public byte CharSet;
            public short CharSpace;
            public short WordSpace;
            public short Alignment;
            public short LineSpace;
            public short ParaSpace;
            public short IndentFirst;
            public short IndentOther;
            public short nTabs;
            public int[] Tabs;
            public short LBOn;
            public short LBColor;
            public short LBWidth;
            public short LBDist;
            public short Res4;
            public short FrMode;
            public string FrName;
            public short FrColor;
            public short FrSize;
            public short FrWeight;
            public ushort FrItalic;
            public short FrOfX;
            public short FrOfY;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader br = new BinaryReader(stream);

                byte[] buff = br.ReadBytes(32);
                // The font name uses the same length-prefixed 32-byte form as the other names in
                // the file.
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.FontName = s;

                this.FontColor = br.ReadInt16();
                this.FontSize = br.ReadInt16();
                this.Weight = br.ReadInt16();
                // Italic takes one byte, and any non-zero value means italic.
                this.Italic = br.ReadBoolean();
                this.CharSet = br.ReadByte();
                this.CharSpace = br.ReadInt16();
                this.WordSpace = br.ReadInt16();
                this.Alignment = br.ReadInt16();
                this.LineSpace = br.ReadInt16();
                this.ParaSpace = br.ReadInt16();
                this.IndentFirst = br.ReadInt16();
                this.IndentOther = br.ReadInt16();
                this.nTabs = br.ReadInt16();
                // The array is sized by the stored tab count, so CreateTextSymbol sees only the
                // tabs that are in use.
                this.Tabs = new int[this.nTabs];
                int i;
                for (i = 0; i < this.Tabs.Length; i++)
                {
                    this.Tabs[i] = br.ReadInt32();
                }
                // The table always takes 32 slots in the file. With nTabs 3, three values are kept
                // and the other 29 are read and thrown away to reach the fields that follow.
                for (; i < 32; i++)
                {
                    br.ReadInt32();
                }
                this.LBOn = br.ReadInt16();
                this.LBColor = br.ReadInt16();
                this.LBWidth = br.ReadInt16();
                this.LBDist = br.ReadInt16();
                this.Res4 = br.ReadInt16();

                //font face for frame text
                this.FrMode = br.ReadInt16();
                // The frame-text font name is another 32-byte length-prefixed field.
                buff = br.ReadBytes(32);
                s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.FrName = s;
                this.FrColor = br.ReadInt16();
                this.FrSize = br.ReadInt16();
                this.FrWeight = br.ReadInt16();
                this.FrItalic = br.ReadUInt16();
                this.FrOfX = br.ReadInt16();
                this.FrOfY = br.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// A rectangle symbol: outline settings, coordinate-grid settings with a 4-byte
        /// length-prefixed label, then a 32-byte font name and its font settings.
        /// </summary>
        class TRectSym : TBaseSym
        {
            public short LineColor;
            public short LineWidth;
            public short Radius;
            public ushort GridFlags;
            public short CellWidth;
            public short CellHeight;
            public short ResGridLineColor;
            public short ResGridLineWidth;
            public short UnnumCells;
            public string UnnumText;
            public short GridRes2;
            public string ResFontName;
            public short ResFontColor;
            public short ResFontSize;
            public short ResWeight;
            public short ResItalic;
            public short ResOfsX;
            public short ResOfsY;

            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader br = new BinaryReader(stream);

                //main line:
                this.LineColor = br.ReadInt16();
                // Only LineColor, LineWidth and Radius are used by CreateRectangleSymbol. The rest
                // is read to keep the record aligned.
                this.LineWidth = br.ReadInt16();
                this.Radius = br.ReadInt16();
                //Coordinate grid:
                this.GridFlags = br.ReadUInt16();
                this.CellWidth = br.ReadInt16();
                this.CellHeight = br.ReadInt16();
                this.ResGridLineColor = br.ReadInt16();
                this.ResGridLineWidth = br.ReadInt16();
                this.UnnumCells = br.ReadInt16();

                byte[] buff = br.ReadBytes(4);
                // A 4-byte field with its length in byte 0, so it holds at most three characters.
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.UnnumText = s;

                this.GridRes2 = br.ReadInt16();
                //font face name
                buff = br.ReadBytes(32);
                // The font name that follows is a 32-byte length-prefixed field.
                s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.ResFontName = s;
                //font face:
                this.ResFontColor = br.ReadInt16();
                this.ResFontSize = br.ReadInt16();
                this.ResWeight = br.ReadInt16();
                this.ResItalic = br.ReadInt16();
                this.ResOfsX = br.ReadInt16();
                this.ResOfsY = br.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Text along a line: the same font fields as a text symbol up to Alignment, then the
        /// frame-text settings. There is no spacing, tab or line-below block.
        /// </summary>
        class TLTextSym : TBaseSym
        {
            public string FontName;
            public short FontColor;
            public short FontSize;
            public short Weight;
            public Boolean Italic;
            public byte CharSet;
            public short CharSpace;
            public short WordSpace;
            public short Alignment;
            public short FrMode;
            public string FrName;
            public short FrColor;
            public short FrSize;
            public short FrWeight;
            public short FrItalic;
            public short FrOfX;
            public short FrOfY;
            public override bool Load(Stream stream)
            {
                base.Load(stream);
                BinaryReader br = new BinaryReader(stream);

                byte[] buff = br.ReadBytes(32);
                // The font name is a 32-byte length-prefixed field, like the one in the text
                // symbol.
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.FontName = s;

                this.FontColor = br.ReadInt16();
                this.FontSize = br.ReadInt16();
                this.Weight = br.ReadInt16();
                this.Italic = br.ReadBoolean();
                this.CharSet = br.ReadByte();
                this.CharSpace = br.ReadInt16();
                this.WordSpace = br.ReadInt16();
                this.Alignment = br.ReadInt16();

                //font face for frame text
                this.FrMode = br.ReadInt16();
                // The frame-text font name is also a 32-byte length-prefixed field.
                buff = br.ReadBytes(32);
                s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.FrName = s;

                this.FrColor = br.ReadInt16();
                this.FrSize = br.ReadInt16();
                this.FrWeight = br.ReadInt16();
                this.FrItalic = br.ReadInt16();
                this.FrOfX = br.ReadInt16();
                this.FrOfY = br.ReadInt16();

                return true;
            }
        }
        /// <summary>
        /// An index block: the offset of the next block, then 256 fixed entries. A NextBlock of 0
        /// ends the chain in ReadObjects.
        /// </summary>
        class TIndexBlock
        {
            public int NextBlock;
            public TIndex[] IndexArr = new TIndex[256];

            public bool Load(Stream stream)
            {
                BinaryReader br = new BinaryReader(stream);
                this.NextBlock = br.ReadInt32();
                // All 256 entries are read even when they are empty, so the block is always
                // consumed in full.
                for (int i = 0; i < this.IndexArr.Length; i++)
                {
                    TIndex ind = new TIndex();
                    ind.Load(stream);
                    this.IndexArr[i] = ind;
                }

                return true;
            }
        }

        /// <summary>
        /// One index entry: a bounding box given as two coordinates, then the element's file
        /// offset, its length and its symbol number. An entry with any of the last three at 0 is
        /// skipped.
        /// </summary>
        class TIndex
        {
            public OcadBaseFileReader.TCord LowerLeft;
            public OcadBaseFileReader.TCord UpperRight;
            public int Pos;
            public ushort Len;
            public short Sym;

            public bool Load(Stream stream)
            {
                BinaryReader br = new BinaryReader(stream);

                TCord crd = new TCord();
                crd.Load(stream);
                this.LowerLeft = crd;

                crd = new TCord();
                crd.Load(stream);
                this.UpperRight = crd;

                this.Pos = br.ReadInt32();
                this.Len = br.ReadUInt16();
                this.Sym = br.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// One map element: a header, a 16-byte length-prefixed name, nItem coordinates and, when
        /// nText is above 0, a text tail.
        /// </summary>
        class TElement
        {
            public short Sym;
            public byte Otp;
            public byte Unicode;
            public short nItem;
            public short nText;
            public short Ang;
            public short Res1;
            public int ResHeight;
            public string ResId;
            public OcadBaseFileReader.TCord[] Poly;
            public string ExtraString;

            public bool Load(Stream stream)
            {
                // This reader is created with UTF-16, so the ReadChars call below reads two bytes
                // per character. The other reads here do not depend on the encoding.
                System.IO.BinaryReader br = new System.IO.BinaryReader(stream, System.Text.Encoding.Unicode);

                this.Sym = br.ReadInt16();
                this.Otp = br.ReadByte();
                // This byte decides how the text tail is decoded: a value of 1 means UTF-16, and
                // any other value means a single-byte code page.
                this.Unicode = br.ReadByte();
                this.nItem = br.ReadInt16();
                this.nText = br.ReadInt16();
                this.Ang = br.ReadInt16();
                this.Res1 = br.ReadInt16();
                this.ResHeight = br.ReadInt32();

                byte[] buff = br.ReadBytes(16);
                string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                this.ResId = s;

                // nItem sets both the array size and the loop count. An nItem of 0 gives an empty
                // Poly, which CreateObject rejects.
                this.Poly = new TCord[(int)this.nItem];
                for (int i = 0; i < this.nItem; i++)
                {
                    TCord crd = new TCord();
                    crd.Load(stream);
                    this.Poly[i] = crd;
                }

                // nText counts 8-byte units in both branches: four UTF-16 characters or eight
                // single bytes per unit. nText 2 means 16 bytes of text.
                if (this.nText > 0)
                {
                    if (Unicode == 1)
                    {
                        // The text ends at the first zero character. If there is none, all 4 ×
                        // nText characters are kept.
                        char[] chars = br.ReadChars(4 * this.nText);
                        int len = chars.Length;
                        for (int i = 0; i < chars.Length; i++)
                        {
                            if (chars[i] == 0)
                            {
                                len = i;
                                break;
                            }
                        }
                        this.ExtraString = new string(chars, 0, len);
                    }
                    else
                    {
                        // The same cut at the first zero byte. The kept bytes are then decoded
                        // with code page 1252.
                        byte[] bytes = br.ReadBytes(8 * this.nText);

                        int len = bytes.Length;
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            if (bytes[i] == 0)
                            {
                                len = i;
                                break;
                            }
                        }
                        System.Text.Encoding enc = System.Text.Encoding.GetEncoding(1252);
                        this.ExtraString = enc.GetString(bytes, 0, len);
                    }
                }
                return true;

            }
        }

        /// <summary>
        /// The setup record: the view and scale settings, then positioning, template, print, zoom
        /// and file settings, read in fixed order.
        /// </summary>
        class TStp
        {
            public OcadBaseFileReader.TCord Offset;
            public double rGridDist;
            public short WorkMode;
            public short LineMode;
            public short EditMode;
            public short ActSym;
            public double MapScale;
            public double RealWorldOfsX;
            public double RealWorldOfsY;
            public double RealWorldAngle;
            public double RealWorldGrid;
            public double GpsAngle;
            public TGpsAdjPoint[] aGpsAdjust = new TGpsAdjPoint[12];
            public int nGpsAdjust;
            public double DraftScaleX;
            public double DraftScaleY;
            public TCord TempOffset;
            public string TemplateFileName;
            public short TemplateEnabled;
            public short TempResol;
            public double rTempAng;
            public TCord Reserved1;
            public double Reserved2;
            public TCord PrLowerLeft;
            public TCord PrUpperRight;
            public short PrGrid;
            public short PrGridColor;
            public short PrOverlapX;
            public short PrOverlapY;
            public double PrintScale;
            public short PrIntensity;
            public short PrLineWidth;
            public short PrReserved;
            public short PrStdFonts;
            public short PrReserved2;
            public short PrReserved3;
            public TCord PartialLowerLeft;
            public TCord PartialUpperRight;
            public double Zoom;
            public TZoomRec[] ZoomHist = new TZoomRec[9];
            public int nZoomHist;
            public short RealWorldCord;
            public string FileName;
            public short HatchAreas;
            public short DimTemp;
            public short HideTemp;
            public short TempMode;
            public short TempColor;

            public bool Load(Stream stream)
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(stream, System.Text.Encoding.Unicode);
                // The first block ends at MapScale. If reading fails in here, Load still returns
                // true, and any field not yet read, including the scale, keeps its default.
                try
                {
                    this.Offset = new TCord();
                    this.Offset.Load(stream);
                    this.rGridDist = br.ReadDouble();
                    this.WorkMode = br.ReadInt16();
                    this.LineMode = br.ReadInt16();
                    this.EditMode = br.ReadInt16();
                    this.ActSym = br.ReadInt16();
                    this.MapScale = br.ReadDouble();
                }
                catch (Exception)
                {
                    //hack because the most important information is already read
                    return true;
                }

                // Everything after the scale sits in its own block. A short read here keeps the
                // scale already read and leaves the remaining fields at their defaults.
                try
                {
                    this.RealWorldOfsX = br.ReadDouble();
                    this.RealWorldOfsY = br.ReadDouble();
                    this.RealWorldAngle = br.ReadDouble();
                    this.RealWorldGrid = br.ReadDouble();
                    this.GpsAngle = br.ReadDouble();
                    // Exactly 12 adjustment points are always read, whatever count nGpsAdjust
                    // holds.
                    for (int i = 0; i < 12; i++)
                    {
                        this.aGpsAdjust[i] = new TGpsAdjPoint();
                        this.aGpsAdjust[i].Load(stream);
                    }
                    this.nGpsAdjust = br.ReadInt32();
                    this.DraftScaleX = br.ReadDouble();
                    this.DraftScaleY = br.ReadDouble();
                    this.TempOffset = new TCord();
                    this.TempOffset.Load(stream);

                    // The template name is a length-prefixed name in a 256-byte field.
                    byte[] buff = br.ReadBytes(256);
                    string s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                    this.TemplateFileName = s;

                    this.TemplateEnabled = br.ReadInt16();
                    this.TempResol = br.ReadInt16();
                    this.rTempAng = br.ReadDouble();
                    this.Reserved1 = new TCord();
                    this.Reserved1.Load(stream);
                    this.Reserved2 = br.ReadDouble();
                    this.PrLowerLeft = new TCord();
                    this.PrLowerLeft.Load(stream);
                    this.PrUpperRight = new TCord();
                    this.PrUpperRight.Load(stream);
                    this.PrGrid = br.ReadInt16();
                    this.PrGridColor = br.ReadInt16();
                    this.PrOverlapX = br.ReadInt16();
                    this.PrOverlapY = br.ReadInt16();
                    this.PrintScale = br.ReadDouble();
                    this.PrIntensity = br.ReadInt16();
                    this.PrLineWidth = br.ReadInt16();
                    this.PrReserved = br.ReadInt16();
                    this.PrStdFonts = br.ReadInt16();
                    this.PrReserved2 = br.ReadInt16();
                    this.PrReserved3 = br.ReadInt16();
                    this.PartialLowerLeft = new TCord();
                    this.PartialLowerLeft.Load(stream);
                    this.PartialUpperRight = new TCord();
                    this.PartialUpperRight.Load(stream);
                    this.Zoom = br.ReadDouble();

                    // Exactly 9 zoom entries are always read, whatever count nZoomHist holds.
                    for (int i = 0; i < 9; i++)
                    {
                        this.ZoomHist[i] = new TZoomRec();
                        this.ZoomHist[i].Load(stream);
                    }

                    this.nZoomHist = br.ReadInt32();
                    this.RealWorldCord = br.ReadInt16();

                    // The file name is another length-prefixed name in a 256-byte field, read the
                    // same way as the template name.
                    buff = br.ReadBytes(256);
                    s = Encoding.ASCII.GetString(buff, 1, (int)buff[0]);
                    this.FileName = s;
                    this.HatchAreas = br.ReadInt16();
                    this.DimTemp = br.ReadInt16();
                    this.HideTemp = br.ReadInt16();
                    this.TempMode = br.ReadInt16();
                    this.TempColor = br.ReadInt16();
                }
                catch (Exception)
                {
                    //hack because the most important information is already read
                    return true;
                }

                return true;
            }
        }

        /// <summary>
        /// One adjustment point: a map coordinate, latitude and longitude, and a 16-byte name.
        /// Unlike the other names in the file, this name is zero-terminated rather than
        /// length-prefixed.
        /// </summary>
        class TGpsAdjPoint
        {
            public TCord lpMap;
            public double Lat;
            public double Long;
            public string Name;

            public bool Load(Stream stream)
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(stream, System.Text.Encoding.Unicode);
                this.lpMap = new TCord();
                this.lpMap.Load(stream);
                this.Lat = br.ReadDouble();
                this.Long = br.ReadDouble();
                byte[] buff = br.ReadBytes(16);
                // The name ends at the first zero byte. If there is no zero, all 16 bytes are
                // used. A zero in byte 0 gives an empty string.
                int len = -1;
                for (int i = 0; i < buff.Length; i++)
                {
                    if (buff[i] == 0)
                    {
                        len = i;
                        break;
                    }
                }
                if (len < 0) len = buff.Length;
                string s;
                if (len > 0)
                {
                    s = Encoding.ASCII.GetString(buff, 0, len);
                }
                else
                {
                    s = "";
                }
                this.Name = s;

                return true;

            }
        }

        /// <summary>
        /// One zoom history entry: a zoom factor stored as a double, followed by an offset
        /// coordinate.
        /// </summary>
        class TZoomRec
        {
            public double Zoom;
            public TCord Offset;

            public bool Load(Stream stream)
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(stream, System.Text.Encoding.Unicode);
                this.Zoom = br.ReadDouble();
                this.Offset = new TCord();
                this.Offset.Load(stream);

                return true;
            }
        }
    }
}
