using System.Collections.Generic;
using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for ScaleCoordinates.xaml: scales the positions of the objects about the centre of the canvas
    /// </summary>
    public partial class ScaleCoordinates : Window
    {
        private OCurrentInfo info;

        public ScaleCoordinates()
        {
            InitializeComponent();
        }

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorManager manager = new ErrorManager();
            // The box is a percentage, so 150 gives a factor of 1.5 and 50 gives 0.5.
            double factor = DialogHelper.ReadPositiveNumber(factorBox, "Scale by", manager) / 100;
            if (manager.HasErrors)
            {
                manager.ShowErrors(this);
                return;
            }

            // a reference has no position of its own: its target is among the objects of the data
            List<OBaseObject> objects = DialogHelper.GetAllObjects(info.Data);

            info.InvokeDataChanging(this, "Scale Coordinates");
            for (int i = 0; i < objects.Count; i++)
            {
                // model coordinates are relative to the centre of the canvas
                IMapObject mapObject = (IMapObject)objects[i].GetObject(typeof(IMapObject));
                // Objects with no map position are skipped.
                if (mapObject != null)
                {
                    mapObject.X *= factor;
                    mapObject.Y *= factor;
                }

                // the points of a drawing are relative to its position
                ODrawingObject drawing = (ODrawingObject)objects[i].GetObject(typeof(ODrawingObject));
                // Both the position and the relative points are scaled, so absolute points scale
                // too. A point 10 from a position at 100, with a factor of 2, becomes 20 from 200,
                // which is 220 = 2 × 110.
                if (drawing != null)
                    ScalePath(drawing.Path, factor);
            }
            info.InvokeDataChanged(this, "Scale Coordinates");

            // Every object is reported, whether or not it moved.
            info.InvokeObjectsUpdated(this, UpdateType.Redraw, objects, true);
            Close();
        }

        private static void ScalePath(CustomPath path, double factor)
        {
            for (int i = 0; i < path.Segments.Count; i++)
            {
                CustomPathSegment segment = path.Segments[i];
                segment.Start = ScalePoint(segment.Start, factor);
                segment.End = ScalePoint(segment.End, factor);

                CustomQuadraticBezierSegment curve = segment as CustomQuadraticBezierSegment;
                // Quadratic curves also move their control point. Other segments have only a start
                // and an end.
                if (curve != null)
                    curve.Control = ScalePoint(curve.Control, factor);
            }
        }

        private static Point ScalePoint(Point point, double factor)
        {
            return new Point(point.X * factor, point.Y * factor);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
