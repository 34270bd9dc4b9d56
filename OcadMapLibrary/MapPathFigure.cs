/*
 * Models a path as a start point plus an ordered list of segments, where each segment stores only
 * its own end point, so every method walks the list and passes the previous end point into the
 * next segment's call. From that walk it converts to WPF PathFigure and PathGeometry objects,
 * measures length, splits at a length or at corner flags, and finds the point or angle at a given
 * distance. GetShiftedPathFigure flattens the segments and offsets each vertex sideways, and
 * GetPointedPath uses it to build a tapered outline. Reverse changes the segment objects in place,
 * so GetPointedPath only reverses figures it created by splitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace OcadMapLibrary
{
    /// <summary>
    /// Specifies a sub-path of a <see cref="MapPathGeometry"/>.
    /// </summary>
    public class MapPathFigure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapPathFigure"/> class.
        /// </summary>
        public MapPathFigure()
        {
            // The list is created once and handed out directly by MapPathSegments, and callers
            // fill it through that property.
            mapPathSegments = new List<MapPathSegment>();
        }

        #region Segments
        private List<MapPathSegment> mapPathSegments;
        /// <summary>
        /// Gets the Segments of this figure.
        /// </summary>
        public List<MapPathSegment> MapPathSegments
        {
            get { return mapPathSegments; }
        }
        #endregion

        #region StartPoint
        private Point startPoint;

        /// <summary>
        /// Gets or sets the start point of this figure.
        /// </summary>
        /// <value>The start point.</value>
        public Point StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }
        #endregion
        /// <summary>
        /// Determines whether this instance has length.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance has length; otherwise, <c>false</c>.
        /// </returns>
        public bool HasLength()
        {
            // Returns true at the first segment that has length when measured from the previous
            // end point; a figure with no segments returns false.
            var lastPoint = StartPoint;
            for(int i = 0; i < mapPathSegments.Count; i++)
            {
                if (mapPathSegments[i].HasLength(lastPoint))
                    return true;
                lastPoint = mapPathSegments[i].EndPoint;
            }
            return false;
        }
        /// <summary>
        /// Gets the length of this figure.
        /// </summary>
        /// <returns></returns>
        public double GetLength()
        {
            // Sums the segment lengths, each measured from the previous end point; for a start of
            // (0,0) with lines to (3,4) and then (3,10), the total is 5 + 6 = 11.
            double length = 0;

            var lastPoint = StartPoint;
            for (int i = 0; i < mapPathSegments.Count; i++)
            {
                length += mapPathSegments[i].GetLength(lastPoint);
                lastPoint = mapPathSegments[i].EndPoint;
            }

            return length;
        }

        /// <summary>
        /// Gets the WPF <see cref="PathFigure"/>.
        /// </summary>
        /// <returns></returns>
        public PathFigure GetPathFigure()
        {
            PathFigure pf = new PathFigure();
            pf.StartPoint = StartPoint;

            for (int i = 0; i < mapPathSegments.Count; i++)
            {
                // Segments are converted in list order, and each one relies on the previous
                // segment's end point as its implicit start.
                pf.Segments.Add(mapPathSegments[i].GetPathSegment());
            }
            return pf;
        }
        /// <summary>
        /// Gets the WPF geometry.
        /// </summary>
        /// <returns></returns>
        public PathGeometry GetGeometry()
        {
            var pf = this.GetPathFigure();
            // Wraps the single figure in its own geometry, and a new PathFigure is built on every
            // call.
            PathGeometry geometry = new PathGeometry(new PathFigure[] { pf });
            return geometry;
        }
        /// <summary>
        /// Moves a point along (sin m, −cos m), where m is the average of the incoming and outgoing
        /// angles, and divides the shift by the cosine of half the turn so the offset edges stay
        /// the given distance from both neighbouring edges.
        /// </summary>
        private Point ShiftPoint(Point point, double leftAngle, double rightAngle, double shift)
        {
            double middleAngle = (leftAngle + rightAngle) / 2;
            double deltaAngle = (leftAngle - rightAngle) / 2;
            // When both angles are equal the scale is 1 and the point moves exactly by shift; at a
            // 90° turn cos(45°) ≈ 0.707, so it moves about 1.414 × shift.
            double scale = Math.Cos(deltaAngle);
            // Near a reversal the cosine approaches zero, so its magnitude is clamped to 0.1,
            // which limits the offset to 10 × shift.
            double minCos = 0.1;
            if (scale>=0)
            {
                if (scale < minCos)
                    scale = minCos;
            }
            else
            {
                // Keeping the sign of the clamped scale matters when the two angles differ by
                // about a full turn: the average then points the opposite way, the cosine is
                // negative, and the sign flip gives back the same offset direction.
                if (scale > -minCos)
                    scale = -minCos;
            }
            double fullShift = shift / scale;
            Point newPoint = new Point(point.X + Math.Sin(middleAngle) * fullShift, point.Y - Math.Cos(middleAngle) * fullShift);
            return newPoint;
        }
        /// <summary>
        /// Gets the shifted path figure.
        /// </summary>
        /// <param name="shift">The shift.</param>
        /// <returns></returns>
        public PathFigure GetShiftedPathFigure(double shift)
        {
            // Uses the same offset at both ends, so the shift stays constant along the whole
            // figure.
            return GetShiftedPathFigure(shift, shift);
        }
        /// <summary>
        /// Gets the shifted path figure.
        /// </summary>
        /// <param name="shiftStart">The shift at the beginning of this figure.</param>
        /// <param name="shiftEnd">The shift at the end of this figure.</param>
        /// <returns></returns>
        public PathFigure GetShiftedPathFigure(double shiftStart, double shiftEnd)
        {
            PathFigure newPathFigure = new PathFigure();
            // A figure without segments returns an empty PathFigure with the default start point.
            if (this.mapPathSegments.Count == 0)
                return newPathFigure;

            // The total length is used to interpolate the shift linearly from shiftStart to
            // shiftEnd by the distance travelled.
            double length = this.GetLength();
            double currentShift = shiftStart;
            Point currentPoint = this.StartPoint;
            double angleA = this.mapPathSegments[0].GetAngleAtStart(currentPoint);
            // Passing the start angle as both neighbours shifts the first point straight sideways
            // from the initial direction.
            newPathFigure.StartPoint = ShiftPoint(StartPoint, angleA, angleA , shiftStart);
            double currentLength = 0;
            for (int i = 0; i < this.mapPathSegments.Count; i++)
            {
                // Each segment is flattened from its actual start point, and each flattened piece
                // becomes one straight LineSegment in the result.
                var flattenedList = this.mapPathSegments[i].Flatten(currentPoint);
                for (int j = 0; j < flattenedList.Count; j++)
                {
                    bool isStroked = true;
                    // The piece's length must be measured from currentPoint before currentPoint is
                    // moved to the piece's end at the step below.
                    currentLength += flattenedList[j].GetLength(currentPoint);
                    // Worked example: with shiftStart 0, shiftEnd 2 and a length of 10, a vertex
                    // 2.5 along the figure is shifted by 0.5.
                    currentShift = shiftStart + (shiftEnd - shiftStart) * currentLength / length;
                    // The sign of the shift picks the side whose stroke flag counts: zero or
                    // positive uses IsLeftStroked and negative uses IsRightStroked.
                    if (currentShift >= 0 && !flattenedList[j].IsLeftStroked)
                        isStroked = false;
                    if (currentShift < 0 && !flattenedList[j].IsRightStroked)
                        isStroked = false;
                    currentPoint = flattenedList[j].EndPoint;
                    // At the very last vertex there is no next direction, so angleB stays equal to
                    // angleA and the end is shifted perpendicular to the last piece.
                    double angleB = angleA;
                    if (j < flattenedList.Count - 1)
                        angleB = flattenedList[j+1].GetAngle(currentPoint);
                    else
                    {
                        if (i < mapPathSegments.Count - 1)
                            angleB = mapPathSegments[i + 1].GetAngleAtStart(currentPoint);
                    }
                    Point newP = this.ShiftPoint(currentPoint, angleA, angleB, currentShift);
                    LineSegment ls = new LineSegment(newP, isStroked);
                    newPathFigure.Segments.Add(ls);
                    // The outgoing angle of this vertex becomes the incoming angle of the next
                    // vertex.
                    angleA = angleB;
                }
            }
            return newPathFigure;
        }
        /// <summary>
        /// Splits the this instance after a certain length.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public List<MapPathFigure> SplitAtLength(double length)
        {
            List<MapPathFigure> retList = new List<MapPathFigure>();

            // A length of zero or less returns an empty list instead of a pair of figures.
            if (length <= 0)
            {
                return retList;
            }
            MapPathFigure otherFigure1 = new MapPathFigure();
            retList.Add(otherFigure1);
            otherFigure1.StartPoint = this.StartPoint;
            // If the length reaches or passes the end, the result is a clone of the whole figure
            // followed by an empty figure that starts at the end point.
            if (length >= this.GetLength())
            {
                otherFigure1.StartPoint = this.GetEndPoint();
                retList.Insert(0, this.Clone());
                return retList;
            }
            MapPathFigure otherFigure2 = new MapPathFigure();
            double currentLength = 0;
            Point currentPoint = StartPoint;
            int currentSegment = 0;
            for (int i = 0; i < this.mapPathSegments.Count; i++)
            {
                // Counts the segments visited, including the one that gets split, so the copy loop
                // after this one starts right after the split segment.
                currentSegment++;
                // Example with segment lengths 3, 4 and 5 and a split at 5: if the first segment
                // returns one piece, currentLength becomes 3; the second is split 2 into its
                // length, so the first figure holds the first segment and 2 units of the second,
                // and the second figure holds the rest of the second segment and the whole third.
                var splittedSegments = this.mapPathSegments[i].SplitAtLength(currentPoint, length - currentLength);
                if(splittedSegments.Count>0)
                    otherFigure1.mapPathSegments.Add(splittedSegments[0]);
                if (splittedSegments.Count > 1)
                {
                    otherFigure2.mapPathSegments.Add(splittedSegments[1]);
                    // The end of the first piece becomes the start point of the second figure.
                    currentPoint = splittedSegments[0].EndPoint;
                    break;
                }
                else
                {
                    currentLength += this.mapPathSegments[i].GetLength(currentPoint);
                    currentPoint = this.mapPathSegments[i].EndPoint;
                }
            }
            otherFigure2.StartPoint = currentPoint;
            for (int i = currentSegment; i < this.mapPathSegments.Count; i++)
            {
                otherFigure2.MapPathSegments.Add(this.mapPathSegments[i].Clone());
            }
            retList.Add(otherFigure2);
            return retList;
        }
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public MapPathFigure Clone()
        {
            MapPathFigure pf = new MapPathFigure();
            pf.StartPoint = StartPoint;
            for (int i = 0; i < this.mapPathSegments.Count; i++)
            {
                // Each segment is copied through its own Clone rather than the list being shared.
                pf.MapPathSegments.Add(this.mapPathSegments[i].Clone());
            }
            return pf;
        }
        /// <summary>
        /// Splits by corner.
        /// </summary>
        /// <returns></returns>
        public List<MapPathFigure> SplitByCorner()
        {
            List<MapPathFigure> lmpf = new List<MapPathFigure>();
            MapPathFigure currentFigure = new MapPathFigure();
            currentFigure.StartPoint = this.StartPoint;
            Point currentPoint = this.StartPoint;
            for (int i = 0; i < this.mapPathSegments.Count; i++)
            {
                currentFigure.MapPathSegments.Add(this.mapPathSegments[i].Clone());
                currentPoint = this.mapPathSegments[i].EndPoint;
                // A figure is closed after each segment flagged as a corner and after the last
                // segment, and each new figure starts where the previous one ends; a figure with
                // no segments yields an empty list.
                if (this.mapPathSegments[i].IsCornerPoint || i == this.mapPathSegments.Count - 1)
                {
                    lmpf.Add(currentFigure);
                    currentFigure = new MapPathFigure();
                    currentFigure.StartPoint = currentPoint;
                }
            }
            return lmpf;
        }

        /// <summary>
        /// Gets the point at a special length.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public Point? GetPointAtLength(double length)
        {
            double currentLength = 0;
            Point currentPoint = this.StartPoint;
            for (int i = 0; i < this.mapPathSegments.Count; i++)
            {
                double segmentLength = this.mapPathSegments[i].GetLength(currentPoint);
                var p = this.mapPathSegments[i].GetPointAtLength(currentPoint, length - currentLength);
                // Each segment is given the distance still remaining, and the first non-null
                // answer is returned; if no segment gives one, the result is null.
                if (p != null)
                    return p.Value;
                currentLength += this.mapPathSegments[i].GetLength(currentPoint);
                currentPoint = this.mapPathSegments[i].EndPoint;
            }
            return null;
        }
        /// <summary>
        /// Gets the angle at a special length.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public double GetAngleAtLength(double length)
        {
            double currentLength = 0;
            Point currentPoint = StartPoint;
            for (int i = 0; i < this.mapPathSegments.Count; i++)
            {
                double len = this.mapPathSegments[i].GetLength(currentPoint);
                // This branch handles a length inside segment i, or a length exactly at the end of
                // the last segment, and asks that segment for the angle at the local offset.
                if (len + currentLength > length ||(len + currentLength == length&&i == (this.mapPathSegments.Count - 1)))
                {
                    var angle = this.mapPathSegments[i].GetAngleAtLength(currentPoint, length - currentLength);
                    return angle;
                }
                else if (len + currentLength == length) // i < this.mapPathSegments.Count - 1
                {
                    // At an exact joint between two segments, the end angle of one and the start
                    // angle of the next are averaged; with lengths 3 and 4, a length of 3 takes
                    // this path.
                    var v1 = this.mapPathSegments[i].GetAngleAtEnd(currentPoint);
                    var v2 = this.mapPathSegments[i + 1].GetAngleAtStart(this.mapPathSegments[i].EndPoint);
                    var angle = (v1 + v2) / 2;
                    return angle;
                }
                currentLength += this.mapPathSegments[i].GetLength(currentPoint);
                currentPoint = this.mapPathSegments[i].EndPoint;
            }
            // Lengths past the end, and figures without segments, give 0.
            return 0;
        }
        /// <summary>
        /// Gets the angle at start.
        /// </summary>
        /// <returns></returns>
        public double GetAngleAtStart()
        {
            // Like GetAngleAtEnd and GetEndPoint, this indexes the list directly and needs at
            // least one segment.
            return this.mapPathSegments[0].GetAngleAtStart(this.StartPoint);
        }
        /// <summary>
        /// Gets the angle of the last point.
        /// </summary>
        /// <returns></returns>
        public double GetAngleAtEnd()
        {
            if (this.mapPathSegments.Count > 1)
            {
                // The last segment's start is the previous segment's end point, or StartPoint when
                // the figure has only one segment.
                return this.mapPathSegments[this.mapPathSegments.Count - 1].GetAngleAtEnd(this.mapPathSegments[this.mapPathSegments.Count - 2].EndPoint);
            }
            return this.mapPathSegments[this.mapPathSegments.Count - 1].GetAngleAtEnd(this.StartPoint);
        }
        /// <summary>
        /// Gets the end point.
        /// </summary>
        /// <returns></returns>
        public Point GetEndPoint()
        {
            return this.mapPathSegments[this.mapPathSegments.Count - 1].EndPoint;
        }
        /// <summary>
        /// Reverses this MapPathFigure.
        /// </summary>
        private void Reverse()
        {
            var startPoint = this.StartPoint;
            // The old end becomes the new start. For S→A→B→C, the new start is C, the last segment
            // is reversed to end at B, the middle one at A, and the first at S.
            this.StartPoint = this.mapPathSegments[this.mapPathSegments.Count - 1].EndPoint;
            Point endpoint;
            var newList = new List<MapPathSegment>();
            for (int i = 0; i < this.MapPathSegments.Count; i++)
            {
                if (i < this.mapPathSegments.Count - 1)
                {
                    endpoint = this.mapPathSegments[this.mapPathSegments.Count - 2 - i].EndPoint;
                }
                else
                {
                    endpoint = startPoint;
                }
                var newSegment= this.MapPathSegments[this.mapPathSegments.Count - 1 - i];
                // Each segment object is reversed in place, so anything else holding these
                // segments sees the change.
                newSegment.Reverse(endpoint);
                newList.Add(newSegment);
            }
            this.mapPathSegments = newList;
            
        }
        /// <summary>
        /// Gets the pointed path.
        /// </summary>
        /// <param name="width">The width of the path.</param>
        /// <param name="startDistance">The distance between the start point and the beginning of the pointed part.</param>
        /// <param name="endDistance">The distance between the end point and the beginning of the pointed part.</param>
        /// <returns></returns>
        public PathFigure GetPointedPath(double width, double startDistance, double endDistance)
        {
            double precisionValue = 0.0001;
            // Both distances are raised to at least precisionValue / 3, so each split below gets a
            // positive length.
            startDistance = Math.Max(precisionValue / 3, startDistance);
            endDistance = Math.Max(precisionValue / 3, endDistance);
            double targetStartDist = startDistance;
            double targetEndDist = endDistance;
            double length = GetLength();
            if (length < precisionValue)
            {
                return null;
            }
            
            // When the two tapers do not fit, they are scaled down in proportion; for a length of
            // 10 with distances 8 and 4, the tapers become about 6.6666 and 3.3333, leaving a very
            // short middle part.
            if (startDistance+endDistance > length-precisionValue)
            {
                targetStartDist = startDistance * length / (startDistance + endDistance + precisionValue);
                targetEndDist = endDistance * length / (startDistance + endDistance + precisionValue);
            }
            PathFigure retFigure = new PathFigure();
            retFigure.StartPoint = this.StartPoint;
            var splitted = this.SplitAtLength(targetStartDist);
            MapPathFigure startFigure = splitted[0];
            // The remainder is split again at the length of the middle part, giving the start,
            // middle and end pieces in order.
            splitted = splitted[1].SplitAtLength(length - targetStartDist - targetEndDist);
            MapPathFigure centerFigure = splitted[0];
            MapPathFigure endFigure = splitted[1];

            // The forward pass widens from 0 to half the width, stays at half the width through
            // the middle, and narrows back to 0 over the end piece.
            PathFigure tmpFigure = startFigure.GetShiftedPathFigure(0, width / 2);
            for (int i = 0; i < tmpFigure.Segments.Count; i++)
            {
                retFigure.Segments.Add(tmpFigure.Segments[i].Clone());
            }

            tmpFigure = centerFigure.GetShiftedPathFigure(width / 2);
            for (int i = 0; i < tmpFigure.Segments.Count; i++)
            {
                retFigure.Segments.Add(tmpFigure.Segments[i].Clone());
            }

            tmpFigure = endFigure.GetShiftedPathFigure(width / 2, 0);
            for (int i = 0; i < tmpFigure.Segments.Count; i++)
            {
                retFigure.Segments.Add(tmpFigure.Segments[i].Clone());
            }

            // After each piece is reversed and the pieces are walked end, middle, start, the
            // direction of travel is reversed, so the same positive shifts trace the other side of
            // the line back to the start.
            endFigure.Reverse();
            centerFigure.Reverse();
            startFigure.Reverse();

            tmpFigure = endFigure.GetShiftedPathFigure(0, width / 2);
            for (int i = 0; i < tmpFigure.Segments.Count; i++)
            {
                retFigure.Segments.Add(tmpFigure.Segments[i].Clone());
            }

            tmpFigure = centerFigure.GetShiftedPathFigure(width / 2);
            for (int i = 0; i < tmpFigure.Segments.Count; i++)
            {
                retFigure.Segments.Add(tmpFigure.Segments[i].Clone());
            }

            tmpFigure = startFigure.GetShiftedPathFigure(width / 2, 0);
            for (int i = 0; i < tmpFigure.Segments.Count; i++)
            {
                retFigure.Segments.Add(tmpFigure.Segments[i].Clone());
            }
            return retFigure;
        }
    }
}
