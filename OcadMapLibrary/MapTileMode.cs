/*
 * Defines the three tile mode values: None, Normal and Honeycomb.
 */
using System.Windows;

namespace OcadMapLibrary
{
    public enum MapTileMode
    {
        None,
        Normal,
        Honeycomb
    }
}
