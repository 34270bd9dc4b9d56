/*
 * Stores a symbol ID and looks up the matching MapSymbol in a list.
 */
using System;
using System.Collections.Generic;

namespace OcadMapLibrary
{
    /// <summary>
    /// Reference to a map symbol.
    /// </summary>
    public class MapSymbolRef
    {
        private int mapSymbolID;

        public int MapSymbolID
        {
            get { return mapSymbolID; }
            set { mapSymbolID = value; }
        }

        public MapSymbol GetMapSymbol(List<MapSymbol> mapSymbols)
        {
            // Linear search returning the first symbol with this ID, or null when none matches; a
            // null list throws.
            for (int i = 0; i < mapSymbols.Count; i++)
            {
                if (mapSymbols[i].ID.Equals(mapSymbolID))
                {
                    return mapSymbols[i];
                }
            }
            return null;
        }
    }
}
