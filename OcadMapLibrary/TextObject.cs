/*
 * A text placed in a layout rectangle with a rotation, drawn and measured by the text symbol it
 * refers to. The symbol is looked up through TargetSymbol in the list passed to each call; a null
 * lookup means nothing is drawn and the bounds are Rect.Empty. Text, rectangle and rotation are
 * passed on unchanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public class TextObject : MapObject
    {
        private Rect layoutRect;
        private string text;
        private double rotation;    // radians

        //-----------------------------------------------------

        public Rect LayoutRect
        {
            get { return this.layoutRect; }
            set { this.layoutRect = value; }
        }

        //-----------------------------------------------------

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        //-----------------------------------------------------

        public double Rotation
        {
            get { return this.rotation; }
            set { this.rotation = value; }
        }

        //-----------------------------------------------------

        public override void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor)
        {
            TextSymbol textSymbol = (TextSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
            if (textSymbol == null)
                return;

            // Rotation is passed without conversion, so the symbol receives radians.
            textSymbol.DrawSymbol(this.Text, this.LayoutRect, this.Rotation, drawingContext, mapColor);
        }

        //-----------------------------------------------------

        public override Rect GetBoundingRect(List<MapSymbol> mapSymbols)
        {
            TextSymbol textSymbol = (TextSymbol)this.TargetSymbol.GetMapSymbol(mapSymbols);
            if (textSymbol == null)
                return Rect.Empty;

            return textSymbol.GetBoundingRect(this.Text, this.LayoutRect, this.Rotation);
        }
    }
}
