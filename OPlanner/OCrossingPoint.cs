/*
 * Represents a crossing-point marker drawn as two quadratic curves that bow toward each other,
 * sized from the shared ControlSize setting. It carries two extra settings: a DisplayGlobally flag
 * that starts true and an optional text description. GetXmlElement writes these settings, Load
 * reads them back after the base load succeeds, and PopulateClone copies them after the base copy.
 * Leg lines attach at ControlSize/2 from the centre toward the neighbouring point. ContainsPoint
 * tests that same circle, which is wider than the drawn curves.
 */
using System;
using System.Xml;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace OPlanner
{
    public class OCrossingPoint : ORotatableObject, IConnectableObject, IGetVisual, IGlobalObject, ICourseObject, ITextDescription
    {
        /// <summary>
        /// Starts as true in the constructor; only the false value is written to XML.
        /// </summary>
        private bool displayGlobally;
        private string textDescription;

        public OCrossingPoint(OCodeContainer newParent)
            : base(newParent)
        {
            displayGlobally = true;
        }

        public override string ObjectCodePrefix
        {
            get { return "CP"; }
        }

        public override string XmlTag
        {
            get { return "OCrossingPoint"; }
        }

        public override OBaseObject Clone(OCodeContainer newParent)
        {
            OCrossingPoint clone = new OCrossingPoint(newParent);
            PopulateClone(clone);
            return clone;
        }

        #region IConnectableObject Members

        /// <summary>
        /// Moves ControlSize/2 from the centre toward nextPoint. Example: ControlSize 30, centre
        /// (0,0) and next point (10,10) give an angle of π/4, so the start is about (10.61,10.61).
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

            if (Point.Subtract((Point)point, GetCentre()).Length <= GetData().ControlSize/2.0)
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
        
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement elem = base.GetXmlElement(doc);
            // Written only when it differs from the true default, so a missing attribute loads
            // back as true.
            if (!DisplayGlobally)
            {
                elem.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
            }
            // Null and empty descriptions are both left out, and either one reloads as null.
            if (TextDescription != null && TextDescription != "")
            {
                elem.SetAttribute("TextDescription", TextDescription);
            }
            return elem;
        }

        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            // The cast throws if clone is not an OCrossingPoint; Clone always passes a fresh
            // instance of this type.
            OCrossingPoint crossingClone = (OCrossingPoint)clone;
            crossingClone.DisplayGlobally = this.DisplayGlobally;
            crossingClone.TextDescription = this.TextDescription;
        }


        public override bool Load(XmlNode node)
        {
            if (!base.Load(node))
                return false;

            XmlAttribute att = node.Attributes["DisplayGlobally"];
            bool val;
            // A missing or unparseable value leaves the constructor's true in place; bool.TryParse
            // ignores letter case, so the "False" written by ToString reads back.
            if (att != null && bool.TryParse(att.Value, out val))
            {
                this.displayGlobally = val;
            }
            att = node.Attributes["TextDescription"];
            if (att != null)
            {
                // A present attribute is taken as it is, including an empty one.
                this.TextDescription = att.Value;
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

        #region ITextDescription Members

        public string TextDescription
        {
            get
            {
                return textDescription;
            }
            set
            {
                textDescription = value;
            }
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
            // The canvas stacks two paths: the coloured curves, then a closed shape built from the
            // same curves.
            Canvas visual = new Canvas();

            Brush colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

            Path path = new Path();
            path.Data = this.GetGeometry();
            path.Stroke = colour;
            path.StrokeThickness = data.LineWidth;

            visual.Children.Add(path);

            double scale = GetData().ControlSize / 100.0;

            // The closed shape joins the curve ends with straight lines at top and bottom. It has
            // no stroke and a Transparent fill, so it shows nothing but still lets WPF hit-test
            // the area between the curves.
            Geometry innerCircle = Geometry.Parse("M -20,-35 Q 0,0 -20,35 L 20,35 Q 0,0 20,-35 L -20,-35").Clone();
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

            // The geometry is cloned before its Transform is replaced by a group holding its own
            // scale followed by the caller's transform.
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
            double scale = GetData().ControlSize / 100.0;

            // Two separate subpaths, each a quadratic curve from y -35 to y 35 with its control
            // point at the origin, so each bows toward the centre. Clone gives a modifiable copy
            // of the parsed geometry before its Transform is set.
            Geometry path = Geometry.Parse("M -20,-35 Q 0,0 -20,35 M 20,-35 Q 0,0 20,35").Clone();
            path.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

            return path;
        }
    }
}
