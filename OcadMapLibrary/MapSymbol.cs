/*
 * Properties shared by symbol kinds: a numeric ID, a name and a hidden flag. The area and
 * line-text symbols test IsHidden first and, when it is set, neither draw nor report bounds.
 */
using System.Windows;
using System.Xml.XPath;

namespace OcadMapLibrary
{
    public abstract class MapSymbol
    {
        private int id;
        private bool isHidden;
        private string name;

        //-----------------------------------------------------

        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        //-----------------------------------------------------

        public bool IsHidden
        {
            get { return this.isHidden; }
            set { this.isHidden = value; }
        }

        //-----------------------------------------------------

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
    }
}
