/*
 * Represents a drinks-point marker: a fixed, unordered course object drawn as a tapering outline
 * scaled from the shared ControlSize setting. It offers no leg-line anchors, only a circular
 * ContainsPoint test of radius ControlSize/2. Its one extra setting, DisplayGlobally, starts true
 * and is written to XML only when false. Load reads it back after the base load succeeds, and
 * PopulateClone copies it after the base copy.
 */
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;
using System.Windows.Controls;

namespace OPlanner
{
    public class ODrinksPoint : OOpacityMapObject, IGetVisual, IGlobalObject, ICourseObject
    {
        private bool displayGlobally;

        public ODrinksPoint(OCodeContainer newParent)
            : base(newParent)
        {
            displayGlobally = true;
        }

        public override string ObjectCodePrefix
        {
            get { return "DP"; }
        }


        public override string XmlTag
        {
            get { return "ODrinksPoint"; }
        }

        public override OBaseObject Clone(OCodeContainer newParent)
        {
            ODrinksPoint clone = new ODrinksPoint(newParent);
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Distance test against ControlSize/2 around the centre, boundary included. Example: with
        /// ControlSize 20, a point exactly 10 units from the centre counts as inside.
        /// </summary>
        public bool ContainsPoint(Point? point)
        {
            if (point == null)
                return false;

            if (Point.Subtract((Point)point, GetCentre()).Length <= GetData().ControlSize / 2.0)
                return true;

            return false;
        }
        
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement elem = base.GetXmlElement(doc);
            if (!DisplayGlobally)
            {
                elem.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
            }
            return elem;
        }

        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            ODrinksPoint drinksClone = (ODrinksPoint)clone;
            drinksClone.DisplayGlobally = this.DisplayGlobally;
        }


        /// <summary>
        /// Returns false without reading DisplayGlobally when the base load fails; a missing or
        /// unparseable attribute keeps the true default.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            if (!base.Load(node))
                return false;

            XmlAttribute atrDisplayGlobally = node.Attributes["DisplayGlobally"];
            bool val;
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
            get { return false; }
        }

        /// <summary>
        /// Fixed rather than ordered, unlike the start, control, crossing-point and finish classes.
        /// </summary>
        public virtual CourseObjectType DefaultObjectType
        {
            get { return CourseObjectType.Fixed; }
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
            Canvas visual = new Canvas();

            Brush colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));
            Path path = new Path();
            path.Data = this.GetGeometry();
            path.Stroke = colour;
            path.StrokeThickness = data.LineWidth;

            visual.Children.Add(path);

            path = new Path();
            double scale = GetData().ControlSize / 100.0;

            // A closed version of the outline: the upper arc, a side down to (15,30), the bottom
            // arc back to (-15,30) and the other side. Its Transparent fill with no stroke lets
            // WPF hit-test the interior without drawing anything.
            Geometry innerCircle = Geometry.Parse("M -30,-30 A 60,60 0 0 1 30,-30 L 15,30 A 30,30 0 0 0 -15,30 L -30,-30").Clone();
          
            innerCircle.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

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

            // The clone's Transform becomes a group that applies its own scale first and then the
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

        private Geometry GetGeometry()
        {
            double scale = GetData().ControlSize / 100.0;

            // Open subpaths: two radius-60 arcs between (-30,-30) and (30,-30) with opposite sweep
            // flags form a lens-shaped top. Two sides narrow to (±15,30), and a radius-30 arc
            // joins the bottom ends. The figure spans x from -30 to 30, so at ControlSize 100 it
            // is 60 units wide before the stroke.
            Geometry outerCircle =
            Geometry.Parse("M -30,-30 A 60,60 0 0 0 30,-30 M -30,-30 A 60,60 0 0 1 30,-30 M -30,-30 L -15,30  M 30,-30 L 15,30 M-15,30 A 30,30 0 0 0 15,30").Clone();

            outerCircle.Transform = new ScaleTransform(scale, scale, 0.0, 0.0);

            return outerCircle;
        }
    }
    
}
