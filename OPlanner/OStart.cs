/*
 * Represents a start marker drawn as an equilateral triangle whose side is 1.15 times the shared
 * ControlSize. Leg lines and hit tests use a circle of diameter ControlSize*1.15. Through
 * GetRotation it supplies an angle that turns the triangle's apex toward the next point on the
 * course. DisplayGlobally starts false and is written to XML only when true. Load reads it back
 * after a successful base load, and PopulateClone copies it after the base copy.
 */
using System;
using System.Xml;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace OPlanner
{
    public class OStart : OOpacityMapDescriptionObject, IConnectableObject, IGetVisual, IAutoRotate, IGlobalObject, IAllControls
    {
        private bool displayGlobally;
        
        public OStart(OCodeContainer newParent) : base(newParent)
        {
            displayGlobally = false;
        }

        public override string ObjectCodePrefix
        {
            get { return "S"; }
        }

        public override string XmlTag
        {
            get { return "OStart"; }
        }

        public override OBaseObject Clone(OCodeContainer newParent)
        {
            OStart clone = new OStart(newParent);
            PopulateClone(clone);
            return clone;
        }

        #region IConnectableObject Members

        public Point? GetLineStart(Point? nextPoint)
        {
            Point centre = GetCentre();

            double angle;
            if (nextPoint == null)
                angle = 0.0;
            else
                angle = Math.Atan2(nextPoint.Value.Y - centre.Y, nextPoint.Value.X - centre.X);
            // Example: ControlSize 40 gives a radius of 23, so with centre (0,0) and next point
            // (100,0) the line starts at (23,0).
            double lineWidth = (GetData().ControlSize * 1.15) / 2.0;

            centre.X += lineWidth * Math.Cos(angle);
            centre.Y += lineWidth * Math.Sin(angle);

            return centre;
        }

        public bool ContainsPoint(Point? point)
        {
            if (point == null)
                return false;

            if (Point.Subtract((Point)point, GetCentre()).Length <= GetData().ControlSize * 1.15 / 2.0)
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

        #endregion

        #region IAutoRotate Members

        /// <summary>
        /// Returns 90 degrees plus the atan2 direction to nextPoint. Example: a next point directly
        /// to the right has atan2 0, giving 90. A point directly above (smaller Y) has atan2 -90°,
        /// giving 0, where the apex at (0,-57.74) already faces it. With no next point the result
        /// is 0.
        /// </summary>
        public double GetRotation(Point? nextPoint)
        {
            Point centre = GetCentre();

            double angle;
            if (nextPoint == null)
                angle = 0.0;
            else
                angle = -Math.PI / 2.0 - Math.Atan2(nextPoint.Value.Y - centre.Y, nextPoint.Value.X - centre.X);
            return -angle * 180.0 / Math.PI;
        }

        #endregion
        

        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement elem = base.GetXmlElement(doc);
            if (DisplayGlobally)
            {
                elem.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
            }
            return elem;
        }

        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OStart startClone = (OStart)clone;
            startClone.DisplayGlobally = this.DisplayGlobally;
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

        public override bool IsFixedObject
        {
            get { return true; }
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

        /// <summary>
        /// Returns a single path with a Transparent fill on the triangle itself, so the whole
        /// interior is hit-testable without a second shape.
        /// </summary>
        public FrameworkElement GetVisual(CourseViewType viewType)
        {
            OPlannerData data = GetData();
            Brush colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

            Path path = new Path();
            path.Data = this.GetGeometry();
            path.Stroke = colour;
            path.StrokeThickness = data.LineWidth;
            path.Fill = Brushes.Transparent;

            return path;
        }

        public Rect GetVisualBounds(Transform transform)
        {
            Pen pen = new Pen(Brushes.Black, GetData().LineWidth);

            Geometry geom = this.GetGeometry();
            if (transform == null)
                return geom.GetRenderBounds(pen);

            // The clone's Transform becomes a group that applies the triangle's scale first and
            // then the caller's transform.
            geom = geom.Clone();
            TransformGroup group = new TransformGroup();
            if (geom.Transform != null)
                group.Children.Add(geom.Transform.Clone());
            group.Children.Add(transform);
            geom.Transform = group;

            return geom.GetRenderBounds(pen);
        }

        #endregion

        private Geometry GetGeometry()
        {
            // The 1.15 factor matches the radius used by GetLineStart and ContainsPoint.
            double scale = (GetData().ControlSize*1.15) / 100.0;

            // Each vertex lies 57.74 from the origin and the sides are 100 long, giving an
            // equilateral triangle centred on the origin with its apex toward negative Y. Scaled
            // by ControlSize*1.15/100, each side becomes 1.15×ControlSize. Clone gives a
            // modifiable copy of the parsed geometry before its Transform is set.
            Geometry path = Geometry.Parse("M 0,-57.74 L 50,28.87 L -50,28.87 L 0,-57.74").Clone();
            path.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

            return path;
        }
    }
}
