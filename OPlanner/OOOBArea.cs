/*
 * An area drawn as hatching, using HatchedArea from OcdToXamlConverter, instead of a solid fill.
 * Like OAreaBlock, it is a fixed closed path whose fill is used for hit testing. Its only extra
 * state is the DisplayGlobally flag, which is written when false, read back in Load and copied in
 * PopulateClone.
 */
using System;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;
using OcdToXamlConverter;

namespace OPlanner {
	public class OOOBArea : OAreaDrawingObject, IGlobalObject {
		bool displayGlobally;
		public OOOBArea(OCodeContainer newParent) : base(newParent) {
			displayGlobally = true;
		}
		public override string ObjectCodePrefix {
			get {
				return "OOBA";
			}
		}
		public override string XmlTag {
			get {
				return "OOOBArea";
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
			var areaClone = (OOOBArea)clone;
			areaClone.DisplayGlobally = DisplayGlobally;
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
			OOOBArea clone = new OOOBArea(newParent);
			PopulateClone(clone);
			return clone;
		}
		public override bool ContainsPoint(Point? point) {
			if (point == null)
				return false;
			// The point is tested against the stored geometry directly, without adding X and Y, so
			// it must be given in the path's own coordinates.
			return Path.GetGeometry().FillContains((Point)point);
		}
		public override bool IsFixedObject { get { return true; } }
		public override bool IsOrderedObject { get { return false; } }
		public override CourseObjectType DefaultObjectType { get { return CourseObjectType.Fixed; } }

		public override FrameworkElement GetVisual(CourseViewType viewType) {
			var data = GetData();
			var ha = new HatchedArea();

			double lineSpacing = data.LineWidth * 2; Double lineWidth = data.LineWidth;

			// The hatch uses the course control colour; the area has no colour of its own, unlike
			// OAreaBlock.
			Color hatchColour = (Color)ColorConverter.ConvertFromString(data.ControlColour);

			ha.HatchColor = hatchColour;
			ha.HatchLineSpacing = lineSpacing;
			ha.HatchLineWidth = lineWidth;

			ha.Data = Path.GetGeometry();
			return ha;
		}
	}
}
