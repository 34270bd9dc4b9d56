using System.Windows.Media;

namespace OcadMapLibrary
{
    /// <summary>
    /// MapColor keeps the color.ID as an item in a list of colors. It also knows a little bit
    /// about color.
    /// </summary>
    public class MapColor
    {
        private int id;
        private Color color;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// True whenever alpha is below 255, so any partly see-through color counts; for example A
        /// = 128 returns true.
        /// </summary>
        public bool HasTransparency
        {
            get
            {
                if (color.A < 255)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
