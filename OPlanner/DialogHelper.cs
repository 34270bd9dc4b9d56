using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace OPlanner
{
    // What the map and tools dialogs share: reading their values and finding the objects they change
    public static class DialogHelper
    {
        // A length in WPF units shown in millimetres
        public static string GetMillimetresText(double pixels)
        {
            // Rounded to 2 decimal places and formatted with the current culture, e.g. 3.14159 mm
            // becomes "3.14".
            return Convert.ToString(Math.Round(OPlannerHelper.PixelsToMillimetres(pixels), 2));
        }

        // Reads a number greater than 0 (a size, a scale or a percentage) from a text box.
        // When it cannot be read the error is added to the manager and 0 is returned.
        public static double ReadPositiveNumber(TextBox box, string name, ErrorManager manager)
        {
            double value;
            // !(value > 0) also rejects NaN, which TryParse accepts, and infinity is rejected
            // explicitly. On failure the result is 0, which no valid input can give.
            if (!double.TryParse(box.Text, out value) || !(value > 0) || double.IsInfinity(value))
            {
                manager.AddError(name + " must be a number greater than 0");
                return 0;
            }
            return value;
        }

        // The objects of the data and the objects that belong to a course; not the references to them
        public static List<OBaseObject> GetAllObjects(OPlannerData data)
        {
            // A copy, so adding the course objects leaves data.OObjects unchanged.
            List<OBaseObject> objects = new List<OBaseObject>(data.OObjects);
            for (int i = 0; i < data.Courses.Count; i++)
            {
                List<OBaseObject> courseObjects = data.Courses[i].OObjects;
                for (int j = 0; j < courseObjects.Count; j++)
                {
                    // An object may appear here more than once if it belongs to several courses.
                    if (!(courseObjects[j] is IObjectRef))
                        objects.Add(courseObjects[j]);
                }
            }
            return objects;
        }
    }
}
