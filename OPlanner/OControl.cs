/*
 * Represents a round course marker whose diameter equals the shared ControlSize setting from
 * GetData(). GetGeometry builds a radius-50 circle in a 100-unit frame and scales it by
 * ControlSize/100. The outline view, the coloured view and the bounds calculation all draw from
 * that geometry. The connection methods place leg lines on the circle's edge by stepping
 * ControlSize/2 from GetCentre() toward the neighbouring point, and ContainsPoint uses the same
 * radius for hit testing.
 */
using System;
using System.Xml;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;


namespace OPlanner
{
    public class OControl : OOpacityMapDescriptionObject, IConnectableObject, IGetVisual, IAllControls
    {
        public OControl(OCodeContainer newParent) : base(newParent)
        {
        }

        public override string ObjectCodePrefix
        {
            get { return ""; }
        }

        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            return base.GetXmlElement(doc);
        }

        public override string XmlTag
        {
            get { return "OControl"; }
        }

        public override OBaseObject Clone(OCodeContainer newParent)
        {
            OControl clone = new OControl(newParent);
            PopulateClone(clone);
            return clone;
        }

        #region IConnectableObject Members

        /// <summary>
        /// Offsets the centre by the circle's radius along the direction to nextPoint, so the leg
        /// line begins on the rim rather than at the centre. Example: ControlSize 40, centre
        /// (100,100) and next point (100,200) give an angle of π/2, so the result is (100,120).
        /// With no next point the angle is 0 and the result lies directly to the right of the
        /// centre.
        /// </summary>
        public Point? GetLineStart(Point? nextPoint)
        {
            Point centre = GetCentre();

            double angle;
            if (nextPoint == null)
                angle = 0.0;
            else
                angle = Math.Atan2(nextPoint.Value.Y - centre.Y, nextPoint.Value.X - centre.X);
            double lineWidth = (GetData().ControlSize) / 2.0;

            centre.X += lineWidth * Math.Cos(angle);
            centre.Y += lineWidth * Math.Sin(angle);

            return centre;
        }

        public bool ContainsPoint(Point? point)
        {
            if (point == null)
                return false;

            // Inside means within ControlSize/2 of the centre, boundary included, which is the
            // drawn circle's radius.
            if (Point.Subtract((Point)point, GetCentre()).Length <= GetData().ControlSize / 2.0)
                return true;

            return false;
        }

        /// <summary>
        /// The leg end is found the same way, aimed at the previous point instead of the next one.
        /// </summary>
        public Point? GetLineEnd(Point? previousPoint)
        {
            return GetLineStart(previousPoint);
        }

        public Point? GetLineStartTarget()
        {
            return GetCentre();
        }

        public Point? GetLineEndTarget()
        {
            return GetCentre();
        }

        public override bool IsFixedObject
        {
            get { return false; }
        }

        public override bool IsOrderedObject
        {
            get { return true; }
        }

        public override CourseObjectType DefaultObjectType
        {
            get { return CourseObjectType.Ordered; }
        }

        #endregion

        #region IGetVisual Members

        public FrameworkElement GetOutlineVisual()
        {
            Brush outlineColour = Brushes.Black;

            Path path = new Path();
            path.Data = this.GetGeometry();
            path.Stroke = outlineColour;
            path.StrokeThickness = 1.0;

            return path;
        }

        public FrameworkElement GetVisual(CourseViewType viewType)
        {
            OPlannerData data = GetData();
            // ControlColour must be text that ColorConverter can read, such as a hex value or a
            // named colour; ConvertFromString throws for text it cannot parse.
            Brush colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

            Path path = new Path();
            path.Data = this.GetGeometry();
            path.Stroke = colour;
            path.StrokeThickness = data.LineWidth;
            path.Fill = Brushes.Transparent;


            return path;
        }

        /// <summary>
        /// The pen's width widens the bounds by the stroke; its brush plays no part. With a
        /// transform, the copy keeps its own scale first in the group and the caller's transform is
        /// applied after it.
        /// </summary>
        public Rect GetVisualBounds(Transform transform)
        {
            Pen pen = new Pen(Brushes.Black, GetData().LineWidth);

            Geometry geom = this.GetGeometry();
            if (transform == null)
                return geom.GetRenderBounds(pen);

            geom = geom.Clone();
            TransformGroup group = new TransformGroup();
            if (geom.Transform != null)
                group.Children.Add(geom.Transform.Clone());
            group.Children.Add(transform);
            geom.Transform = group;

            return geom.GetRenderBounds(pen);
        }

        #endregion

        /// <summary>
        /// A new geometry is built on each call, so setting its Transform here affects no other
        /// caller.
        /// </summary>
        private Geometry GetGeometry()
        {
            double scale = GetData().ControlSize / 100.0;

            Geometry outerCircle = new EllipseGeometry(new Point(0.0, 0.0), 50, 50);
            outerCircle.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

            return outerCircle;
        }
    }
}
