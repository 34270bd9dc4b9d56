/*
 * Builds a point symbol from a list of elements and passes every color test, draw call and bounds
 * request on to each of those elements. A hidden symbol draws nothing and has empty bounds, but
 * ContainsColor does not check the hidden flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace OcadMapLibrary
{
    public class PointSymbol : MapSymbol
    {
        /// <summary>
        /// Created empty in the constructor and exposed by reference, so elements are added through
        /// the property.
        /// </summary>
        private List<PointSymbolElement> pointSymbolElements;

        public PointSymbol()
        {
            pointSymbolElements = new List<PointSymbolElement>();
        }

        public List<PointSymbolElement> PointSymbolElements
        {
            get { return pointSymbolElements; }
        }

        /// <summary>
        /// Returns true as soon as one element uses the color; an empty element list gives false.
        /// </summary>
        public bool ContainsColor(MapColor mapColor)
        {
            for (int elIdx = 0; elIdx < pointSymbolElements.Count; elIdx++)
            {
                if (pointSymbolElements[elIdx].ContainsColor(mapColor))
                {
                    return true;
                }
            }
            return false;
        }

        public void DrawSymbol(DrawingContext drawingContext, MapColor mapColor)
        {
            // PointObject may already have pushed its transforms here, so a hidden symbol costs a
            // push and pop per color but paints nothing.
            if (IsHidden)
            {
                return;
            }

            for (int elIdx = 0; elIdx < pointSymbolElements.Count; elIdx++)
            {
                // draw each element
                pointSymbolElements[elIdx].Draw(drawingContext, mapColor);
            }
        }

        public Rect GetBoundingRect(Point position)
        {
            Rect boundingRect = Rect.Empty;
            if (IsHidden)
            {
                // hidden point, skip
                return boundingRect;
            }

            for (int elIdx = 0; elIdx < pointSymbolElements.Count; elIdx++)
            {
                // union all element rectangles
                boundingRect.Union(pointSymbolElements[elIdx].GetBoundingRect(position));
            }

            return boundingRect;
        }
    }
}
