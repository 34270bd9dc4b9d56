/*
 * Base for objects drawn as a CustomPath whose points are stored relative to the object's X and Y.
 * AddLineSegment and AddQuadraticBezierSegment convert absolute points to relative ones. The
 * geometry is saved as a path-markup string in an attribute and parsed back in Load, and
 * PopulateClone gives the copy a clone of the geometry. Subclasses choose stroke or fill, hit
 * testing and course role through the abstract members.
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
	public abstract class ODrawingObject : OOpacityMapObject, IGetVisual, ICourseObject {
		CustomPath path;
		public ODrawingObject(OCodeContainer newParent) : base(newParent) {
			path = new CustomPath();
			DrawingMode = OPlanner.DrawingMode.Freehand;
		}
		/// <summary>
		/// Defaults to Freehand, which is left out of the XML; any other mode is saved by name.
		/// </summary>
		public DrawingMode DrawingMode;
		public override XmlElement GetXmlElement(XmlDocument doc) {
			XmlElement e = base.GetXmlElement(doc);
			PathGeometry pg = path.GetGeometry();
			if (pg != null)
				e.SetAttribute("Geometry", pg.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if (DrawingMode != OPlanner.DrawingMode.Freehand)
				e.SetAttribute("DrawingMode", DrawingMode.ToString());
			return e;
		}
		public override bool Load(XmlNode node) {
			if (!base.Load(node))
				return false;
			XmlAttribute xa = node.Attributes["Geometry"];
			if (xa != null) {
				Geometry geometry = null;
				try {
					// Malformed markup is caught and the path is left as it was, so one bad
					// attribute does not stop the rest of the object from loading.
					geometry = Geometry.Parse(xa.Value);
				} catch (Exception) {
					geometry = null;
				}
				if (geometry != null) {
					this.path.Load(PathGeometry.CreateFromGeometry(geometry));
				}
			}
			xa = node.Attributes["DrawingMode"];
			// IsDefined with a string matches only exact member names, so numeric or differently
			// cased values are ignored and the mode stays as it was.
			if (xa != null && Enum.IsDefined(typeof(OPlanner.DrawingMode), xa.Value))
				DrawingMode = (DrawingMode)Enum.Parse(typeof(OPlanner.DrawingMode), xa.Value);
			return true;
		}
		public override void PopulateClone(OBaseObject clone) {
			base.PopulateClone(clone);
			var drawingClone = (ODrawingObject)clone;
			// Clone shapes
			PathGeometry pg = path.GetGeometry();
			if (pg != null) {
				// Cloning the geometry keeps the two paths independent, so editing the clone's
				// segments cannot change this object.
				drawingClone.Path.Load(pg.Clone());
			}
			drawingClone.DrawingMode = DrawingMode;
		}
		public CustomPath Path { get { return path; } }
		public abstract bool ContainsPoint(Point? point);
		/// <summary>
		/// Sets the origin that AddLineSegment and AddQuadraticBezierSegment subtract, so call it
		/// before adding segments.
		/// </summary>
		public void SetStartPoint(Point point) {
			this.X = point.X;
			this.Y = point.Y;
		}

		public double GetLength() {
			return path.Length;
		}

		public abstract bool IsFixedObject { get; }
		public abstract bool IsOrderedObject { get; }
		public abstract CourseObjectType DefaultObjectType { get; }
		public abstract bool HasStroke { get; }
		public abstract bool HasFill { get; }
		public virtual FrameworkElement GetOutlineVisual() {
			Brush brush = Brushes.Black;
			System.Windows.Shapes.Path outline = new System.Windows.Shapes.Path();
			outline.Data = Path.GetGeometry();
			outline.Stroke = brush;
			outline.StrokeThickness = 1;
			return outline;
		}
		public Rect GetVisualBounds(Transform transform) {
			// The pen uses the course line width, so the bounds include the stroke and not just
			// the bare geometry.
			System.Windows.Media.Pen p = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, GetData().LineWidth);
			Geometry g = path.GetGeometry();
			// With no geometry yet, the bounds are an empty rectangle at the origin.
			if (g == null)
				return new Rect(0, 0, 0, 0);
			if (transform == null)
				return g.GetRenderBounds(p);

			// Working on a clone leaves the stored geometry's own transform untouched; the
			// caller's transform is applied after any existing one.
			g = g.Clone();
			TransformGroup tg = new TransformGroup();
			if (g.Transform != null)
				tg.Children.Add(g.Transform.Clone());
			tg.Children.Add(transform);
			g.Transform = tg;
			return g.GetRenderBounds(p);
		}
		public void AddLineSegment(Point point) {
			// Converts an absolute point to one relative to the origin: with X,Y at (100,50), the
			// point (130,70) is stored as (30,20).
			Path.AddLineSegment(new Point(point.X - X, point.Y - Y));
		}
		public void AddQuadraticBezierSegment(Point control, Point end) {
			Path.AddQuadraticBezierSegment(new Point(control.X - X, control.Y - Y), new Point(end.X - X, end.Y - Y));
		}
		public abstract FrameworkElement GetVisual(CourseViewType viewType);
	}
}
