/*
 * Holds an editable path as an ordered list of line and quadratic curve segments, where each
 * segment keeps its own copy of the point it shares with its neighbour, so every edit that moves a
 * joint must update both copies. Load turns a WPF PathGeometry into these segments, and
 * GetGeometry turns them back into one PathFigure that starts at Start. InsertPoint, RemovePoint,
 * MovePoint and Offset edit the list in place. InsertPoint and RemovePoint call the caller's
 * callback only once they know the edit will go ahead, and before anything changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OPlanner
{
    public class CustomPath
    {
        /// <summary>
        /// Kept ordered so that each segment's Start equals the previous segment's End; the editing
        /// methods below keep that chain intact.
        /// </summary>
        private List<CustomPathSegment> segments;
        /// <summary>
        /// Handed to the PathFigure in GetGeometry; Load copies it from the figure it reads.
        /// </summary>
        private bool isClosed;

        public CustomPath()
        {
            this.segments = new List<CustomPathSegment>();
            this.isClosed = false;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that adds or removes through it
        /// must keep the Start/End chain itself.
        /// </summary>
        public List<CustomPathSegment> Segments
        {
            get { return this.segments; }
        }

        public bool IsClosed
        {
            get { return this.isClosed; }
            set { this.isClosed = value; }
        }

        /// <summary>
        /// An empty path reports (0,0), so the first segment that AddLineSegment or
        /// AddQuadraticBezierSegment adds to an empty path starts at the origin.
        /// </summary>
        public Point Start
        {
            get
            {
                if (this.segments.Count == 0)
                {
                    return new Point(0, 0);
                }

                return this.segments[0].Start;
            }
        }

        public Point End
        {
            get
            {
                if (this.segments.Count == 0)
                {
                    return new Point(0, 0);
                }

                return this.segments[this.segments.Count - 1].End;
            }
        }

        /// <summary>
        /// Sums the segment lengths; curve lengths come from a sampled approximation.
        /// </summary>
        public double Length
        {
            get
            {
                double result = 0;

                for (int i = 0; i < this.segments.Count; i++)
                {
                    result += this.segments[i].Length;
                }

                return result;
            }
        }

        /// <summary>
        /// The WPF segments carry only end and control points, so the figure's start point has to
        /// be passed separately as Start. Returns null for an empty path.
        /// </summary>
        public PathGeometry GetGeometry()
        {
            if (this.segments.Count == 0)
            {
                return null;
            }

            PathSegmentCollection collection = new PathSegmentCollection();
            for (int i = 0; i < this.segments.Count; i++)
            {
                collection.Add(this.segments[i].PathSegment);
            }

            PathFigure figure = new PathFigure(this.Start, collection, this.IsClosed);

            return new PathGeometry(new PathFigure[] { figure });
        }

        /// <summary>
        /// Clears the path first, so a false result leaves it empty and open. Only the first figure
        /// is read. lastPoint carries the end of each built segment into the next one, beginning at
        /// the figure's StartPoint. Segment kinds other than the four handled here add nothing and
        /// leave lastPoint where it was.
        /// </summary>
        public bool Load(PathGeometry geometry)
        {
            this.Clear();

            if (geometry.Figures.Count == 0)
            {
                return false;
            }

            PathFigure figure = geometry.Figures[0];
            if (figure.Segments == null)
            {
                return false;
            }

            if (figure.Segments.Count == 0)
            {
                return false;
            }

            this.IsClosed = figure.IsClosed;


            Point lastPoint = figure.StartPoint;
            for (int i = 0; i < figure.Segments.Count; i++)
            {
                if (figure.Segments[i] is LineSegment)
                {
                    LineSegment factorySegment = (LineSegment)figure.Segments[i];
                    CustomLineSegment newSegment = new CustomLineSegment(lastPoint, factorySegment.Point);
                    this.segments.Add(newSegment);
                    lastPoint = factorySegment.Point;
                }
                else if (figure.Segments[i] is PolyLineSegment)
                {
                    PolyLineSegment factorySegment = (PolyLineSegment)figure.Segments[i];
                    // Each polyline point becomes one line segment running from the point before
                    // it.
                    for (int j = 0; j < factorySegment.Points.Count; j++)
                    {
                        CustomLineSegment newSegment = new CustomLineSegment(lastPoint, factorySegment.Points[j]);
                        this.segments.Add(newSegment);
                        lastPoint = factorySegment.Points[j];
                    }
                }
                else if (figure.Segments[i] is QuadraticBezierSegment)
                {
                    QuadraticBezierSegment factorySegment = (QuadraticBezierSegment)figure.Segments[i];
                    CustomQuadraticBezierSegment newSegment = new CustomQuadraticBezierSegment(lastPoint, factorySegment.Point1, factorySegment.Point2);
                    this.segments.Add(newSegment);
                    lastPoint = factorySegment.Point2;
                }
                else if (figure.Segments[i] is PolyQuadraticBezierSegment)
                {
                    // neighbouring curves are joined into one segment when the geometry is parsed
                    PolyQuadraticBezierSegment factorySegment = (PolyQuadraticBezierSegment)figure.Segments[i];
                    // Points are taken in pairs of control and end, so 4 points give two curves
                    // and a trailing odd point is skipped.
                    for (int j = 0; j + 1 < factorySegment.Points.Count; j += 2)
                    {
                        CustomQuadraticBezierSegment newSegment = new CustomQuadraticBezierSegment(lastPoint, factorySegment.Points[j], factorySegment.Points[j + 1]);
                        this.segments.Add(newSegment);
                        lastPoint = factorySegment.Points[j + 1];
                    }
                }
            }

            return true;
        }

        public void Clear()
        {
            this.segments.Clear();
            this.isClosed = false;
        }

        public void AddLineSegment(Point point)
        {
            // Chains from the current End, which is (0,0) when the path is empty.
            this.segments.Add(new CustomLineSegment(this.End, point));
        }

        public void AddQuadraticBezierSegment(Point control, Point end)
        {
            this.segments.Add(new CustomQuadraticBezierSegment(this.End, control, end));
        }

        /// <summary>
        /// Returns false without calling the callback when the segment is not in this path, or when
        /// removing a start or end point would leave no segment. Removing a Start joins the
        /// previous segment to this one's End, and removing an End joins the next segment to this
        /// one's Start. Example: with A from p0 to p1 and B from p1 to p2, removing B's start
        /// leaves A running from p0 to p2.
        /// </summary>
        public bool RemovePoint(CustomPathSegment segment, PointType pointType, Action beforeChangeCallback)
        {
            if (this.Segments.Contains(segment) == false)
            {
                return false;
            }

            if (pointType != PointType.Control)
            {
                if (this.segments.Count < 2)
                {
                    return false;
                }
            }

            beforeChangeCallback();
            if (pointType == PointType.Start)
            {
                int index = this.Segments.IndexOf(segment);
                if (index > 0)
                {
                    this.Segments[index - 1].End = segment.End;
                }
                this.Segments.Remove(segment);
            }
            else if (pointType == PointType.End)
            {
                int index = this.Segments.IndexOf(segment);
                if (index < this.Segments.Count - 1)
                {
                    this.Segments[index + 1].Start = segment.Start;
                }
                this.Segments.Remove(segment);
            }
            else if (pointType == PointType.Control)
            {
                // Removing a control point swaps the segment for a straight line with the same
                // ends, placed at the same index.
                int index = this.Segments.IndexOf(segment);
                this.Segments.Remove(segment);

                CustomLineSegment newSegment = new CustomLineSegment(segment.Start, segment.End);
                this.Segments.Insert(index, newSegment);
            }

            return true;
        }

        /// <summary>
        /// Finds the nearest point over all segments, keeping the earliest segment on a tie. It
        /// gives up without calling the callback if that point is farther away than tolerance. Any
        /// point type other than Control splits the nearest segment in two. Control turns a
        /// straight nearest segment into a curve whose control is the point that was found.
        /// </summary>
        public bool InsertPoint(Point point, PointType pointType, double tolerance, Action beforeChangeCallback)
        {
            if (this.Segments.Count == 0)
            {
                return false;
            }

            Point closestPoint = this.Start;
            double minDistance = -1;
            int minIndex = 0;
            CustomPathSegment closestSegment = this.Segments[0];
            for (int i = 0; i < this.Segments.Count; i++)
            {
                Point tempPoint = this.Segments[i].GetClosestPoint(point);
                double tempDistance = Point.Subtract(tempPoint, point).Length;
                if (minDistance < 0 || tempDistance < minDistance)
                {
                    closestPoint = tempPoint;
                    minDistance = tempDistance;
                    minIndex = i;
                    closestSegment = this.Segments[i];
                }
            }

            if (minDistance > tolerance)
            {
                return false;
            }

            if (pointType != PointType.Control)
            {
                beforeChangeCallback();

                // A curve is split at the parameter nearest the click, and its two halves take its
                // place at minIndex and minIndex + 1.
                if (closestSegment is CustomQuadraticBezierSegment)
                {
                    double t = ((CustomQuadraticBezierSegment)closestSegment).GetTAtClosestPoint(point);
                    CustomPathSegment[] newSegments = ((CustomQuadraticBezierSegment)closestSegment).SplitAtT(t);
                    this.Segments.Remove(closestSegment);
                    for (int i = 0; i < newSegments.Length; i++)
                    {
                        this.Segments.Insert(minIndex + i, newSegments[i]);
                    }
                }
                else
                {
                    // Example: for segment (0,0)-(10,0) and a click at (4,1), the closest point is
                    // (4,0); the new segment (4,0)-(10,0) goes after the old one, which is cut to
                    // end at (4,0).
                    CustomLineSegment newSegment = new CustomLineSegment(closestPoint, closestSegment.End);
                    this.Segments.Insert(minIndex + 1, newSegment); // new segment follows to the closest segment's end
                    closestSegment.End = closestPoint;
                }
            }
            else
            {
                if (pointType == PointType.Control)
                {
                    // A curve already has a control point, so it is left as it is.
                    if (closestSegment is CustomQuadraticBezierSegment)
                    {
                        return false;
                    }

                    beforeChangeCallback();

                    CustomQuadraticBezierSegment newSegment = new CustomQuadraticBezierSegment(closestSegment.Start, closestPoint, closestSegment.End);
                    this.Segments.Remove(closestSegment);
                    this.Segments.Insert(minIndex, newSegment);
                    closestSegment.End = closestPoint;
                }
            }

            return true;
        }

        /// <summary>
        /// segmentNum indexes Segments directly. Moving a joint also moves the matching copy in the
        /// neighbouring segment, so the chain stays connected. A Control move on a straight segment
        /// does nothing.
        /// </summary>
        public void MovePoint(int segmentNum, PointType pointType, Point newPoint)
        {
            CustomPathSegment segment = this.Segments[segmentNum];
            if (pointType == PointType.End)
            {
                segment.End = newPoint;
                if (segmentNum < this.Segments.Count - 1)
                {
                    this.Segments[segmentNum + 1].Start = newPoint;
                }
            }
            else if (pointType == PointType.Start)
            {
                segment.Start = newPoint;
                if (segmentNum > 0)
                {
                    this.Segments[segmentNum - 1].End = newPoint;
                }
            }
            else if (pointType == PointType.Control)
            {
                CustomQuadraticBezierSegment qbSegment = segment as CustomQuadraticBezierSegment;
                if (qbSegment == null)
                {
                    return;
                }

                qbSegment.Control = newPoint;
            }
        }

        /// <summary>
        /// Every segment moves by the same vector, so shared joints stay equal.
        /// </summary>
        public void Offset(Vector vector)
        {
            for (int i = 0; i < this.Segments.Count; i++)
            {
                this.Segments[i].Offset(vector);
            }
        }
    }
}
