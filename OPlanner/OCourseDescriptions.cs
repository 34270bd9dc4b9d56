/*
 * Holds the settings for a course-description block placed on the map: whether it shows globally,
 * a text flag, an optional title and a row limit. Each setting is written as an attribute only
 * when it differs from its constructor default. Load reads each one back and skips values that
 * fail to parse, and PopulateClone copies them all onto the instance that Clone creates. It is a
 * fixed, non-ordered course object.
 */
using System;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Xml;

namespace OPlanner {
	public class OCourseDescriptions : OOpacityMapObject, IGlobalObject, ICourseObject {

		bool displayGlobally;
		bool isText;
		string title;
		Int32 maxRows;
		public OCourseDescriptions(OCodeContainer newParent) : base(newParent) {
			displayGlobally = true;
			// Sets the inherited depth field to 1000, against 500 for OTransparentArea.
			this.depth = 1000;
			this.isText = false;
			// Zero is the unsaved default: GetXmlElement writes MaxRows only when it is above 0,
			// so a zero or negative value loaded from XML is dropped on the next save.
			this.maxRows = 0;
			this.title = null;
		}
		public override string ObjectCodePrefix {
			get {
				return "CD";
			}
		}

		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = base.GetXmlElement(doc);
			if (!displayGlobally)
				e.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
			if (this.isText)
				e.SetAttribute("IsText", IsText.ToString());
			// Null and empty titles both count as absent, so a saved file never carries an empty
			// Title attribute.
			if (this.Title != null && this.title != "")
				e.SetAttribute("Title", Title);
			if (this.MaxRows > 0)
				e.SetAttribute("MaxRows", MaxRows.ToString());
			return e;
		}
		public override string XmlTag {
			get {
				return "OCourseDescriptions";
			}
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			OCourseDescriptions clone = new OCourseDescriptions(newParent);
			PopulateClone(clone);
			return clone;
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
			xa = node.Attributes["IsText"];
			if (xa != null) {
				bool tv;
				if (bool.TryParse(xa.Value, out tv))
					this.isText = tv;
			}
			xa = node.Attributes["MaxRows"];
			if (xa != null) {
				Int32 iv;
				// Any integer parses, including zero and negatives; non-numeric text leaves the
				// current value.
				if (Int32.TryParse(xa.Value, out iv))
					this.maxRows = iv;
			}
			xa = node.Attributes["Title"];
			if (xa != null) {
				this.title = xa.Value;
			}
			return true;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			OCourseDescriptions cd = (OCourseDescriptions)clone;
			cd.DisplayGlobally = DisplayGlobally;
			cd.IsText = IsText;
			cd.MaxRows = MaxRows;
			cd.Title = Title;
		}
		public bool DisplayGlobally {
			get { return displayGlobally; }
			set { displayGlobally = value; }
		}
		public bool IsText {
			get { return this.isText; }
			set { this.isText = value; }
		}
		public string Title {
			get { return this.title; }
			set { this.title = value; }
		}
		public Int32 MaxRows {
			get { return this.maxRows; }
			set { this.maxRows = value; }
		}
		/// <summary>
		/// Always fixed and never ordered, matching a DefaultObjectType of Fixed.
		/// </summary>
		public virtual bool IsFixedObject { get { return true; } }
		public virtual bool IsOrderedObject { get { return false; } }
		public virtual CourseObjectType DefaultObjectType { get { return CourseObjectType.Fixed; } }
		/// <summary>
		/// Overrides the base class to report the block as not centred.
		/// </summary>
		public override bool IsCentred { get { return false; } }
	}
}
