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
                LineSegment segment = new LineSegment(this.End, true);
                return segment;
            }
        }

        public override Point GetClosestPoint(Point point)
        {
            Vector vector = Point.Subtract(this.End, this.Start);
            if (vector.Length == 0)
            {
                return this.Start;
            }

            Vector normal = new Vector(-vector.Y, vector.X);
            normal.Normalize();

            Vector vectorStartToPoint = Point.Subtract(point, this.Start);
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
}
