/*
 * A plain course line that adds only its own code prefix, XML tag and cloning to the linear
 * drawing behaviour, so it draws in the course colour and line width and joins as an ordered
 * object.
 */
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;

namespace OPlanner {
	public class OLine : OLinearDrawingObject {
		public OLine(OCodeContainer newParent) : base(newParent) {
		}
		public override string ObjectCodePrefix {
			get {
				return "L";
			}
		}
		public override string XmlTag {
			get {
				return "OLine";
			}
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			OLine clone = new OLine(newParent);
			PopulateClone(clone);
			return clone;
		}
	}
}
