/*
 * Base of placed map objects: each refers to its symbol through TargetSymbol and must draw itself
 * for one map color and report its bounds. Both calls get the whole symbol list so the reference
 * can be resolved then.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public abstract class MapObject
    {
        private MapSymbolRef targetSymbol;

        //-----------------------------------------------------

        public abstract void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor);

        public abstract Rect GetBoundingRect(List<MapSymbol> mapSymbols);

        //-----------------------------------------------------

        public MapSymbolRef TargetSymbol
        {
            get { return this.targetSymbol; }
            set { this.targetSymbol = value; }
        }
    }
}
