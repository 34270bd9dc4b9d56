/*
 * A filled map area that holds its outline geometry and a fill rotation, and leaves drawing and
 * bounds to the area symbol it refers to. Each call looks that symbol up in the passed list
 * through TargetSymbol.GetMapSymbol. If the lookup yields null, the object draws nothing and
 * reports Rect.Empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class AreaObject : MapObject
    {
        private MapAreaGeometry data;
        private double fillRotation;

        //-----------------------------------------------------

        public MapAreaGeometry Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        //-----------------------------------------------------

        public double FillRotation
        {
            get { return this.fillRotation; }
            set { this.fillRotation = value; }
        }

        //-----------------------------------------------------

        public override void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor)
        {
            AreaSymbol areaSymbol = (AreaSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
            if (areaSymbol == null)
                return;

            // The symbol decides which of its fill parts match mapColor, so this call may paint
            // only some of the area, or nothing.
            areaSymbol.DrawSymbol(this.Data, this.FillRotation, drawingContext, mapColor);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(List<MapSymbol> mapSymbols)
        {
            AreaSymbol areaSymbol = (AreaSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
            if (areaSymbol == null)
                return Rect.Empty;

            return areaSymbol.GetBoundingRect(this.Data);
        }
    }
}
