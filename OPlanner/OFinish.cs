/*
 * Represents a finish marker drawn as two concentric circles with radii 60 and 40 in a 100-unit
 * frame, so the outer diameter is 6/5 of the shared ControlSize. Leg lines end on that outer
 * circle: GetLineStart steps ControlSize*6/5/2 from the centre toward the neighbouring point, and
 * GetLineEnd reuses it. ContainsPoint tests the same radius. DisplayGlobally starts false and is
 * written to XML only when true. Load reads it back after a successful base load, and
 * PopulateClone copies it after the base copy.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;
using System.Windows.Controls;

namespace OPlanner
{
    public class OFinish : OOpacityMapObject, IConnectableObject, IGetVisual, IGlobalObject, IAllControls, ICourseObject
    {
        /// <summary>
        /// Defaults to false, the reverse of the crossing-point and drinks-point classes, so only
        /// true is stored in XML.
        /// </summary>
        private bool displayGlobally;

        public OFinish(OCodeContainer newParent)
            : base(newParent)
        {
            displayGlobally = false;
        }

        public override string ObjectCodePrefix
        {
            get { return "F"; }
        }

        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement elem = base.GetXmlElement(doc);
            if (DisplayGlobally)
            {
                elem.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
            }
            return elem;
        }

        public override string XmlTag
        {
            get { return "OFinish"; }
        }

        public override OBaseObject Clone(OCodeContainer newParent)
        {
            OFinish clone = new OFinish(newParent);
            PopulateClone(clone);
            return clone;
        }

        public Point? GetLineStart(Point? nextPoint)
        {
            Point centre = GetCentre();

            double angle;
            if (nextPoint == null)
                angle = 0.0;
            else
                angle = Math.Atan2(nextPoint.Value.Y - centre.Y, nextPoint.Value.X - centre.X);
            // Half of 6/5 of ControlSize, which is the outer ring's radius. Example: ControlSize
            // 50, centre (0,0) and next point (0,-80) give an angle of -π/2, so the start is
            // (0,-30).
            double lineWidth = (GetData().ControlSize * 6.0 / 5.0) / 2.0;

            centre.X += lineWidth * Math.Cos(angle);
            centre.Y += lineWidth * Math.Sin(angle);

            return centre;
        }

        public bool ContainsPoint(Point? point)
        {
            if (point == null)
                return false;

            // The same 0.6×ControlSize radius as the outer ring, boundary included.
            if (Point.Subtract((Point)point, GetCentre()).Length <= GetData().ControlSize * 6.0 / 5.0 / 2.0)
                return true;

            return false;
        }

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

        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OFinish ofClone = (OFinish)clone;
            ofClone.DisplayGlobally = this.DisplayGlobally;
        }

        public override bool Load(XmlNode node)
        {
            if (!base.Load(node))
                return false;

            XmlAttribute atrDisplayGlobally = node.Attributes["DisplayGlobally"];
            bool val;
            // A missing or unparseable attribute keeps the false default set in the constructor.
            if (atrDisplayGlobally != null && bool.TryParse(atrDisplayGlobally.Value, out val))
            {
                this.displayGlobally = val;
            }

            return true;
        }

        #region IGlobalObject Members

        public bool DisplayGlobally
        {
            get
            {
                return displayGlobally;
            }
            set
            {
                displayGlobally = value;
            }
        }

        #endregion

        #region ICourseObject Members

        public virtual bool IsFixedObject
        {
            get { return true; }
        }

        public virtual bool IsOrderedObject
        {
            get { return true; }
        }

        public virtual CourseObjectType DefaultObjectType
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
            Canvas visual = new Canvas();

            OPlannerData data = GetData();
            Brush colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

            Path path = new Path();
            path.Data = this.GetGeometry();
            path.Stroke = colour;
            path.StrokeThickness = data.LineWidth;
            path.Fill = Brushes.Transparent;

            visual.Children.Add(path);

            double scale = GetData().ControlSize / 100.0;

            // A radius-60 disc with Transparent fill and no stroke. Under GeometryGroup's default
            // even-odd fill rule, the rings path fills only the band between its circles; this
            // disc also covers the inner circle's interior for hit testing.
            Geometry innerCircle = new EllipseGeometry(new Point(0.0, 0.0), 60, 60);
            innerCircle.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

            path = new Path();
            path.Data = innerCircle;
            path.Fill = Brushes.Transparent;

            visual.Children.Add(path);

            return visual;
        }

        public Rect GetVisualBounds(Transform transform)
        {
            Pen pen = new Pen(Brushes.Black, GetData().LineWidth);

            Geometry geom = this.GetGeometry();
            if (transform == null)
                return geom.GetRenderBounds(pen);

            // The clone's Transform becomes a group that applies the ring scale first and then the
            // caller's transform.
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
        /// Both circles sit in one GeometryGroup, so a single ScaleTransform on the group sizes
        /// them together.
        /// </summary>
        private Geometry GetGeometry()
        {
            double scale = GetData().ControlSize / 100.0;

            Geometry outerCircle = new EllipseGeometry(new Point(0.0, 0.0), 60, 60);

            GeometryGroup group = new GeometryGroup();
            group.Children.Add(outerCircle);

            Geometry innerCircle = new EllipseGeometry(new Point(0.0, 0.0), 40.0, 40.0);
            group.Children.Add(innerCircle);

            group.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

            return group;
        }
    }
    
}
