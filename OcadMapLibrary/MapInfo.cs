/*
 * Two plain data holders: one keeps the OCAD main and sub version plus the map scale, the other
 * groups a tile's point symbol, tile mode, rotation and tile size. Neither checks the values it is
 * given.
 */
using System.Windows.Media;

namespace OcadMapLibrary
{
    public class MapInfo
    {
        private int ocadMainVersion;
        private int ocadSubVersion;
        private double scale;

        public int OcadMainVersion
        {
            get { return ocadMainVersion; }
            set { ocadMainVersion = value; }
        }

        public int OcadSubVersion
        {
            get { return ocadSubVersion; }
            set { ocadSubVersion = value; }
        }

        /// <summary>
        /// Joins the two version numbers with a dot, e.g. main 11 and sub 3 give "11.3"; the sub
        /// version is not zero-padded.
        /// </summary>
        public string GetOcadVersionString
        {
            get 
            {
                return OcadMainVersion.ToString() + "." + OcadSubVersion.ToString();
            }
        }

        /// <summary>
        /// Scale is stored as given; nothing here checks that it is positive.
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        // Copies the values of another map info
        public void Load(MapInfo source)
        {
            // A null source throws here, before any field of this instance has changed.
            OcadMainVersion = source.OcadMainVersion;
            OcadSubVersion = source.OcadSubVersion;
            Scale = source.Scale;
        }
    }

    /// <summary>
    /// Collects the fields that together define a tile in the OCAD file.
    /// </summary>
    public class MapTileInfo
    {
        /// <summary>
        /// Until set, the symbol is null and rotation, width and height are zero.
        /// </summary>
        PointSymbol tileSymbol;
        MapTileMode tileMode;
        double rotation;
        double tileWidth;
        double tileHeight;

        public PointSymbol TileSymbol
        {
            get { return tileSymbol; }
            set { tileSymbol = value; }
        }

        public MapTileMode TileMode
        {
            get { return tileMode; }
            set { tileMode = value; }
        }

        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public double TileWidth
        {
            get { return tileWidth; }
            set { tileWidth = value; }
        }

        public double TileHeight
        {
            get { return tileHeight; }
            set { tileHeight = value; }
        }
    }
}
