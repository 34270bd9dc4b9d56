using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media;
using System.Windows;

namespace OcadMapLibrary
{
    /// <summary>
    /// Base class for reading a map file.
    /// </summary>
    public abstract class OcadBaseFileReader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OcadBaseFileReader"/> class.
        /// </summary>
        public OcadBaseFileReader()
        {
            this.isLoaded = false;
        }

        #region IsLoaded
        private bool isLoaded;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is loaded.
        /// </summary>
        /// <value>Is <c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }
        #endregion

        #region MapInfo
        /// <summary>
        /// Gets the map info.
        /// </summary>
        /// <returns></returns>
        public abstract MapInfo GetMapInfo();
        #endregion

        #region Load/Unload Map
        /// <summary>
        /// Loads the map.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public abstract bool LoadMap(Stream stream);
        /// <summary>
        /// Unloads the map.
        /// </summary>
        /// <returns></returns>
        public abstract void UnloadMap();
        #endregion

        #region Colors
        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <returns></returns>
        public abstract List<MapColor> GetColors();
        #endregion
        #region Symbols
        /// <summary>
        /// Gets the symbols.
        /// </summary>
        /// <returns></returns>
        public abstract List<MapSymbol> GetSymbols();
        #endregion
        #region Objects
        /// <summary>
        /// Gets the objects.
        /// </summary>
        /// <returns></returns>
        public abstract List<MapObject> GetObjects();
        #endregion
        #region SymbolBlock
        /// <summary>
        /// Structure of a SymbolBlock inside an ocad file.
        /// </summary>
        protected class TSymbolBlock
        {
            /// <summary>
            /// Loads the specified stream.
            /// </summary>
            /// <param name="stream">The stream.</param>
            /// <returns></returns>
            public bool Load(Stream stream)
            {
                // Reads NextBlock and then 256 Int32 file positions, 1028 bytes in all, in this
                // order. The reader is never disposed, so the stream stays open for the caller.
                var r = new System.IO.BinaryReader(stream);
                this.NextBlock = r.ReadInt32();
                for (int i = 0; i < FilePos.Length; i++)
                {
                    this.FilePos[i] = r.ReadInt32();
                }
                return true;
            }
            /// <summary>
            /// The pointer to the next block.
            /// </summary>
            public int NextBlock;
            /// <summary>
            /// 256 SymbolPointers
            /// </summary>
            public int[] FilePos = new int[256];
        }
        #endregion
        #region Units

        /// <summary>
        /// Base length unit of OCAD files.
        /// </summary>
        protected static double BaseLengthUnit = 0.03779527559055118;

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <param name="num">The number.</param>
        /// <returns></returns>
        protected static double GetLength(double num)
        {
            // Scales a raw file length to drawing units. For example, 100 raw units give 100 *
            // 0.0378, about 3.78.
            return BaseLengthUnit * num;
        }
        #endregion
        #region Common Methods
        /// <summary>
        /// Flagses to line join.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        protected static PenLineJoin FlagsToLineJoin(UInt16 flags)
        {
            // Bit 0 wins over bit 2, so flags 0x0005 give Round. With neither bit set the join is
            // Bevel.
            if ((flags & 0x0001) == 0x0001)
                return PenLineJoin.Round;
            if ((flags & 0x0004) == 0x0004)
                return PenLineJoin.Miter;
            return PenLineJoin.Bevel;
        }
        #endregion
        #region TSymElt
        /// <summary>
        /// Structure of a symbol element inside an OCAD file
        /// </summary>
        protected class TSymElt
        {
            //Size: 16 Bytes
            /// <summary>
            /// The symbol type.
            /// </summary>
            public Int16 stType;
            public UInt16 stFlags;
            /// <summary>
            /// The color.
            /// </summary>
            public Int16 stColor;
            /// <summary>
            /// Width of the line.
            /// </summary>
            public Int16 stLineWidth;
            /// <summary>
            /// The diameter, used by ellipses.
            /// </summary>
            public Int16 stDiameter;
            /// <summary>
            /// Number of coordinate pairs that follow the 16-byte header. Load sizes stPoly from
            /// it, so a negative count makes the allocation throw.
            /// </summary>
            public Int16 stnPoly;
            /// <summary>
            /// Unused. *[Not in OCAD File Description, only in helpfile1.5]*
            /// </summary>
            public Int16 stRes1;
            /// <summary>
            /// Unused. *[Not in OCAD File Description, only in helpfile1.5]*
            /// </summary>
            public Int16 stRes2;
            /// <summary>
            /// Holds stnPoly pairs of 8 bytes each, read right after the header.
            /// </summary>
            public TCord[] stPoly;
            /// <summary>
            /// Loads the specified stream.
            /// </summary>
            /// <param name="stream">The stream.</param>
            /// <returns></returns>
            public bool Load(Stream stream)
            {
                // These reads follow the on-file layout: eight Int16 values (16 bytes), then the
                // coordinate pairs. Changing their order misaligns every later field.
                var r = new System.IO.BinaryReader(stream);
                this.stType = r.ReadInt16();
                this.stFlags = r.ReadUInt16();
                this.stColor = r.ReadInt16();
                this.stLineWidth = r.ReadInt16();
                this.stDiameter = r.ReadInt16();
                this.stnPoly = r.ReadInt16();
                this.stRes1 = r.ReadInt16();
                this.stRes2 = r.ReadInt16();
                this.stPoly = new TCord[this.stnPoly];
                for (int i = 0; i < this.stPoly.Length; i++)
                {
                    TCord pair = new TCord();
                    pair.Load(stream);
                    this.stPoly[i] = pair;
                }
                return true;
            }
        }
        #endregion
        #region TCord
        /// <summary>
        /// One coordinate pair read as two Int32 values. The low 8 bits of x and y carry point
        /// flags, and the bits above them hold the position.
        /// </summary>
        protected class TCord
        {
            //POINTLIST: this is not a standard struct, it is from myself!
            //  int[,]        Point                [nCoord]   // Point coordinates in 1/100 mm
            public int x;
            public int y;
            /// <summary>
            /// Loads the specified stream.
            /// </summary>
            /// <param name="stream">The stream.</param>
            /// <returns></returns>
            public bool Load(Stream stream)
            {
                var r = new System.IO.BinaryReader(stream);
                this.x = r.ReadInt32();
                this.y = r.ReadInt32();
                return true;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Converts a coordinate to a point.
        /// </summary>
        /// <param name="coord">The coordinate.</param>
        /// <returns></returns>
        protected static Point ConvertToPoint(TCord coord)
        {
            // The arithmetic shift by 8 drops the flag byte and keeps the sign. For example, x =
            // 25600 gives 100 raw units, about 3.78. Y is negated because WPF's Y axis grows
            // downward.
            return new Point()
            {
                X = GetLength(coord.x >> 8),
                Y = -GetLength(coord.y >> 8)
            }; ;
        }
        /// <summary>
        /// Determines whether this coordinate is the first curve point.
        /// </summary>
        /// <param name="coord">The coord.</param>
        /// <returns></returns>
        private static bool IsFirstCurvePoint(TCord coord)
        {
            // The left and right shifts by 24 isolate the sign-extended flag byte of x. Only bit 0
            // is tested, which marks the start of a curve.
            int tmp = coord.x << 24;
            tmp = tmp >> 24;
            if ((tmp & 1) == 1)//test on curve start
                return true;
            return false;
        }
        private static void SetSegmentFlags(MapPathSegment segment, TCord cord)
        {
            // In x, bit 2 clears the left stroke. In y, bit 0 marks a corner, bit 2 clears the
            // right stroke and bit 3 marks a dash point. Corner and dash are only ever set to true
            // here.
            int tmp = cord.x << 24;
            tmp = tmp >> 24;
            
            //testflags links
            if ((tmp & 4) == 4)
            {
                segment.IsLeftStroked = false;
            }
            else
            {
                segment.IsLeftStroked = true;
            }

            tmp = cord.y << 24;
            tmp = tmp >> 24;
            if ((tmp & 1) == 1)
            {
                segment.IsCornerPoint = true;
                
            }
            //testflags rechts
            if ((tmp & 4) == 4)
            {
                segment.IsRightStroked = false;
            }
            else
            {
                segment.IsRightStroked = true;
            }
            if ((tmp & 8) == 8)
            {
                    segment.IsDashPoint = true;
            }

        }

        /// <summary>
        /// Converts the coordinates to a rectangle.
        /// </summary>
        /// <param name="coords">The coordinates.</param>
        /// <returns></returns>
        protected static Rect ConvertToRect(TCord[] coords)
        {
            // Needs at least four points, but only points 0, 2 and 3 are read. Point 3 gives the
            // origin, and the span from point 0 to point 2 gives the size, with the Y difference
            // reversed because ConvertToPoint negates Y.
            if (coords.Length < 4)
                return Rect.Empty;
            Point p = ConvertToPoint(coords[3]);
            Point p0, p1;

            var x = p.X;
            var y = p.Y;

            p0 = ConvertToPoint(coords[0]);
            p1 = ConvertToPoint(coords[2]);
            var width = p1.X - p0.X;
            var height = p0.Y - p1.Y;
            // Negative spans are moved into the origin because the Rect constructor rejects a
            // negative width or height.
            if (width < 0)
            {
                x = x + width;
                width = -width;
            }
            if (height < 0)
            {
                y = y + height;
                height = -height;
            }
            return new Rect(x, y, width, height);
        }
        /// <summary>
        /// Converts the coordinates to a map path figure.
        /// </summary>
        /// <param name="coords">The coords.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="endIndex">The end index.</param>
        /// <returns></returns>
        protected static MapPathFigure ConvertToMapPathFigure(TCord[] coords, int startIndex, int endIndex)
        {
            // Builds one figure from coords[startIndex..endIndex] inclusive. The first point
            // becomes StartPoint and is not added as a segment. An empty array returns an empty
            // figure.
            MapPathFigure mpf = new MapPathFigure();
            if (coords.Length == 0)
                return mpf;
            mpf.StartPoint = ConvertToPoint(coords[startIndex]);
            for (int j = startIndex + 1; j <= endIndex; j++)
            {
                // A curve-start point and the next two points form one Bezier, whose flags come
                // from the third point. For example, at j = 4 points 4, 5 and 6 form the curve and
                // the loop resumes at 7.
                if (IsFirstCurvePoint(coords[j]))//test on curve start
                {
                    // Stops the figure when coords[j + 2] would fall outside the array, and the
                    // remaining points are dropped.
                    if (j >= (coords.Length - 2))
                        break;
                    var bezier = new MapBezierSegment(ConvertToPoint(coords[j]),
                        ConvertToPoint(coords[j + 1]), ConvertToPoint(coords[j + 2]));
                    SetSegmentFlags(bezier, coords[j + 2]);
                    mpf.MapPathSegments.Add(bezier);
                    j += 2;
                }
                else
                {
                    MapLineSegment segment = new MapLineSegment(ConvertToPoint(coords[j]));
                    SetSegmentFlags(segment, coords[j]);
                    mpf.MapPathSegments.Add(segment);
                }
            }
            return mpf;
        }
        /// <summary>
        /// Converts the coordinates to a map path figure.
        /// </summary>
        /// <param name="coords">The coords.</param>
        /// <returns></returns>
        protected static MapPathFigure ConvertToMapPathFigure(TCord[] coords)
        {
            // With an empty array endIndex is -1, but the overload returns before indexing.
            return ConvertToMapPathFigure(coords, 0, coords.Length - 1);
        }
        
        /// <summary>
        /// Determines whether this coordinate is the first hole point.
        /// </summary>
        /// <param name="coord">The coord.</param>
        /// <returns></returns>
        private static bool IsFirstHolePoint(TCord coord)
        {
            // Bit 1 of y's flag byte marks the first point of a hole.
            int tmp = coord.y << 24;
            tmp = tmp >> 24;
            if ((tmp & 2) == 2)//test on hole start
                return true;
            return false;
        }
        /// <summary>
        /// Converts the coordinates to a map area geometry.
        /// </summary>
        /// <param name="coords">The coords.</param>
        /// <returns></returns>
        protected static MapAreaGeometry ConvertToMapAreaGeometry(TCord[] coords)
        {
            // Points before the first hole flag form the main figure. Each flagged point opens a
            // hole that runs to the point before the next flag, or to the end. For example, flags
            // at 5 and 9 in 12 points give main 0–4 and holes 5–8 and 9–11.
            MapAreaGeometry mag = new MapAreaGeometry();

            if (coords.Length == 0)
                return mag;

            int startPoint = -1;
            for (int i = 0; i < coords.Length; i++)
            {
                if (IsFirstHolePoint(coords[i]))//test on hole start
                {
                    startPoint = i;
                    break;
                }
            }

            // If point 0 carries the hole flag, no main figure is set and all points go into
            // holes.
            if (startPoint > 0)
            {
                mag.MainFigure = ConvertToMapPathFigure(coords, 0, startPoint - 1);
            }

            if (startPoint == -1)
            {
                mag.MainFigure = ConvertToMapPathFigure(coords);
                return mag;
            }

            int currentStartIndex = startPoint;
            for (int j = startPoint+1; j < coords.Length; j++)
            {
                if (IsFirstHolePoint(coords[j]))//test on hole start
                {
                    mag.Holes.Add(ConvertToMapPathFigure(coords, currentStartIndex, j-1));
                    currentStartIndex = j;
                }

            }
            // The last hole always runs to the final point.
            mag.Holes.Add(ConvertToMapPathFigure(coords, currentStartIndex, coords.Length - 1));
            return mag;
        }
        #endregion

        #region CreateElement
        /// <summary>
        /// Creates the map symbol from a symbol element.
        /// </summary>
        /// <param name="elt">The elt.</param>
        /// <returns></returns>
        protected PointSymbolElement CreateElement(TSymElt elt, bool subtractStrokeWidth)
        {
            // Type 1 maps to a line, 2 to an area, 3 to a stroked circle and 4 to a filled circle.
            // Any other type, or an element without coordinates, yields null.
            MapColorRef mcr = new MapColorRef();
            mcr.MapColorID = elt.stColor;
            
            if (elt.stPoly.Length > 0)
            {
                switch (elt.stType)
                {
                    //line element
                    case 1:
                        PointSymbolLine psl = new PointSymbolLine();
                        MapPathFigure mpf = ConvertToMapPathFigure(elt.stPoly);
                        psl.StrokeColor = mcr;
                        psl.StrokeThickness = GetLength(elt.stLineWidth);
                        psl.Data = mpf;
                        return psl;
                    //area element
                    case 2:
                        PointSymbolArea psa = new PointSymbolArea();
                        MapAreaGeometry mag = ConvertToMapAreaGeometry(elt.stPoly);
                        psa.FillColor = mcr;
                        psa.Data = mag;
                        return psa;
                    //circle element
                    case 3:
                        PointSymbolEllipse pse = new PointSymbolEllipse();
                        // Circles use only the first coordinate, as the center.
                        Point center = ConvertToPoint(elt.stPoly[0]);
                        double radius;
                        // With subtractStrokeWidth, half the line width is taken off so the outer
                        // edge of the stroke lies at the diameter. For example, diameter 200 and
                        // width 40 give 80 raw units, about 3.02.
                        if (subtractStrokeWidth)
                        {
                            radius = GetLength(elt.stDiameter) / 2 - GetLength(elt.stLineWidth) / 2;
                        }
                        else
                        {
                            radius = GetLength(elt.stDiameter) / 2;
                        }
                        pse.Center = center;
                        pse.Radius = radius;
                        pse.StrokeThickness = GetLength(elt.stLineWidth);
                        pse.StrokeColor = mcr;
                        return pse;
                    
                    //filled circle element
                    case 4:
                        PointSymbolFilledEllipse psf = new PointSymbolFilledEllipse();
                         center = ConvertToPoint(elt.stPoly[0]);
                        psf.FillColor = mcr;
                        psf.Center = center;
                        // Filled circles never subtract a stroke width.
                        psf.Radius = GetLength(elt.stDiameter) / 2;
                        return psf;
                }
            }
            return null;
        }
        /// <summary>
        /// Creates the map symbol from a symbol element.
        /// </summary>
        /// <param name="elts">The symbol elements.</param>
        /// <returns></returns>
        protected PointSymbol CreatePointSymbol(TSymElt[] elts, bool subtractStrokeWidth)
        {
            // No elements yield null. Elements that CreateElement cannot map are skipped, so the
            // symbol returned may still hold none.
            if (elts.Length == 0)
                return null;
            PointSymbol ps = new PointSymbol();
            for (int j = 0; j < elts.Length; j++)
            {
                var newMapPointSymbolElement = CreateElement(elts[j], subtractStrokeWidth);
                if(newMapPointSymbolElement != null)
                    ps.PointSymbolElements.Add(newMapPointSymbolElement);
            }
            return ps;
        }
        #endregion
    }
}
