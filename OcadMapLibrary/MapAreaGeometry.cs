/*
 * Models a filled area as one outer figure plus a list of hole figures, and merges them into a
 * single WPF PathGeometry.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace OcadMapLibrary
{
    public class MapAreaGeometry
    {
        public MapAreaGeometry()
        {
            this.holes = new List<MapPathFigure>();
            this.mainFigure = new MapPathFigure();
        }

        private MapPathFigure mainFigure;
        public MapPathFigure MainFigure
        {
            get { return mainFigure; }
            set { mainFigure = value; }
        }

        private List<MapPathFigure> holes;
        public List<MapPathFigure> Holes
        {
            get { return holes; }
        }

        /// <summary>
        /// Starts from the main figure and XORs each hole in turn, so a hole inside the outer
        /// figure is cut out, while a region where two holes overlap is filled again.
        /// </summary>
        public PathGeometry GetGeometry()
        {
            PathGeometry geom = MainFigure.GetGeometry();
            for (int i = 0; i < Holes.Count; i++)
            {
                geom = Geometry.Combine(geom, Holes[i].GetGeometry(), GeometryCombineMode.Xor, null);
            }
            return geom;
        }
    }
}
