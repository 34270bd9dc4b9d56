/*
 * Defines the segments a CustomPath is built from: a base that stores Start and End, and two
 * kinds, straight lines and quadratic curves with one control point. Each kind measures its
 * length, turns itself into a WPF PathSegment, finds the point on itself nearest a given point,
 * and shifts by a vector. The curve kind can also find the curve parameter nearest a point and
 * split itself there, which CustomPath uses when inserting points.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace OPlanner
{
    public abstract class CustomPathSegment
    {
        private Point start;
        private Point end;

        public Point Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public Point End
        {
            get { return this.end; }
            set { this.end = value; }
        }

        public abstract double Length
        {
            get;
        }

        /// <summary>
        /// Holds only the points after the start, so the start has to come from the previous
        /// segment or from the figure's start point.
        /// </summary>
        public abstract PathSegment PathSegment
        {
            get;
        }

        public abstract Point GetClosestPoint(Point point);

        public abstract void Offset(Vector vector);
    }

    public class CustomLineSegment : CustomPathSegment
    {
        public CustomLineSegment()
        {
        }

        public CustomLineSegment(Point start, Point end)
        {
            this.Start = start;
            this.End = end;
        }

        public override double Length
        {
            get
            {
                return Point.Subtract(this.End, this.Start).Length;
            }
        }

        public override System.Windows.Media.PathSegment PathSegment
        {
            get
            {
                return new LineSegment(this.End, true);
            }
        }

        /// <summary>
        /// Projects the point onto the infinite line, then clamps the result to the ends. Example:
        /// for Start (0,0), End (10,0) and point (4,3), the unit normal is (0,1) and the distance
        /// along it is 3, so the foot is (4,0). Its projected length 4 lies within 0..10, so (4,0)
        /// is returned. Point (12,3) projects to 12, past the length 10, so End is returned.
        /// </summary>
        public override Point GetClosestPoint(Point point)
        {
            Vector vector = Point.Subtract(this.End, this.Start);
            // A zero-length segment has no direction to project onto.
            if (vector.Length == 0)
            {
                return this.Start;
            }

            Vector normal = new Vector(-vector.Y, vector.X);
            normal.Normalize();

            Vector vectorStartToPoint = Point.Subtract(point, this.Start);
            // Vector.Multiply of two vectors is their dot product; here it gives the signed
            // distance of the point from the line.
            double length = Vector.Multiply(vectorStartToPoint, normal);

            Vector tobePoint = Vector.Multiply(-length, normal);
            Point tempPoint = new Point(point.X + tobePoint.X, point.Y + tobePoint.Y);

            Vector vectorStartTotempPoint = new Vector(tempPoint.X - this.Start.X, tempPoint.Y - this.Start.Y);
            vector.Normalize();
            double projectedLength = Vector.Multiply(vectorStartTotempPoint, vector);
            if (projectedLength > this.Length)
            {
                return this.End;
            }
            else
            {
                if (projectedLength < 0)
                {
                    return this.Start;
                }
            }

            return tempPoint;
        }

        public override void Offset(Vector vector)
        {
            this.Start = Point.Add(this.Start, vector);
            this.End = Point.Add(this.End, vector);
        }
    }

    public class CustomQuadraticBezierSegment : CustomPathSegment
    {
        // The number of steps used to measure the curve and to look for its closest point
        private const int Steps = 50;

        private Point control;

        public CustomQuadraticBezierSegment(Point start, Point control, Point end)
        {
            this.Start = start;
            this.control = control;
            this.End = end;
        }

        public Point Control
        {
            get { return this.control; }
            set { this.control = value; }
        }

        /// <summary>
        /// Sums 50 chord lengths along the curve. A chord is never longer than the arc it cuts, so
        /// this can only fall short of the true length.
        /// </summary>
        public override double Length
        {
            get
            {
                double result = 0;
                Point lastPoint = this.Start;
                for (int i = 1; i <= Steps; i++)
                {
                    Point point = this.GetPointAtT((double)i / Steps);
                    result += Point.Subtract(point, lastPoint).Length;
                    lastPoint = point;
                }

                return result;
            }
        }

        public override System.Windows.Media.PathSegment PathSegment
        {
            get
            {
                return new QuadraticBezierSegment(this.Control, this.End, true);
            }
        }

        /// <summary>
        /// Standard quadratic Bezier: t = 0 gives Start, t = 1 gives End, and t = 0.5 gives a
        /// quarter of Start plus half of Control plus a quarter of End.
        /// </summary>
        private Point GetPointAtT(double t)
        {
            double a = (1 - t) * (1 - t);
            double b = 2 * (1 - t) * t;
            double c = t * t;
            return new Point(a * this.Start.X + b * this.Control.X + c * this.End.X,
                a * this.Start.Y + b * this.Control.Y + c * this.End.Y);
        }

        public double GetTAtClosestPoint(Point point)
        {
            // find the closest of the sampled points, then narrow the search around it
            double bestT = 0;
            double bestDistance = -1;
            for (int i = 0; i <= Steps; i++)
            {
                double t = (double)i / Steps;
                double distance = Point.Subtract(this.GetPointAtT(t), point).Length;
                if (bestDistance < 0 || distance < bestDistance)
                {
                    bestT = t;
                    bestDistance = distance;
                }
            }

            // Starting from the sample spacing, each round halves the step and tries one step on
            // either side, clamped to 0..1, and moves only on a strict improvement. Over fifteen
            // rounds the step falls from 1/50 to below 1e-6, so the result is the minimum near the
            // best sample.
            double step = 1.0 / Steps;
            while (step > 1e-6)
            {
                step /= 2;
                double lowerT = Math.Max(0, bestT - step);
                double upperT = Math.Min(1, bestT + step);
                double lowerDistance = Point.Subtract(this.GetPointAtT(lowerT), point).Length;
                double upperDistance = Point.Subtract(this.GetPointAtT(upperT), point).Length;
                if (lowerDistance < bestDistance)
                {
                    bestT = lowerT;
                    bestDistance = lowerDistance;
                }
                if (upperDistance < bestDistance)
                {
                    bestT = upperT;
                    bestDistance = upperDistance;
                }
            }

            return bestT;
        }

        public override Point GetClosestPoint(Point point)
        {
            return this.GetPointAtT(this.GetTAtClosestPoint(point));
        }

        // Splits the curve at t into two curves that together have the same shape
        public CustomPathSegment[] SplitAtT(double t)
        {
            // Example at t = 0.5 with Start (0,0), Control (10,10) and End (20,0): the controls
            // become (5,5) and (15,5), and middle (10,5) equals the curve's own point at 0.5.
            Point firstControl = this.Start + (this.Control - this.Start) * t;
            Point secondControl = this.Control + (this.End - this.Control) * t;
            Point middle = firstControl + (secondControl - firstControl) * t;

            return new CustomPathSegment[]
            {
                new CustomQuadraticBezierSegment(this.Start, firstControl, middle),
                new CustomQuadraticBezierSegment(middle, secondControl, this.End)
            };
        }

        /// <summary>
        /// Control moves too, so the curve keeps its shape.
        /// </summary>
        public override void Offset(Vector vector)
        {
            this.Start = Point.Add(this.Start, vector);
            this.Control = Point.Add(this.Control, vector);
            this.End = Point.Add(this.End, vector);
        }
    }
}
