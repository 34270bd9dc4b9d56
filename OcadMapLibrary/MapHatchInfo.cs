/*
 * Plain data holder for hatching: a colour reference plus stroke thickness, spacing and angle
 * values, stored without any checks and with no drawing of its own.
 */
using System.Windows;
using System.Windows.Media;

namespace OcadMapLibrary
{
	public class MapHatchInfo
	{
		MapColorRef color;
		public MapColorRef Color {
			get {
				return color;
			}
			set {
				color = value;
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

		double hatchSpacing;
		public double HatchSpacing {
			get {
				return hatchSpacing;
			}
			set {
				hatchSpacing = value;
			}
		}

		double hatchAngle;
		public double HatchAngle {
			get {
				return hatchAngle;
			}
			set {
				hatchAngle = value;
			}
		}
	}
}
