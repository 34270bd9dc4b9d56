/*
 * Draws a rectangle as an unfilled outline with rounded corners, styled by the RectangleSymbol
 * found through TargetSymbol, and reports its bounds. Only the matching map colour with a positive
 * stroke is drawn. A missing or hidden symbol, or an empty rectangle, gives nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace OcadMapLibrary
{
	public class RectangleObject : MapObject
	{
		Rect data;
		public Rect Data {
			get {
				return data;
			}
			set {
				data = value;
			}
		}

		public override void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor)
		{
			RectangleSymbol symbol = (RectangleSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
			if (symbol == null) {
				return;
			}
			if (symbol.IsHidden) {
				return;
			}
			if (data.IsEmpty) {
				return;
			}
			if (symbol.StrokeColor.Matches(mapColor) == false) {
				return;
			}
			if (symbol.StrokeThickness <= 0)
				return;
			Brush brush = new SolidColorBrush(mapColor.Color);
			Pen pen = new Pen(brush, symbol.StrokeThickness);
			drawingContext.DrawRoundedRectangle(null, pen, data, symbol.CornerRadiusX, symbol.CornerRadiusY);
		}

		public override Rect GetBoundingRect(List<MapSymbol> mapSymbols)
		{
			RectangleSymbol symbol = (RectangleSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
			Rect result = Rect.Empty;
			if (symbol == null) {
				return result;
			}
			if (symbol.IsHidden) {
				return result;
			}
			if (data.IsEmpty) {
				return result;
			}
			// The pen straddles the edge, so each side grows by half the stroke: a 10 × 10
			// rectangle with stroke 2 becomes 12 × 12.
			result = data;
			result.Inflate(symbol.StrokeThickness / 2, symbol.StrokeThickness / 2);
			return result;
		}
	}
}
