/*
 * Style of a rectangle object: the colour reference and thickness of its outline, and two corner
 * radii that RectangleObject passes to DrawRoundedRectangle as the x and y radii.
 */
using System.Windows;

namespace OcadMapLibrary
{
	public class RectangleSymbol : MapSymbol
	{
		MapColorRef strokeColor;
		public MapColorRef StrokeColor {
			get {
				return strokeColor;
			}
			set {
				strokeColor = value;
			}
		}
		double strokeThickness;
		public double StrokeThickness {
			get {
				return strokeThickness;
			}
			set {
				strokeThickness = value;
			}
		}
		double cornerRadiusX;
		public double CornerRadiusX {
			get {
				return cornerRadiusX;
			}
			set {
				cornerRadiusX = value;
			}
		}
		double cornerRadiusY;
		public double CornerRadiusY {
			get {
				return cornerRadiusY;
			}
			set {
				cornerRadiusY = value;
			}
		}
	}
}
