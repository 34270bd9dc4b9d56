/*
 * Loads an OCAD map file and draws it through a WPF DrawingContext. LoadMap checks the file's
 * header, picks a reader by version, and copies that reader's map info, colors, symbols and
 * objects into this object. DrawMap and GetBoundingRect then work over those lists, and both do
 * nothing until a load has succeeded. UnloadMap clears the lists and the loaded flag, and it runs
 * before each load, so a failed load leaves no map behind.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace OcadMapLibrary
{
    public class OcadMap
    {
        /// <summary>
        /// Set true only after all four fields are filled, so while it is false the lists may be
        /// null.
        /// </summary>
        private bool isLoaded;

        private MapInfo mapInfo;

        private List<MapColor> mapColors;
        private List<MapSymbol> mapSymbols;
        private List<MapObject> mapObjects;

        public OcadMap()
        {
            // Starts the object in the same empty state that a failed load leaves.
            UnloadMap();
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                isLoaded = value;
            }
        }

        /// <summary>
        /// Returns false when the file cannot be opened, the signature is wrong, the version is
        /// below 6, or the chosen reader fails; the stream is closed on every path after it opens.
        /// </summary>
        public bool LoadMap(string path)
        {
            UnloadMap();

            
            FileStream file;
            try
            {
                file = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                return false;
            }

            BinaryReader binaryReader = new BinaryReader(file);

            // The first 16-bit word must be 3245, or the file is rejected.
            Int16 sig1 = binaryReader.ReadInt16();
            if (sig1 != 3245)
            {
                // this is NOT an OCAD file 
                file.Close();
                return false;
            }

            // The second word is skipped; the third word holds the format version.
            binaryReader.ReadInt16();

            Int16 ocadVersion = binaryReader.ReadInt16();

            // Rewinds to the start so the chosen reader parses the whole file, header included.
            file.Seek(0, SeekOrigin.Begin);

            OcadBaseFileReader fileReader;
            // Versions 6 to 8 go to the OCAD 8 reader and 9 or above to the OCAD 9 reader; for
            // example, version 7 uses Ocad8FileReader and version 5 is rejected.
            if (ocadVersion >= 6 && ocadVersion <= 8)
            {
                fileReader = new Ocad8FileReader();
            }
            else if (ocadVersion >= 9)
            {
                fileReader = new Ocad9FileReader();
            }
            else
            {
                // not supported
                file.Close();
                return false;
            }

            if (!fileReader.LoadMap(file))
            {
                // error
                file.Close();
                return false;
            }

            file.Close();

            // copy extracted data to structures
            mapInfo = fileReader.GetMapInfo();

            mapColors = fileReader.GetColors();

            mapSymbols = fileReader.GetSymbols();

            mapObjects = fileReader.GetObjects();

            // Set last, so the draw and bounds methods only see fully copied data.
            IsLoaded = true;

            return true;
        }

        public void UnloadMap()
        {
            IsLoaded = false;

            mapInfo = null;

            mapColors = null;
            mapSymbols = null;
            mapObjects = null;
        }

        public MapInfo MapInfo
        {
            get { return mapInfo; }
        }

        public List<MapColor> MapColors
        {
            get { return mapColors; }
        }

        public List<MapSymbol> MapSymbols
        {
            get { return mapSymbols; }
        }

        public List<MapObject> MapObjects
        {
            get { return mapObjects; }
        }

        public void DrawMap(DrawingContext drawingContext)
        {
            if (!IsLoaded)
            {
                return;
            }

            // draw the objects color by color, in color order
            for (int colorIdx = 0; colorIdx < mapColors.Count; colorIdx++)
            {
                // Each pass over one color visits every object, so an object whose symbol uses
                // several colors is drawn in several passes, and colors later in the list paint
                // over earlier ones.
                DrawObjects(drawingContext, mapColors[colorIdx]);
            }
        }

        private void DrawObjects(DrawingContext drawingContext, MapColor mapColor)
        {
            for (int objectIdx = 0; objectIdx < mapObjects.Count; objectIdx++)
            {
                // Each object decides for itself whether it has anything to draw in this color.
                mapObjects[objectIdx].DrawObject(drawingContext, mapSymbols, mapColor);
            }
        }

        public Rect GetBoundingRect()
        {
            // Stays Rect.Empty when nothing is loaded or no object has a non-empty rectangle,
            // because a union with Empty keeps the other rectangle.
            Rect boundingRect = Rect.Empty;

            if (!IsLoaded)
            {
                return boundingRect;
            }

            for (int objectIdx = 0; objectIdx < mapObjects.Count; objectIdx++)
            {
                // Rect is a struct, so Union grows the local rectangle in place.
                boundingRect.Union(mapObjects[objectIdx].GetBoundingRect(mapSymbols));
            }

            return boundingRect;
        }

        public double MetersConversionFactor
        {
            get
            {
                if (mapInfo == null)
                {
                    return -1d;
                }
                // Scales a fixed factor by the map scale: a scale of 10000 gives about 2.6458; the
                // result is -1 when no map info is present.
                return 0.00026458333333333336 * mapInfo.Scale;
            }
        }
    }
}
