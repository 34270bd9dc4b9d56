/*
 * Base for closed, filled drawing objects: the constructor closes the path, and the default visual
 * fills its geometry with the course control colour and draws no stroke.
 */
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace OPlanner {
	public abstract class OAreaDrawingObject : ODrawingObject {
		public OAreaDrawingObject(OCodeContainer newParent)
			: base(newParent) {
			// Closing makes the outline return from its last point to its first.
			Path.IsClosed = true;
		}
		public override bool HasStroke { get { return false; } }
		public override bool HasFill { get { return true; } }
		public override FrameworkElement GetVisual(CourseViewType viewType) {
			var data = GetData();
			Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

			System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
			path.Data = Path.GetGeometry();
			path.Fill = brush;
			return path;
		}
	}
}
