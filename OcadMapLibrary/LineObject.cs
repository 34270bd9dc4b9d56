/*
 * Pairs a path figure with the line symbol found through TargetSymbol and hands drawing and bounds
 * to that symbol. Without a symbol, nothing is drawn and the bounds are empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace OcadMapLibrary
{
	public class LineObject : MapObject
	{
		MapPathFigure data;
		public MapPathFigure Data {
			get {
				return data;
			}
			set {
				data = value;
			}
		}

		public override void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor)
		{
			// The found symbol must be a LineSymbol, because a symbol of any other type makes this
			// cast throw.
			LineSymbol symbol = (LineSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
			if (symbol == null) {
				return;
			}
			symbol.DrawSymbol(this.Data, drawingContext, mapColor);
		}

		public override Rect GetBoundingRect(List<MapSymbol> mapSymbols)
		{
			LineSymbol symbol = (LineSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
			if (symbol == null) {
				return Rect.Empty;
			}
			return symbol.GetBoundingRect(Data);
		}
	}
}
