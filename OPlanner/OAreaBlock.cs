/*
 * Defines a filled closed area that takes its colour from its own FillColor string instead of from
 * the shared course data used by the other area types. The colour and the DisplayGlobally flag are
 * added as attributes to the element built by the base class, read back in Load, and copied by
 * PopulateClone onto the fresh instance that Clone creates. GetVisual fills the path geometry, and
 * hit testing uses that same geometry's fill.
 */
using System;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;

namespace OPlanner {
	public class OAreaBlock : OAreaDrawingObject, IGlobalObject {
		/// <summary>
		/// Defaults to true and is written to XML only when false, so a missing attribute on load
		/// leaves the default in place.
		/// </summary>
		bool displayGlobally;
		string fillColor;
		public OAreaBlock(OCodeContainer newParent) : base(newParent) {
			displayGlobally = true;
			// Set through the property so a new block starts white; Load replaces it only when a
			// FillColor attribute exists.
			FillColor = "#FFFFFF";
		}
		public override string ObjectCodePrefix {
			get {
				return "AB";
			}
		}
		public override string XmlTag {
			get {
				return "OAreaBlock";
			}
		}
		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = base.GetXmlElement(doc);
			if (!displayGlobally)
				e.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
			// Only blank or whitespace colours are skipped, so the white default is still saved
			// explicitly.
			if (!string.IsNullOrWhiteSpace(this.FillColor))
				e.SetAttribute("FillColor", FillColor);
			return e;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			var blockClone = (OAreaBlock)clone;
			blockClone.DisplayGlobally = DisplayGlobally;
			blockClone.FillColor = FillColor;
		}
		public override bool Load(XmlNode node) {
			if (!base.Load(node))
				return false;
			XmlAttribute xa = node.Attributes["DisplayGlobally"];
			if (xa != null) {
				bool tv;
				// An unparseable value such as "yes" is ignored, keeping the current setting.
				if (bool.TryParse(xa.Value, out tv))
					displayGlobally = tv;
			}
			xa = node.Attributes["FillColor"];
			if (xa != null) {
				fillColor = xa.Value;
			}
			return true;
		}
		public bool DisplayGlobally {
			get { return displayGlobally; }
			set { displayGlobally = value; }
		}
		public string FillColor {
			get { return fillColor; }
			set { fillColor = value; }
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			OAreaBlock clone = new OAreaBlock(newParent);
			PopulateClone(clone);
			return clone;
		}
		public override bool ContainsPoint(Point? point) {
			if (point == null)
				return false;
			return Path.GetGeometry().FillContains((Point)point);
		}
		public override bool IsFixedObject { get { return true; } }
		public override bool IsOrderedObject { get { return false; } }
		public override CourseObjectType DefaultObjectType { get { return CourseObjectType.Fixed; } }

		public override FrameworkElement GetVisual(CourseViewType viewType) {
			Color color;
			try {
				// Any string ColorConverter rejects, such as an empty or misspelled name, falls
				// back to transparent, so a bad saved colour gives an invisible fill instead of an
				// exception.
				color = (Color)ColorConverter.ConvertFromString(FillColor);
			} catch (Exception) {
				color = Colors.Transparent;
			}
			Brush brush = new SolidColorBrush(color);

			System.Windows.Shapes.Path path = new System.Windows.Shapes.Path(); ;
			path.Data = Path.GetGeometry();
			path.Fill = brush;
			return path;
		}
	}
}
