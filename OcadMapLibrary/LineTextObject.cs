/*
 * Places a text along a path: the object holds the path and the string, and looks up its line-text
 * symbol through TargetSymbol in the list passed to each draw or bounds call. If the lookup yields
 * null it draws nothing and reports Rect.Empty; otherwise the symbol does all layout.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class LineTextObject : MapObject
    {
        private MapPathFigure data;
        private string text;

        //-----------------------------------------------------

        public MapPathFigure Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        //-----------------------------------------------------

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        //-----------------------------------------------------

        public override void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor)
        {
            LineTextSymbol lineTextSymbol = (LineTextSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
            if (lineTextSymbol == null)
                return;

            // The symbol checks visibility, color match, blank text and path length itself, so
            // this call may still draw nothing.
            lineTextSymbol.DrawSymbol(this.text, this.Data, drawingContext, mapColor);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(List<MapSymbol> mapSymbols)
        {
            LineTextSymbol lineTextSymbol = (LineTextSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
            if (lineTextSymbol == null)
                return Rect.Empty;

            return lineTextSymbol.GetBoundingRect(this.Text, this.Data);
        }
    }
}
