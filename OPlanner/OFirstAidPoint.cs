/*
 * A first-aid symbol: a plus sign built from two crossing rectangles centred on the origin and
 * scaled by the course control size. The same geometry feeds the filled visual, the black outline
 * and the bounds, while hit testing uses a circle of half the control size around GetCentre.
 * Beyond the base object's data, only the DisplayGlobally flag is stored; it is written when false
 * and restored in Load.
 */
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;

namespace OPlanner {
	public class OFirstAidPoint : OOpacityMapObject, IGetVisual, IGlobalObject, ICourseObject {
		bool displayGlobally;
		public OFirstAidPoint(OCodeContainer newParent) : base(newParent) {
			displayGlobally = true;
		}
		public override string ObjectCodePrefix {
			get {
				return "FA";
			}
		}
		public override string XmlTag {
			get {
				return "OFirstAidPoint";
			}
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			OFirstAidPoint clone = new OFirstAidPoint(newParent);
			PopulateClone(clone);
			return clone;
		}
		public bool ContainsPoint(Point? point) {
			if (point == null)
				return false;
			// The hit area is a circle: a point within ControlSize / 2 of the centre counts, so
			// clicks in the empty corners between the arms also hit.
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
			var firstAidClone = (OFirstAidPoint)clone;
			firstAidClone.DisplayGlobally = DisplayGlobally;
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
			// Unlike OAreaBlock, no fallback colour is used; the control colour string is
			// converted as it is.
			Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

			Path path = new Path();
			path.Data = GetGeometry();
			path.Fill = brush;
			return path;
		}
		public Rect GetVisualBounds(Transform transform) {

			// Bounds are measured as if the shape were stroked with the course line width, so they
			// reach past the filled shape by half that width on each side.
			System.Windows.Media.Pen p = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, GetData().LineWidth);
			Geometry g = GetGeometry();
			if (transform == null)
				return g.GetRenderBounds(p);

			// The caller's transform is added after the size scaling, so the symbol is scaled
			// about its centre first.
			g = g.Clone();
			TransformGroup tg = new TransformGroup();
			if (g.Transform != null)
				tg.Children.Add(g.Transform.Clone());
			tg.Children.Add(transform);
			g.Transform = tg;
			return g.GetRenderBounds(p);
		}

		private Geometry GetGeometry() {
			// With ControlSize 200 the scale is 2, so each arm spans -60 to 60 and is 28 units
			// thick.
			double scale = GetData().ControlSize / 100;
			// Both rectangles are 60 by 14 units in a 100-unit design; their union merges the
			// overlap so the filled plus has one outline.
			Geometry g = Geometry.Combine(Geometry.Parse("M -30,-7 L 30,-7 L 30,7 L -30,7 L -30,-7").Clone(), Geometry.Parse("M -7,-30 L -7,30 L 7,30 L 7,-30 L -7,-30").Clone(), GeometryCombineMode.Union, null);
			g.Transform = new ScaleTransform(scale, scale, 0, 0);
			return g;
		}
	}
}
