/*
 * Base for stroked, open-path objects that take part in a course's ordered sequence. Its join
 * methods report the path's first and last points in absolute coordinates, so connecting lines can
 * meet it at either end. An AutoJoin flag, true by default and saved only when false, is carried
 * through XML and cloning. The default visual strokes the path in the course colour and line
 * width.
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
	public abstract class OLinearDrawingObject : ODrawingObject, IConnectableObject, IAutoJoin {
		bool autoJoin;
		public OLinearDrawingObject(OCodeContainer newParent) : base(newParent) {
			autoJoin = true;
		}
		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = base.GetXmlElement(doc);
			if (!autoJoin)
				e.SetAttribute("AutoJoin", Convert.ToString(autoJoin));
			return e;
		}
		public override bool Load(XmlNode node) {
			if (!base.Load(node))
				return false;
			XmlAttribute xa = node.Attributes["AutoJoin"];
			if (xa != null) {
				bool tv;
				if (bool.TryParse(xa.Value, out tv))
					autoJoin = tv;
			}
			return true;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			OLinearDrawingObject linearClone = (OLinearDrawingObject)clone;
			linearClone.AutoJoin = AutoJoin;
		}

		public Point? GetLineStart(Point? nextPoint) {
			// The neighbouring point is ignored: this always returns the path's end point,
			// whatever point is passed.
			return GetLineStartTarget();
		}
		public Point? GetLineEnd(Point? previousPoint) {
			return GetLineEndTarget();
		}
		public Point? GetLineStartTarget() { // Finish of string
			// Path points are relative, so the origin is added back: with X,Y at (10,20) and a
			// path ending at (5,5), the target is (15,25).
			Point p = Path.End;
			p.X += X;
			p.Y += Y;
			return p;
		}
		public Point? GetLineEndTarget() { // Start of string
			Point p = Path.Start;
			p.X += X;
			p.Y += Y;
			return p;
		}
		/// <summary>
		/// Returns false for every point, so these objects are never selected by a point hit test
		/// through this method.
		/// </summary>
		public override bool ContainsPoint(Point? point) {
			if (point == null)
				return false;
			return false;
		}
		public bool AutoJoin {
			get { return autoJoin; }
			set { autoJoin = value; }
		}
		public override bool IsFixedObject { get { return true; } }
		/// <summary>
		/// Ordered, unlike the area objects; OUncrossableBoundary overrides this back to false.
		/// </summary>
		public override bool IsOrderedObject { get { return true; } }
		public override CourseObjectType DefaultObjectType { get { return CourseObjectType.Ordered; } }
		public override bool HasStroke { get { return true; } }
		public override bool HasFill { get { return false; } }
		public override FrameworkElement GetVisual(CourseViewType viewType) {
			var data = GetData();
			Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

			System.Windows.Shapes.Path path = new System.Windows.Shapes.Path(); ;
			path.Data = Path.GetGeometry();
			path.Stroke = brush;
			path.StrokeThickness = data.LineWidth;
			return path;
		}
	}
}
