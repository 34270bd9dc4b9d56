/*
 * Draws a map object that sits at one point and turns its point symbol to match the object. The
 * symbol is drawn at the origin, with translate and rotate transforms pushed around it and then
 * popped. The bounds come from the symbol's elements placed at Position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Windows.Ink;

namespace OcadMapLibrary
{
    public class PointObject : MapObject
    {
        private Point position;
        private Double rotation;

        public Point Position
        {
            get { return position; }
            set { position = value; }
        }

        public Double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public override void DrawObject(DrawingContext drawingContext, List<MapSymbol> mapSymbols, MapColor mapColor)
        {
            // The cast throws if the target symbol is not a PointSymbol; a null lookup result
            // passes through to the check below.
            PointSymbol pointSymbol = (PointSymbol)TargetSymbol.GetMapSymbol(mapSymbols);
            if (pointSymbol == null)
            {
                // null symbol, skip
                return;
            }

            // Skips the whole object in passes for colors its symbol does not use, so no
            // transforms are pushed then.
            if (!pointSymbol.ContainsColor(mapColor))
            {
                return;
            }

            // translate to object position
            TranslateTransform objectTranslate = new TranslateTransform(position.X, position.Y);
            drawingContext.PushTransform(objectTranslate);

            if (Rotation != 0)
            {
                // apply object rotation
                RotateTransform objectRotate = new RotateTransform(Rotation);
                // Pushed after the translation, so the symbol turns by Rotation degrees about the
                // object's position, not about the map origin.
                drawingContext.PushTransform(objectRotate);
            }

            // draw symbol
            pointSymbol.DrawSymbol(drawingContext, mapColor);

            // The same test as above keeps pops matched to pushes; an extra pop would undo a
            // transform the caller pushed.
            if (Rotation != 0)
            {
                // revert object rotation
                drawingContext.Pop();
            }

            // revert translation transform
            drawingContext.Pop();
        }

        public override Rect GetBoundingRect(List<MapSymbol> mapSymbols)
        {
            PointSymbol pointSymbol = (PointSymbol)TargetSymbol.GetMapSymbol(mapSymbols);
            Rect boundingRect = Rect.Empty;

            if (pointSymbol == null)
            {
                // null symbol, skip
                return boundingRect;
            }
            else
            {
                // A hidden symbol yields Rect.Empty here, which leaves the map's bounds unchanged.
                return pointSymbol.GetBoundingRect(Position);
            }
        }
    }
}
