/*
 * A boundary line that reuses the linear drawing object's path, saving and join-point behaviour,
 * but counts as a fixed course object instead of an ordered one. It starts fully opaque and draws
 * in the course colour at twice the normal line thickness. It adds the DisplayGlobally flag, which
 * is written when false, read back in Load and copied in PopulateClone.
 */
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;

namespace OPlanner {
	public class OUncrossableBoundary : OLinearDrawingObject, IGlobalObject {

		bool displayGlobally;
		public OUncrossableBoundary(OCodeContainer newParent) : base(newParent) {
			this.displayGlobally = true;
		}
		public override double DefaultOpacity {
			get { return 100; } // Strong colours here - hardly need to change
		}
		// a fixed object of a course, like the out-of-bounds areas
		public override bool IsOrderedObject { get { return false; } }
		/// <summary>
		/// With the inherited IsFixedObject of true, this makes the boundary fixed even though
		/// OLinearDrawingObject defaults to Ordered.
		/// </summary>
		public override CourseObjectType DefaultObjectType { get { return CourseObjectType.Fixed; } }
		public override string ObjectCodePrefix {
			get {
				return "UB";
			}
		}
		public override string XmlTag {
			get {
				return "OUncrossableBoundary";
			}
		}
		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = base.GetXmlElement(doc);
			if (!displayGlobally)
				e.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
			return e;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			OUncrossableBoundary boundaryClone = (OUncrossableBoundary)clone;
			boundaryClone.DisplayGlobally = DisplayGlobally;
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
		public override OBaseObject Clone(OCodeContainer newParent) {
			OUncrossableBoundary clone = new OUncrossableBoundary(newParent);
			PopulateClone(clone);
			return clone;
		}
		public override FrameworkElement GetVisual(CourseViewType viewType) {
			var data = GetData();
			Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

			System.Windows.Shapes.Path path = new System.Windows.Shapes.Path(); ;
			path.Data = Path.GetGeometry();
			path.Stroke = brush;
			// Twice the course line width, so a width of 2 draws a 4-unit stroke and the boundary
			// stands out from course lines drawn at the plain width.
			path.StrokeThickness = data.LineWidth * 2;

			return path;
		}
	}
}
