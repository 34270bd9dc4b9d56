/*
 * A fixed cross symbol made of two diagonal strokes through the origin, scaled by the course
 * control size. GetVisual layers the stroked cross with a transparent square of the same extent on
 * a canvas, while the outline and bounds use only the cross geometry. Hit testing treats the
 * symbol as a circle of half the control size around GetCentre. DisplayGlobally is its only own
 * setting and is saved, loaded and cloned like the other global objects.
 */
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;

namespace OPlanner {
	public class OOOBCross : OOpacityMapObject, IGetVisual, IGlobalObject, ICourseObject {

		bool displayGlobally;
		public OOOBCross(OCodeContainer newParent) : base(newParent) {
			displayGlobally = true;
		}
		public override string ObjectCodePrefix {
			get {
				return "OOBC";
			}
		}
		public override string XmlTag {
			get {
				return "OOOBCross";
			}
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			OOOBCross clone = new OOOBCross(newParent);
			PopulateClone(clone);
			return clone;
		}
		public bool ContainsPoint(Point? point) {
			if (point == null)
				return false;
			// The circle of radius ControlSize / 2 covers more than the strokes, so a point
			// between the arms still selects the cross.
			if (Point.Subtract((Point)point, GetCentre()).Length <= GetData().ControlSize / 2)
				return true;
			return false;
		}
		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = base.GetXmlElement(doc);
			if (!displayGlobally)
				e.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
			return e;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			var crossClone = (OOOBCross)clone;
			crossClone.DisplayGlobally = DisplayGlobally;
		}
		public override bool Load(XmlNode node) {
			if (!base.Load(node))
				return false;
			XmlAttribute xa = node.Attributes["DisplayGlobally"];
			if (xa != null) {
				bool tv;
				if (bool.TryParse(xa.Value, out tv))
					displayGlobally = tv;
			}
			return true;
		}
		public bool DisplayGlobally {
			get { return displayGlobally; }
			set { displayGlobally = value; }
		}
		public virtual bool IsFixedObject { get { return true; } }
		public virtual bool IsOrderedObject { get { return false; } }
		public virtual CourseObjectType DefaultObjectType { get { return CourseObjectType.Fixed; } }
		public FrameworkElement GetOutlineVisual() {
			Brush brush = Brushes.Black;
			Path path = new Path();
			path.Data = GetGeometry();
			path.Stroke = brush;
			path.StrokeThickness = 1;
			return path;
		}

		public FrameworkElement GetVisual(CourseViewType viewType) {
			var data = GetData();
			// A canvas is returned so the two paths below can be stacked and positioned as one
			// element.
			Canvas c = new Canvas();

			Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

			Path path = new Path();
			path.Data = GetGeometry();
			path.Stroke = brush;
			// Drawn with the course line width, while GetOutlineVisual uses a fixed width of 1.
			path.StrokeThickness = data.LineWidth;
            c.Children.Add(path);

            double scale = GetData().ControlSize / 100;
            // This is the same 60-unit square that the cross spans, scaled the same way, so the
            // added shape lines up with the strokes.
            Geometry g = Geometry.Parse("M -30,-30 L -30,30 L 30,30 L 30,-30 L -30,-30").Clone();
            g.Transform = new ScaleTransform(scale, scale, 0, 0);
            path = new Path();
            path.Data = g;
            // A transparent brush, unlike no brush, takes part in WPF hit testing, so pointer
            // input anywhere in the square reaches the visual and not just the thin diagonals.
            path.Fill = Brushes.Transparent;
            c.Children.Add(path);

			return c;
		}
        public Rect GetVisualBounds(Transform transform) {
            // Bounds come from the cross strokes alone, widened by the course line width; the
            // transparent square from GetVisual is not included.
            System.Windows.Media.Pen p = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, GetData().LineWidth);
            Geometry g = GetGeometry();
			if (transform == null)
				return g.GetRenderBounds(p);

			g = g.Clone();
			TransformGroup tg = new TransformGroup();
			if (g.Transform != null)
				tg.Children.Add(g.Transform.Clone());
			tg.Children.Add(transform);
			g.Transform = tg;
			return g.GetRenderBounds(p);
		}

        private Geometry GetGeometry() {
            double scale = GetData().ControlSize / 100;
			// The two diagonals join opposite corners of a 60-unit square; with ControlSize 200
			// the scale is 2 and the strokes reach from -60 to 60 on each axis.
			Geometry g = Geometry.Parse("M -30,-30 L 30,30  M 30,-30 L -30,30").Clone();
			g.Transform = new ScaleTransform(scale, scale, 0, 0);
			return g;
		}
	}
}
