/*
 * Holds a map color ID and tests whether a given MapColor has that ID; a null color never matches.
 */
using System;

namespace OcadMapLibrary
{
    /// <summary>
    /// Reference to the color to be used in a map symbol.
    /// </summary>
    public class MapColorRef
    {
        private int mapColorID;

        public MapColorRef() { }

        public MapColorRef(int mapColorID)
        {
            this.mapColorID = mapColorID;
        }

        public int MapColorID
        {
            get { return mapColorID; }
            set { mapColorID = value; }
        }

        public bool Matches(MapColor mapColor)
        {
            if (mapColor == null)
            {
                return false;
            }
            // Only the ID is compared, not the color value, so any MapColor with this ID matches.
            if (mapColor.ID.Equals(mapColorID))
            {
                return true;
            }
            return false;
        }
    }
}
