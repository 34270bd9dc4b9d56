/*
 * A fixed map object whose state is a single size plus the DisplayGlobally flag; no visual is
 * built here. Size starts at the value in OPlannerDefaults and is written to XML, in invariant
 * culture, only when it differs from that value. DisplayGlobally is written only when false. Load
 * restores whichever attributes are present, and PopulateClone copies both values.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Xml;

namespace OPlanner {
	public class OTransparentArea : OMapObject, IOneSizeable, IGlobalObject, ICourseObject {
		double size;
		bool displayGlobally;
		public OTransparentArea(OCodeContainer newParent) : base(newParent) {
			size = OPlannerDefaults.TransparentAreaSize;
			displayGlobally = true;
			// Sets the inherited depth field to 500, half the 1000 that OCourseDescriptions uses.
			depth = 500;
		}

		public double Size {
			get { return size; }
			set { size = value; }
		}
		public override string ObjectCodePrefix {
			get {
				return "TA";
			}
		}

		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = (base.GetXmlElement(doc));
			// Compares exactly with the default: any changed value is saved, and an equal one is
			// dropped, so on load such an object takes whatever OPlannerDefaults holds at that
			// time.
			if (size != OPlannerDefaults.TransparentAreaSize)
				e.SetAttribute("Size", size.ToString(CultureInfo.InvariantCulture));
			if (!displayGlobally)
				e.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
			return e;
		}
		public override string XmlTag {
			get {
				return "OTransparentArea";
			}
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			OTransparentArea clone = new OTransparentArea(newParent);
			PopulateClone(clone);
			return clone;
		}

		public override bool Load(XmlNode node) {
			if (!base.Load(node))
				return false;
			XmlAttribute xa = node.Attributes["Size"];
			if (xa != null) {
				Double d;
				// A value that fails to parse is skipped, leaving the default from the
				// constructor.
				if (OPlannerHelper.TryParseDouble(xa.Value, out d))
					this.size = d;
			}
			xa = node.Attributes["DisplayGlobally"];
			if (xa != null) {
				bool b;
				if (bool.TryParse(xa.Value, out b))
					displayGlobally = b;
			}
			return true;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			OTransparentArea ta = (OTransparentArea)clone;
			ta.Size = this.Size;
			ta.DisplayGlobally = this.DisplayGlobally;
		}
		public bool DisplayGlobally {
			get { return displayGlobally; }
			set { displayGlobally = value; }
		}
		public virtual bool IsFixedObject { get { return true; } }
		public virtual bool IsOrderedObject { get { return false; } }
		public virtual CourseObjectType DefaultObjectType { get { return CourseObjectType.Fixed; } }
	}
}
