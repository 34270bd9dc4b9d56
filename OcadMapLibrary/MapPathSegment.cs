/*
 * Models one piece of a map path, either a straight line or a cubic Bezier curve, that stores only
 * its end point and takes its start point from the caller on every call. Each subclass answers
 * length, angle and point-at-distance queries, splits itself, flattens itself into lines and
 * converts itself to a WPF PathSegment. Clones and splits carry the stroke, corner and dash flags
 * along. The Bezier class caches its length for one start point and clears that cache through
 * DataChanged whenever a setter changes a geometry point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OcadMapLibrary
{
    /// <summary>
    /// Every geometric method takes startPoint explicitly because the segment does not store it;
    /// the same segment given another start point describes another curve.
    /// </summary>
    public abstract class MapPathSegment
    {
        private Point endPoint;
        public Point EndPoint
        {
            get { return endPoint; }
            // DataChanged runs before the field is assigned and only when the value really
            // changes, so an override cannot read the new value there; the Bezier override only
            // clears its cache.
            set {
                if (endPoint != value)
                {
                    this.DataChanged();
                }
                endPoint = value;
            }
        }

        private bool isLeftStroked;
        public bool IsLeftStroked
        {
            get { return isLeftStroked; }
            set { isLeftStroked = value; }
        }

        private bool isRightStroked;
        public bool IsRightStroked
        {
            get { return isRightStroked; }
            set { isRightStroked = value; }
        }

        private bool isCornerPoint;
        public bool IsCornerPoint
        {
            get { return isCornerPoint; }
            set { isCornerPoint = value; }
        }

        private bool isDashPoint;
        public bool IsDashPoint
        {
            get { return isDashPoint; }
            set { isDashPoint = value; }
        }

        /// <summary>
        /// The angle methods return radians from Math.Atan2, and each returns 0 when its direction
        /// vector has zero length.
        /// </summary>
        public abstract double GetLength(Point startPoint);
        public abstract bool HasLength(Point startPoint);
        public abstract double GetAngleAtLength(Point startPoint, double length);
        public abstract double GetAngleAtStart(Point startPoint);
        public abstract double GetAngleAtEnd(Point startPoint);
        public abstract Point? GetPointAtLength(Point startPoint, double length);
        public abstract System.Windows.Media.PathSegment GetPathSegment();
        public abstract List<MapPathSegment> SplitAtLength(Point startPoint, double length);
        public abstract List<MapLineSegment> Flatten(Point startPoint);
        public abstract MapPathSegment Clone();
        public abstract void Reverse(Point oldStartPoint);

        /// <summary>
        /// Copies the end point and the four flags shared by both subclasses; each subclass Clone
        /// calls it after setting its own fields.
        /// </summary>
        protected void PopulateCloneBase(MapPathSegment clone)
        {
            clone.EndPoint = this.EndPoint;
            clone.IsCornerPoint = this.IsCornerPoint;
            clone.IsDashPoint = this.IsDashPoint;
            clone.IsLeftStroked = this.IsLeftStroked;
            clone.IsRightStroked = this.IsRightStroked;
        }

        virtual protected void DataChanged()
        {
        }
    }

    /// <summary>
    /// Cubic Bezier from the caller's start point through Control1 and Control2 to EndPoint; most
    /// queries map a distance to the curve parameter t by measuring a polyline approximation.
    /// </summary>
    public class MapBezierSegment : MapPathSegment
    {
        public MapBezierSegment()
        {
        }

        private Point control1;
        public Point Control1
        {
            get { return control1; }
            set {
                if (control1 != value)
                {
                    this.DataChanged();
                }
                control1 = value;
            }
        }

        private Point control2;
        public Point Control2
        {
            get { return control2; }
            set {
                if (control2 != value)
                {
                    this.DataChanged();
                }
                control2 = value;
            }
        }

        public MapBezierSegment(Point control1, Point control2, Point endPoint)
        {
            this.Control1 = control1;
            this.Control2 = control2;
            this.EndPoint = endPoint;
        }

        /// <summary>
        /// Length memo for one start point, reused only while the start point matches and no
        /// geometry setter has fired since.
        /// </summary>
        private double? cachedLength = null;
        private Point cachedStartPoint;

        protected override void DataChanged()
        {
            this.cachedLength = null;
        }

        /// <summary>
        /// Recomputes through GetPartialLength over the whole curve (t = 1) when the cache is empty
        /// or was filled for another start point, then stores that start point with it.
        /// </summary>
        public override double GetLength(Point startPoint)
        {
            if (this.cachedLength.HasValue && startPoint == this.cachedStartPoint)
            {
                return this.cachedLength.Value;
            }

            this.cachedLength = GetPartialLength(startPoint, 1);
            this.cachedStartPoint = startPoint;
            return this.cachedLength.Value;
        }

        /// <summary>
        /// True when the end point or either control point differs from the start, so a loop that
        /// returns to its start still counts as having length.
        /// </summary>
        public override bool HasLength(Point startPoint)
        {
            double length = System.Windows.Point.Subtract(EndPoint, startPoint).Length;
            if (length > 0 || this.Control1 != startPoint || this.Control2 != startPoint)
            {
                return true;
            }
            return false;
        }

        public override double GetAngleAtLength(Point startPoint, double length)
        {
            double t = GetTAtDistance(startPoint, length);
            return GetAngleAtT(startPoint, t);
        }

        /// <summary>
        /// Uses the first control point as the tangent direction; if Control1 equals the start
        /// point it returns 0 rather than looking at Control2.
        /// </summary>
        public override double GetAngleAtStart(Point startPoint)
        {
            Vector vec = Point.Subtract(this.Control1, startPoint);
            if (vec.Length == 0)
            {
                return 0;
            }
            return Math.Atan2(vec.Y, vec.X);
        }

        /// <summary>
        /// Mirrors GetAngleAtStart with the direction from Control2 to EndPoint.
        /// </summary>
        public override double GetAngleAtEnd(Point startPoint)
        {
            Vector vec = Point.Subtract(EndPoint, this.Control2);
            if (vec.Length == 0)
            {
                return 0;
            }
            return Math.Atan2(vec.Y, vec.X);
        }

        public override PathSegment GetPathSegment()
        {
            BezierSegment bezierSeg = new BezierSegment(this.Control1, this.Control2, this.EndPoint, true);
            return bezierSeg;
        }

        /// <summary>
        /// Returns an empty list for a non-positive length and a single clone when the length
        /// reaches the total; otherwise two Bezier halves meeting at the point found by
        /// GetTAtDistance. The second half's start is implicit: it is the first half's EndPoint.
        /// </summary>
        public override List<MapPathSegment> SplitAtLength(Point startPoint, double length)
        {
            List<MapPathSegment> result = new List<MapPathSegment>();

            if (length <= 0)
            {
                return result;
            }

            double totalLength = this.GetLength(startPoint);
            if (length >= totalLength)
            {
                result.Add(this.Clone());
                return result;
            }

            double t = this.GetTAtDistance(startPoint, length);
            MapBezierSegment firstCurve, secondCurve;
            // a0 to a3 are the power-basis coefficients, so the curve is a0 + a1 t + a2 t^2 + a3
            // t^3.
            Vector a0 = this.a0(startPoint);
            Vector a1 = this.a1(startPoint);
            Vector a2 = this.a2(startPoint);
            Vector a3 = this.a3(startPoint);

            // Restricting the curve to [0, t] substitutes t times s for the parameter, which
            // scales each coefficient by the matching power of t; GetP0 to GetP3 then turn them
            // back into control points.
            Vector a0Mult = Vector.Multiply(a0, 1);
            Vector a1Mult = Vector.Multiply(a1, t);
            Vector a2Mult = Vector.Multiply(a2, t * t);
            Vector a3Mult = Vector.Multiply(a3, t * t * t);
            Vector p0 = this.GetP0(a0Mult, a1Mult, a2Mult, a3Mult);
            Vector p1 = this.GetP1(a0Mult, a1Mult, a2Mult, a3Mult);
            Vector p2 = this.GetP2(a0Mult, a1Mult, a2Mult, a3Mult);
            Vector p3 = this.GetP3(a0Mult, a1Mult, a2Mult, a3Mult);

            // Cloning keeps every flag, so both halves carry the original's IsCornerPoint and
            // IsDashPoint.
            firstCurve = (MapBezierSegment)this.Clone();
            firstCurve.Control1 = new Point(p1.X, p1.Y);
            firstCurve.Control2 = new Point(p2.X, p2.Y);
            firstCurve.EndPoint = new Point(p3.X, p3.Y);

            // For [t, 1] the parameter becomes t + (1 - t) s: the constant term is the point at t,
            // the linear term is (1 - t) times the derivative at t, and the higher terms scale by
            // powers of (1 - t).
            a0Mult = Vector.Add(Vector.Add(Vector.Add(a0, Vector.Multiply(t, a1)), Vector.Multiply(t*t, a2)), Vector.Multiply(t * t * t, a3));
            a1Mult = Vector.Multiply(1 - t, Vector.Add(Vector.Add(a1, Vector.Multiply(2 * t, a2)), Vector.Multiply(3 * t * t, a3)));
            a2Mult = Vector.Multiply((1 - t) * (1 - t), Vector.Add(a2, Vector.Multiply(3 * t, a3)));
            a3Mult = Vector.Multiply(a3, (1 - t) * (1 - t) * (1 - t));
            p0 = this.GetP0(a0Mult, a1Mult, a2Mult, a3Mult);
            p1 = this.GetP1(a0Mult, a1Mult, a2Mult, a3Mult);
            p2 = this.GetP2(a0Mult, a1Mult, a2Mult, a3Mult);
            p3 = this.GetP3(a0Mult, a1Mult, a2Mult, a3Mult);

            secondCurve = (MapBezierSegment)this.Clone();
            secondCurve.Control1 = new Point(p1.X, p1.Y);
            secondCurve.Control2 = new Point(p2.X, p2.Y);
            secondCurve.EndPoint = new Point(p3.X, p3.Y);

            result.Add(firstCurve);
            result.Add(secondCurve);

            return result;
        }

        /// <summary>
        /// Samples at evenly spaced t, not at even arc length. The step count is length / 4 held
        /// between 20 and 100, so a 200-unit curve gives 50 lines: 49 interior points plus the
        /// exact EndPoint.
        /// </summary>
        public override List<MapLineSegment> Flatten(Point startPoint)
        {
            double length = GetLength(startPoint);
            int subdivideCount = (int)Math.Min(100, Math.Max(20, length / 4));
            List<MapLineSegment> result = new List<MapLineSegment>();

            double dx = 1.0 / subdivideCount;
            Point point;
            for (int k = 1; k < subdivideCount; k++)
            {
                point = this.GetPointAtT(startPoint, dx * k);
                MapLineSegment lineSeg = new MapLineSegment(point);
                lineSeg.IsLeftStroked = this.IsLeftStroked;
                lineSeg.IsRightStroked = this.IsRightStroked;
                result.Add(lineSeg);
            }

            // Only the last line gets the corner and dash flags, since those belong to the
            // original end point; every line keeps both stroke flags.
            MapLineSegment lastSeg = new MapLineSegment(EndPoint);
            lastSeg.IsLeftStroked = this.IsLeftStroked;
            lastSeg.IsRightStroked = this.IsRightStroked;
            lastSeg.IsCornerPoint = this.IsCornerPoint;
            lastSeg.IsDashPoint = this.IsDashPoint;
            result.Add(lastSeg);

            return result;
        }

        /// <summary>
        /// The length cache is not copied; the clone measures itself on first use.
        /// </summary>
        public override MapPathSegment Clone()
        {
            MapBezierSegment clone = new MapBezierSegment(); 
            clone.Control1 = this.Control1;
            clone.Control2 = this.Control2;
            PopulateCloneBase(clone);
            return clone;
        }

        /// <summary>
        /// Turns the segment round in place: the old start becomes the end and the controls swap.
        /// The old EndPoint is overwritten, so a caller must read it beforehand to use it as the
        /// new start point.
        /// </summary>
        public override void Reverse(Point oldStartPoint)
        {
            this.EndPoint = oldStartPoint;
            Point point = this.Control1;
            this.Control1 = this.Control2;
            this.Control2 = point;
        }

        private Vector PointToVector(Point point)
        {
            return new Vector(point.X, point.Y);
        }

        /// <summary>
        /// Evaluates the Bernstein form; t at or beyond 0 or 1 returns the exact start or end
        /// point.
        /// </summary>
        private Point GetPointAtT(Point startPoint, double t)
        {
            if (t <= 0)
            {
                return startPoint;
            }

            if (t >= 1)
            {
                return EndPoint;
            }

            Vector vec = Vector.Multiply(Math.Pow(1 - t, 3), PointToVector(startPoint)) +
                Vector.Multiply(3 * Math.Pow(1 - t, 2) * t, PointToVector(Control1)) +
                Vector.Multiply(3 * Math.Pow(t, 2) * (1 - t), PointToVector(Control2)) +
                Vector.Multiply(Math.Pow(t, 3), PointToVector(EndPoint));
            return new Point(vec.X, vec.Y);
        }

        /// <summary>
        /// Sums chord lengths over n equal steps in t from 0 to t. n is the straight distance from
        /// the start to the point at t divided by 10, held between 10 and 100: a 500-unit chord
        /// gives 50 steps, a 50-unit chord 10. Chords cut across the curve, so the sum never
        /// exceeds the true arc length.
        /// </summary>
        private double GetPartialLength(Point startPoint, double t)
        {
            Point endPoint = this.GetPointAtT(startPoint, t);
            int n = (int)Math.Min(100, Math.Max(10, Point.Subtract(startPoint, endPoint).Length / 10)); ;
            double length = 0;
            double dt = t / n;
            Point prev = startPoint;
            Point pt;
            for (int i = 1; i <= n; i++)
            {
                pt = this.GetPointAtT(startPoint, i * dt);
                length += Point.Subtract(prev, pt).Length;
                prev = pt;
            }
            return length;
        }

        /// <summary>
        /// Maps a distance along the curve to t. It first guesses t = distance / length as if speed
        /// were constant, then bisects on the side the measured partial length points to. Example:
        /// length 100 and distance 25 give t = 0.25; if the curve up to 0.25 measures 20, the
        /// search continues in [0.25, 1].
        /// </summary>
        private double GetTAtDistance(Point startPoint, double distance)
        {
            if (distance <= 0)
            {
                return 0;
            }

            double length = this.GetLength(startPoint);
            if (distance >= length)
            {
                return 1;
            }

            if (length == 0)
            {
                return 0;
            }

            double t = distance / length;

            double partLength = GetPartialLength(startPoint, t);
            if (partLength < distance)
            {
                return GetTAtDistanceRecursive(startPoint, distance, t, 1.0, 15);
            }
            else if (partLength > distance)
            {
                return GetTAtDistanceRecursive(startPoint, distance, 0.0, t, 15);
            }
            else
            {
                return t;
            }
        }

        /// <summary>
        /// Each call measures at the midpoint and keeps the half that still holds the target
        /// distance. With 15 allowed it measures 15 times and returns the next midpoint unmeasured,
        /// within the starting interval width divided by 2^16 of the bracketed value.
        /// </summary>
        private double GetTAtDistanceRecursive(Point startPoint, double distance, double lowerT, double upperT, int maxRecursions)
        {
            double currentT = (upperT + lowerT) / 2.0;
            double t = currentT;

            if (maxRecursions <= 0)
            {
                return t;
            }

            double partLength = GetPartialLength(startPoint, t);
            if (partLength < distance)
            {
                return GetTAtDistanceRecursive(startPoint, distance, currentT, upperT, maxRecursions - 1);
            }
            else if (partLength > distance)
            {
                return GetTAtDistanceRecursive(startPoint, distance, lowerT, currentT, maxRecursions - 1);
            }

            return t;
        }

        /// <summary>
        /// Returns null outside [0, total length], the exact end points for 0 and for the total,
        /// and otherwise the point at the t found by GetTAtDistance.
        /// </summary>
        public override Point? GetPointAtLength(Point startPoint, double length)
        {
            if (length < 0)
            {
                return null;
            }

            double totalLength = GetLength(startPoint);
            if (length > totalLength)
            {
                return null;
            }

            if (length == 0)
            {
                return startPoint;
            }

            if (length == totalLength)
            {
                return EndPoint;
            }

            if (totalLength == 0)
            {
                return startPoint;
            }

            double t = GetTAtDistance(startPoint, length);
            return GetPointAtT(startPoint, t);
        }

        /// <summary>
        /// Angle of the derivative of the Bernstein form at t, which is the tangent direction; a
        /// zero derivative, as at a cusp, gives 0.
        /// </summary>
        private double GetAngleAtT(Point startPoint, double t)
        {
            Vector vec = new Vector(0, 0);
            vec = Vector.Multiply(-3 * Math.Pow(1 - t, 2), PointToVector(startPoint)) +
                Vector.Multiply((-6 * (1 - t) * t + 3 * Math.Pow(1 - t, 2)), PointToVector(Control1)) +
                Vector.Multiply((6 * (1 - t) * t - 3 * Math.Pow(t, 2)), PointToVector(Control2)) +
                Vector.Multiply(3 * Math.Pow(t, 2), PointToVector(EndPoint));

            if (vec.Length == 0)
            {
                return 0;
            }

            return Math.Atan2(vec.Y, vec.X);
        }

        private Vector a0(Point startPoint)
        {
            return PointToVector(startPoint);
        }

        private Vector a1(Point startPoint)
        {
            return Vector.Add(Vector.Multiply(-3, PointToVector(startPoint)), Vector.Multiply(3, PointToVector(Control1)));
        }

        private Vector a2(Point startPoint)
        {
            return Vector.Add(Vector.Add(Vector.Multiply(3, PointToVector(startPoint)), Vector.Multiply(-6, PointToVector(Control1))), Vector.Multiply(3, PointToVector(Control2)));
        }

        private Vector a3(Point startPoint)
        {
            return Vector.Add(Vector.Add(Vector.Add(Vector.Multiply(-1, PointToVector(startPoint)), Vector.Multiply(3, PointToVector(Control1))), Vector.Multiply(-3, PointToVector(Control2))), PointToVector(EndPoint));
        }

        /// <summary>
        /// GetP0 to GetP3 convert power-basis coefficients b0 to b3 into control points: P0 = b0,
        /// P1 = b0 + b1/3, P2 = b0 + (2 b1 + b2)/3, P3 = b0 + b1 + b2 + b3.
        /// </summary>
        private Vector GetP3(Vector a0, Vector a1, Vector a2, Vector a3)
        {
            return Vector.Multiply((1), Vector.Add(Vector.Add(Vector.Add(a0, a1), a2), a3));
        }

        private Vector GetP2(Vector a0, Vector a1, Vector a2, Vector a3)
        {
            return Vector.Multiply((1.0 / 3), Vector.Add(Vector.Add(Vector.Multiply(3, a0), Vector.Multiply(2, a1)), a2));
        }

        private Vector GetP1(Vector a0, Vector a1, Vector a2, Vector a3)
        {
            return Vector.Multiply((1.0 / 3), Vector.Add(Vector.Multiply(3, a0), Vector.Multiply(1, a1)));
        }

        private Vector GetP0(Vector a0, Vector a1, Vector a2, Vector a3)
        {
            return a0;
        }
    }

    /// <summary>
    /// Straight segment; its length, angle and split points need no approximation.
    /// </summary>
    public class MapLineSegment : MapPathSegment
    {
        public MapLineSegment()
        {
        }

        public MapLineSegment(Point endPoint)
        {
            this.EndPoint = endPoint;
        }

        public override double GetLength(Point startPoint)
        {
            return Point.Subtract(EndPoint, startPoint).Length;
        }

        public override bool HasLength(Point startPoint)
        {
            double length = Point.Subtract(EndPoint, startPoint).Length;
            if (length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A line has a single direction, so the length argument is ignored.
        /// </summary>
        public override double GetAngleAtLength(Point startPoint, double length)
        {
            return GetAngle(startPoint);
        }

        public override double GetAngleAtStart(Point startPoint)
        {
            return GetAngle(startPoint);
        }

        public override double GetAngleAtEnd(Point startPoint)
        {
            return GetAngle(startPoint);
        }

        public override PathSegment GetPathSegment()
        {
            LineSegment lineSeg = new LineSegment(this.EndPoint, true);
            return lineSeg;
        }

        /// <summary>
        /// Same contract as the Bezier split: empty for a non-positive length, one clone when the
        /// length reaches the total, otherwise two lines meeting at the point that far from the
        /// start. Both halves keep all flags.
        /// </summary>
        public override List<MapPathSegment> SplitAtLength(Point startPoint, double length)
        {
            List<MapPathSegment> result = new List<MapPathSegment>();

            if (length <= 0)
            {
                return result;
            }

            double totalLength = this.GetLength(startPoint);
            if (length >= totalLength)
            {
                result.Add(this.Clone());
                return result;
            }

            Point lastPoint = this.GetPointAtLength(startPoint, length).Value;
            MapLineSegment firstLine, secondLine;
            firstLine = (MapLineSegment)this.Clone();
            firstLine.EndPoint = lastPoint;
            secondLine = (MapLineSegment)this.Clone();
            secondLine.EndPoint = this.EndPoint;

            result.Add(firstLine);
            result.Add(secondLine);
            return result;
        }

        public override List<MapLineSegment> Flatten(Point startPoint)
        {
            List<MapLineSegment> result = new List<MapLineSegment>();
            result.Add((MapLineSegment)this.Clone());
            return result;
        }

        public override MapPathSegment Clone()
        {
            MapLineSegment clone = new MapLineSegment();
            PopulateCloneBase(clone);
            return clone;
        }

        /// <summary>
        /// Direction from start to end in radians; a zero-length line returns 0.
        /// </summary>
        public double GetAngle(Point startPoint)
        {
            Vector vec = Point.Subtract(EndPoint, startPoint);
            if (vec.Length == 0)
            {
                return 0;
            }
            return Math.Atan2(vec.Y, vec.X);
        }

        /// <summary>
        /// Returns null outside [0, length]; otherwise moves length units along the unit direction,
        /// and a zero-length line returns a copy of the start point.
        /// </summary>
        public override Point? GetPointAtLength(Point startPoint, double length)
        {
            if (length < 0 || length > this.GetLength(startPoint))
            {
                return null;
            }

            Vector vec = Point.Subtract(EndPoint, startPoint);
            if (vec.Length == 0)
            {
                return new Point(startPoint.X, startPoint.Y);
            }
            vec.Normalize();
            vec = Vector.Multiply(vec, length);
            return Point.Add(startPoint, vec);
        }

        /// <summary>
        /// A line has no interior points, so only the end point moves to the old start; the caller
        /// must read the old EndPoint before calling.
        /// </summary>
        public override void Reverse(Point oldStartPoint)
        {
            this.EndPoint = oldStartPoint;
        }
    }
}
