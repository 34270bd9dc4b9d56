using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using OcadMapLibrary;

namespace OcdToXamlConverter
{
    //======================================================================
    //	Class:		OcdBaseFileReader
    //	Descr.:		The base class of the readers of the map file
    //              versions. It holds the file structures that all
    //              versions share and turns coordinates and symbol
    //              elements into WPF objects, on top of the geometry
    //              and point symbol classes of the OcadMapLibrary.
    //----------------------------------------------------------------------
    public abstract class OcdBaseFileReader
    {
        //..................................................................
        // Nested types
        //..................................................................
        //------------------------------------------------------------------
        //	Enum:		SymbolTypes
        //	Descr.:		The symbol types (Otp) of the file versions 9 and 10.
        //------------------------------------------------------------------
        protected enum SymbolTypes
        {
            Point = 1,
            Line = 2,
            Area = 3,
            Text = 4,
            LineText = 6,
            Rectangle = 7
        }

        //------------------------------------------------------------------
        //	Class:		TSymbolBlock
        //	Descr.:		A block of 256 symbol positions in the file.
        //------------------------------------------------------------------
        protected class TSymbolBlock
        {
            // Position of the next block (0 for the last block)
            public int NextBlock;

            // Positions of the symbols (0 for an empty entry)
            public int[] FilePos = new int[256];

            public bool Load(Stream stream)
            {
                // The reader is not disposed, because disposing a BinaryReader also closes the
                // stream it wraps, which would end all further reads from it.
                BinaryReader reader = new BinaryReader(stream);
                // Layout is one Int32 for the next block, then 256 Int32, 1028 bytes in all. A
                // short stream throws EndOfStreamException; this method never returns false.
                this.NextBlock = reader.ReadInt32();
                for (int i = 0; i < this.FilePos.Length; i++)
                {
                    this.FilePos[i] = reader.ReadInt32();
                }
                return true;
            }
        }

        //------------------------------------------------------------------
        //	Class:		TSymElt
        //	Descr.:		An element of a point, line or area symbol: 16 bytes
        //              (8 Int16), then stnPoly coordinates.
        //------------------------------------------------------------------
        protected class TSymElt
        {
            // 1 line, 2 area, 3 circle, 4 dot
            public short stType;
            public short stColor;
            public short stLineWidth;
            public short stDiameter;
            public short stnPoly;
            public TCord[] stPoly;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.stType = reader.ReadInt16();
                // The reads must keep this order and count, 8 Int16 or 16 bytes, so the stream
                // stands at the first coordinate when the loop starts.
                reader.ReadUInt16(); // stFlags, not used
                this.stColor = reader.ReadInt16();
                this.stLineWidth = reader.ReadInt16();
                this.stDiameter = reader.ReadInt16();
                this.stnPoly = reader.ReadInt16();
                reader.ReadInt16(); // stRes1
                reader.ReadInt16(); // stRes2
                // stnPoly must not be negative, since a negative size makes the array allocation
                // throw. Each coordinate that follows takes 8 bytes.
                this.stPoly = new TCord[this.stnPoly];
                for (int i = 0; i < this.stPoly.Length; i++)
                {
                    TCord cord = new TCord();
                    cord.Load(stream);
                    this.stPoly[i] = cord;
                }
                return true;
            }
        }

        //------------------------------------------------------------------
        //	Class:		TCord
        //	Descr.:		A point: two Int32 whose upper 24 bits are the
        //              coordinate in 0.01 mm and whose lower 8 bits are
        //              flags. XPos and YPos hold the decoded coordinates.
        //              XFlags: 1/2 Bezier control point, 4 no left line.
        //              YFlags: 1 corner, 2 first point of a hole,
        //              4 no right line.
        //------------------------------------------------------------------
        protected class TCord
        {
            public int XPos;
            public int YPos;
            public int XFlags;
            public int YFlags;

            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                int x = reader.ReadInt32();
                int y = reader.ReadInt32();
                // An arithmetic shift on a signed Int32, so negative coordinates keep their sign.
                // A raw value of -256 gives -1, and 0x00000A05 gives XPos 10 with XFlags 5. The
                // low byte is masked off separately below.
                this.XPos = x >> 8;
                this.YPos = y >> 8;
                this.XFlags = x & 0xFF;
                this.YFlags = y & 0xFF;
                return true;
            }
        }

        //------------------------------------------------------------------
        //	Class:		OcdPathHelper
        //	Descr.:		The path of a line object in WPF units, Y axis
        //              down, on a MapPathFigure of the OcadMapLibrary.
        //              Angles are in radians in the same frame.
        //------------------------------------------------------------------
        protected class OcdPathHelper
        {
            private MapPathFigure figure;
            private double length;
            private List<OcdSegment> ocdSegments;

            public OcdPathHelper(TCord[] poly)
                : this(GetMapPathFigure(poly, 0, poly.Length - 1))
            {
            }

            private OcdPathHelper(MapPathFigure figure)
            {
                this.figure = figure;
                this.length = figure.GetLength();
                this.ocdSegments = new List<OcdSegment>();
                Point start = figure.StartPoint;
                OcdSegment previous = null;
                for (int i = 0; i < figure.MapPathSegments.Count; i++)
                {
                    // Each segment links itself to the previous one, so corner tests and mean
                    // angles can look both ways along the chain.
                    previous = new OcdSegment(figure.MapPathSegments[i], start, previous);
                    this.ocdSegments.Add(previous);
                    // The next segment starts where this one ends, because a MapPathSegment holds
                    // only its end point.
                    start = figure.MapPathSegments[i].EndPoint;
                }
            }

            public double Length
            {
                get { return this.length; }
            }

            public Point Start
            {
                get { return this.figure.StartPoint; }
            }

            public Point End
            {
                get { return this.figure.GetEndPoint(); }
            }

            public List<OcdSegment> OcdSegments
            {
                get { return this.ocdSegments; }
            }

            public PathFigure GetPathFigure()
            {
                return this.figure.GetPathFigure();
            }

            // The outline, to be filled, of a line that narrows to a point
            // over distFromStart at the start and distToEnd at the end.
            public PathFigure GetPointedPath(double width, double distFromStart, double distToEnd)
            {
                return this.figure.GetPointedPath(width, distFromStart, distToEnd);
            }

            // The path moved sideways: to the left for offset > 0, to the
            // right for offset < 0; the no left/right line flags give gaps.
            public PathFigure GetShiftedPath(double offset)
            {
                return this.figure.GetShiftedPathFigure(offset);
            }

            // The parts of the path between its corner points.
            public List<OcdPathHelper> SplitByCorner()
            {
                List<MapPathFigure> figures = this.figure.SplitByCorner();
                List<OcdPathHelper> parts = new List<OcdPathHelper>();
                for (int i = 0; i < figures.Count; i++)
                {
                    // Each part gets its own segment chain. The first and last segments of a part
                    // have no neighbour, so their angles at the split corners are not averaged
                    // with the adjacent part.
                    parts.Add(new OcdPathHelper(figures[i]));
                }
                return parts;
            }

            public Point GetPointAtDistance(double distance)
            {
                Point? point = this.figure.GetPointAtLength(distance);
                if (point != null)
                {
                    return point.Value;
                }
                // before the start or, by rounding, past the end
                if (distance <= 0)
                {
                    return this.Start;
                }
                return this.End;
            }

            public double GetAngleAtDistance(double distance)
            {
                return this.figure.GetAngleAtLength(distance);
            }
        }

        //------------------------------------------------------------------
        //	Class:		OcdSegment
        //	Descr.:		A segment of an OcdPathHelper, from one point of
        //              the line (or Bezier curve) to the next.
        //------------------------------------------------------------------
        protected class OcdSegment
        {
            private MapPathSegment segment;
            private Point start;
            private OcdSegment previous;
            private OcdSegment next;

            internal OcdSegment(MapPathSegment segment, Point start, OcdSegment previous)
            {
                this.segment = segment;
                this.start = start;
                this.previous = previous;
                if (previous != null)
                {
                    previous.next = this;
                }
            }

            // The first point of a line is never a corner (as in the
            // OcadMapLibrary, its flags are not read).
            public bool IsStartCornerPoint
            {
                get { return (this.previous != null) && this.previous.IsEndCornerPoint; }
            }

            public bool IsEndCornerPoint
            {
                get { return this.segment.IsCornerPoint; }
            }

            public Point Start
            {
                get { return this.start; }
            }

            public Point End
            {
                get { return this.segment.EndPoint; }
            }

            // The direction at the start; at a corner (atCorner) the mean
            // of it and the direction at the end of the previous segment.
            public double GetAngleAtStart(bool atCorner)
            {
                double angle = this.segment.GetAngleAtStart(this.start);
                if (atCorner && (this.previous != null))
                {
                    // Passes false to the previous segment so it does not turn round and average
                    // with this one again. With true, the two calls would recurse without end.
                    // GetAngleAtEnd does the same towards the next segment.
                    angle = GetMeanAngle(this.previous.GetAngleAtEnd(false), angle);
                }
                return angle;
            }

            // The direction at the end; at a corner (atCorner) the mean
            // of it and the direction at the start of the next segment.
            public double GetAngleAtEnd(bool atCorner)
            {
                double angle = this.segment.GetAngleAtEnd(this.start);
                if (atCorner && (this.next != null))
                {
                    angle = GetMeanAngle(angle, this.next.GetAngleAtStart(false));
                }
                return angle;
            }
        }

        //..................................................................
        // Private attributes
        //..................................................................
        private bool isLoaded;

        //..................................................................
        // Properties
        //..................................................................
        protected bool IsLoaded
        {
            get { return this.isLoaded; }
            set { this.isLoaded = value; }
        }

        //..................................................................
        // Methods of the file versions
        //..................................................................
        //------------------------------------------------------------------
        //	Method:		CleanUp
        //	Descr.:		Releases the data read and sets IsLoaded to false.
        //------------------------------------------------------------------
        public abstract void CleanUp();

        //------------------------------------------------------------------
        //	Method:		LoadFile
        //	Descr.:		Reads the map from the stream and closes it.
        //------------------------------------------------------------------
        public abstract bool LoadFile(Stream stream);

        //------------------------------------------------------------------
        //	Method:		GetMainVersion
        //	Descr.:		The version of the file format (0 if not loaded).
        //------------------------------------------------------------------
        public abstract int GetMainVersion();

        //------------------------------------------------------------------
        //	Method:		GetSubVersion
        //	Descr.:		The sub-version of the file format (0 if not loaded).
        //------------------------------------------------------------------
        public abstract int GetSubVersion();

        //------------------------------------------------------------------
        //	Method:		GetScale
        //	Descr.:		The map scale (0 if not loaded).
        //------------------------------------------------------------------
        public abstract double GetScale();

        //------------------------------------------------------------------
        //	Method:		CreateMap
        //	Descr.:		Creates the WPF element of the map read.
        //------------------------------------------------------------------
        public abstract FrameworkElement CreateMap();

        //------------------------------------------------------------------
        //	Method:		GetColorDepth
        //	Descr.:		The Z index of a color number.
        //------------------------------------------------------------------
        protected abstract int GetColorDepth(int num);

        //------------------------------------------------------------------
        //	Method:		GetColor
        //	Descr.:		The WPF color of a color number.
        //------------------------------------------------------------------
        protected abstract Color GetColor(short num);

        //------------------------------------------------------------------
        //	Method:		GetVersionString
        //	Descr.:		The version as "main.sub", as MapInfo gives it.
        //------------------------------------------------------------------
        public string GetVersionString()
        {
            MapInfo info = new MapInfo();
            info.OcadMainVersion = this.GetMainVersion();
            info.OcadSubVersion = this.GetSubVersion();
            return info.GetOcadVersionString;
        }

        //..................................................................
        // Units and geometry
        //..................................................................
        //------------------------------------------------------------------
        //	Method:		GetLength
        //	Descr.:		Converts 0.01 mm to WPF units (1/96 inch), with
        //              the factor of the OcadMapLibrary.
        //------------------------------------------------------------------
        protected static double GetLength(double num)
        {
            // 2540 hundredths of a millimetre are one inch, so 2540 gives 96 units and 100 (1 mm)
            // gives about 3.78.
            return num * 96 / 2540;
        }

        //------------------------------------------------------------------
        //	Method:		GetAreaGeometry
        //	Descr.:		The geometry of an area object, Y axis down, with
        //              its holes cut out and its Bezier curves.
        //------------------------------------------------------------------
        protected static Geometry GetAreaGeometry(TCord[] poly)
        {
            return GetMapAreaGeometry(poly).GetGeometry();
        }

        //..................................................................
        // Symbols
        //..................................................................
        //------------------------------------------------------------------
        //	Method:		GetMainColorNum
        //	Descr.:		The color number of the first element, -1 (no
        //              color) for a symbol without elements.
        //------------------------------------------------------------------
        protected static int GetMainColorNum(TSymElt[] elts)
        {
            // Only the first element's color is taken, even when later elements use other colors.
            if (elts.Length == 0)
            {
                return -1;
            }
            return elts[0].stColor;
        }

        //------------------------------------------------------------------
        //	Method:		GetExtent
        //	Descr.:		The bounds of the symbol elements around the
        //              symbol's origin, at least that point. Circles are
        //              taken at full radius, which covers both settings
        //              of subtractStrokeWidth.
        //------------------------------------------------------------------
        protected Rect GetExtent(TSymElt[] elts)
        {
            Rect extent = this.CreateElementsGroup(elts, false).Bounds;
            // A drawing with no elements has empty bounds, so a zero-size rect at the origin is
            // returned instead.
            if (extent.IsEmpty)
            {
                return new Rect(0, 0, 0, 0);
            }
            // Makes the extent always contain the origin, even when all elements lie to one side
            // of it.
            extent.Union(new Point(0, 0));
            return extent;
        }

        //------------------------------------------------------------------
        //	Method:		CreatePointSymbol
        //	Descr.:		A control of zero size that draws the symbol
        //              elements around its origin (nothing for none).
        //------------------------------------------------------------------
        protected FrameworkElement CreatePointSymbol(TSymElt[] elts, bool subtractStrokeWidth)
        {
            CustomDrawingContainer container = new CustomDrawingContainer();
            container.Drawing = this.CreateElementsGroup(elts, subtractStrokeWidth);
            return container;
        }

        //------------------------------------------------------------------
        //	Method:		CreateElementsGroup
        //	Descr.:		The drawing of the symbol elements in symbol
        //              coordinates, Y axis down. subtractStrokeWidth:
        //              the circle diameter is the outer one (versions
        //              6 to 8), so half the line width is taken off the
        //              radius.
        //------------------------------------------------------------------
        protected Drawing CreateElementsGroup(TSymElt[] elts, bool subtractStrokeWidth)
        {
            DrawingGroup group = new DrawingGroup();
            DrawingContext context = group.Open();
            for (int i = 0; i < elts.Length; i++)
            {
                PointSymbolElement element = CreateElement(elts[i], subtractStrokeWidth);
                if (element != null)
                {
                    MapColor color = new MapColor();
                    color.ID = elts[i].stColor;
                    color.Color = this.GetColor(elts[i].stColor);
                    element.Draw(context, color);
                }
            }
            // The group's content is set only when the context is closed; returning before Close
            // would give an empty group.
            context.Close();
            return group;
        }

        //..................................................................
        // Private methods
        //..................................................................
        private static Point GetPoint(TCord cord)
        {
            // Y is negated because the file's Y axis points up and WPF's points down. A point at
            // (1000, 1000) in 0.01 mm becomes about (37.8, -37.8).
            return new Point(GetLength(cord.XPos), -GetLength(cord.YPos));
        }

        // The figure of the points startIndex to endIndex.
        private static MapPathFigure GetMapPathFigure(TCord[] poly, int startIndex, int endIndex)
        {
            MapPathFigure figure = new MapPathFigure();
            figure.StartPoint = GetPoint(poly[startIndex]);
            for (int i = startIndex + 1; i <= endIndex; i++)
            {
                MapPathSegment segment;
                if ((poly[i].XFlags & 1) == 1)
                {
                    // two control points, then the end point
                    if (i + 2 > endIndex)
                    {
                        // A curve whose end point is missing ends the figure here. The remaining
                        // points are dropped, not drawn as lines.
                        break;
                    }
                    segment = new MapBezierSegment(GetPoint(poly[i]), GetPoint(poly[i + 1]), GetPoint(poly[i + 2]));
                    // Moves i to the end point of the curve, so the flags below and the next
                    // segment are read from that point and not from a control point.
                    i += 2;
                }
                else
                {
                    segment = new MapLineSegment(GetPoint(poly[i]));
                }
                // the flags of the end point
                segment.IsLeftStroked = (poly[i].XFlags & 4) == 0;
                segment.IsCornerPoint = (poly[i].YFlags & 1) == 1;
                segment.IsRightStroked = (poly[i].YFlags & 4) == 0;
                figure.MapPathSegments.Add(segment);
            }
            return figure;
        }

        // The main figure and the holes; a hole starts at a point with
        // the hole flag.
        private static MapAreaGeometry GetMapAreaGeometry(TCord[] poly)
        {
            MapAreaGeometry area = new MapAreaGeometry();
            int start = 0;
            // i runs one past the last index so that the last figure is closed too. i ==
            // poly.Length is tested first, so poly[i] is never read out of range. Starting at 1
            // means point 0 always opens the main figure, even if it carries the hole flag. An
            // empty poly leaves MainFigure unset.
            for (int i = 1; i <= poly.Length; i++)
            {
                if ((i == poly.Length) || ((poly[i].YFlags & 2) == 2))
                {
                    MapPathFigure figure = GetMapPathFigure(poly, start, i - 1);
                    // Only the run of points starting at index 0 becomes the main figure; every
                    // later run is a hole.
                    if (start == 0)
                    {
                        area.MainFigure = figure;
                    }
                    else
                    {
                        area.Holes.Add(figure);
                    }
                    start = i;
                }
            }
            return area;
        }

        // The OcadMapLibrary model of one symbol element, null for an
        // element without points or of an unknown type.
        private static PointSymbolElement CreateElement(TSymElt elt, bool subtractStrokeWidth)
        {
            // Circles and dots read stPoly[0], so an element without points is skipped here rather
            // than read out of range.
            if (elt.stPoly.Length == 0)
            {
                return null;
            }
            MapColorRef color = new MapColorRef(elt.stColor);
            switch (elt.stType)
            {
                case 1:
                    PointSymbolLine line = new PointSymbolLine();
                    line.Data = GetMapPathFigure(elt.stPoly, 0, elt.stPoly.Length - 1);
                    line.StrokeColor = color;
                    line.StrokeThickness = GetLength(elt.stLineWidth);
                    return line;
                case 2:
                    PointSymbolArea area = new PointSymbolArea();
                    area.Data = GetMapAreaGeometry(elt.stPoly);
                    area.FillColor = color;
                    return area;
                case 3:
                    PointSymbolEllipse circle = new PointSymbolEllipse();
                    // With a diameter of 200 and a line width of 20, the radius is 7.56 / 2 =
                    // 3.78. After taking off half the stroke of 0.76, it is 3.40.
                    double radius = GetLength(elt.stDiameter) / 2;
                    if (subtractStrokeWidth)
                    {
                        radius -= GetLength(elt.stLineWidth) / 2;
                    }
                    // Only the first point is used as the centre; any further points are ignored.
                    circle.Center = GetPoint(elt.stPoly[0]);
                    circle.Radius = radius;
                    circle.StrokeColor = color;
                    circle.StrokeThickness = GetLength(elt.stLineWidth);
                    return circle;
                case 4:
                    PointSymbolFilledEllipse dot = new PointSymbolFilledEllipse();
                    dot.Center = GetPoint(elt.stPoly[0]);
                    dot.Radius = GetLength(elt.stDiameter) / 2;
                    dot.FillColor = color;
                    return dot;
            }
            // Types other than 1 to 4 give null, and CreateElementsGroup draws nothing for them.
            return null;
        }

        // The direction halfway between two directions (radians).
        private static double GetMeanAngle(double angle1, double angle2)
        {
            // Averages the unit vectors rather than the numbers, so directions on either side of
            // the ±π seam average correctly. For example, π - 0.1 and -π + 0.1 give π, not 0. For
            // exactly opposite directions both sums are near zero and the result carries no
            // meaningful direction.
            return Math.Atan2(Math.Sin(angle1) + Math.Sin(angle2), Math.Cos(angle1) + Math.Cos(angle2));
        }
    }
}
