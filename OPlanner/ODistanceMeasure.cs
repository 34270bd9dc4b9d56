/*
 * A measuring line that behaves as an ordered linear drawing object for saving, cloning and
 * joining, but draws its path as a thin red stroke instead of using the course colour and line
 * width.
 */
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace OPlanner {
	public class ODistanceMeasure : OLinearDrawingObject {
		public ODistanceMeasure(OCodeContainer newParent) : base(newParent) {
		}
		public override string ObjectCodePrefix {
			get {
				return "DM";
			}
		}
		public override string XmlTag {
			get {
				return "ODistanceMeasure";
			}
		}
		public override OBaseObject Clone(OCodeContainer newParent) {
			ODistanceMeasure clone = new ODistanceMeasure(newParent);
			PopulateClone(clone);
			return clone;
		}
		public override FrameworkElement GetVisual(CourseViewType viewType) {
			// Colour and width are fixed here and ignore GetData, so changing the course control
			// colour or line width leaves measurements unchanged.
			Brush brush = Brushes.Red;

			System.Windows.Shapes.Path path = new System.Windows.Shapes.Path(); ;
			path.Data = Path.GetGeometry();
			path.Stroke = brush;
			path.StrokeThickness = 1;
			return path;
		}
	}
}
