using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OPlanner {
    public static class OPlannerHelper {
        ///<summary>Return &lt; 0 for x &lt; y, 0 if x = y and &gt; 0 for x &gt; y by parsing the strings for codes instead of
        ///using string comparison</summary>
        public static int CompareOBaseObjects(OBaseObject x, OBaseObject y) {

            //Search the first word for a digit
            Match match;
            int index;
            // Only the text from the first digit to the end must parse as an int, so "C12" splits
            // into "C" and 12.
            match = Regex.Match(x.ObjectCode, "[0-9]");
            index = match.Success ? match.Index : -1;
            if (index < 0) {
                //There is no digit so just compare using basic string comparison
                return x.ObjectCode.CompareTo(y.ObjectCode);
            }

            //Get the part of the word before and after the first digit
            string xNonNumericPart = x.ObjectCode.Substring(0, index);
            string xNumericPart = x.ObjectCode.Substring(index);

            //Try to parse the numeric section to get an integer
            int xIntVal;
            // Text like "1a", or digits beyond the int range, fails here and falls back to plain
            // string comparison.
            if (!Int32.TryParse(xNumericPart, out xIntVal)) {
                //The numeric part wasnt really a number maybe '1a' so use the basic string comparison
                return x.ObjectCode.CompareTo(y.ObjectCode);
            }

            match = Regex.Match(y.ObjectCode, "[0-9]");
            index = match.Success ? match.Index : -1;
            if (index < 0) {
                //There is no digit so just compare using basic string comparison
                return x.ObjectCode.CompareTo(y.ObjectCode);
            }
            string yNonNumericPart = y.ObjectCode.Substring(0, index);
            string yNumericPart = y.ObjectCode.Substring(index);
            int yIntVal;
            if (!Int32.TryParse(yNumericPart, out yIntVal)) {
                return x.ObjectCode.CompareTo(y.ObjectCode);
            }

            // Codes with different prefixes, such as "S1" and "C10", keep plain string order.
            if (xNonNumericPart != yNonNumericPart) {
                return x.ObjectCode.CompareTo(y.ObjectCode);
            }
            else {
                // The same prefix compares numerically, so "C2" sorts before "C10", while string
                // order would put "C10" first.
                return xIntVal.CompareTo(yIntVal);
            }
        }

        /// <summary>
        /// 1 mm gives about 3.78 units and 6 mm gives about 22.68.
        /// </summary>
        public static double MillimetresToPixels(double val) {
            //In an inch there are 2.54 cm and 25.4 mm and the dpi is 96
            //Size in mm * (1 cm / 10 mm) (1 inch / 2.54 cm) (96 pixels * inch ^ -1)
            return val * (1.0 / 10.0) * (1.0 / 2.54) * 96;
        }

        public static double PixelsToMillimetres(double val) {
            //In an inch there are 2.54 cm and 25.4 mm and the dpi is 96
            //Distance in pixels * (25.4 mm / 1 inch) (1 inch / 96 pixels)
            return val * 25.4 / 96.0;
        }

        public static string GetAbsolutePath(string basePath, string relative) {
            // basePath must be absolute. Escapes such as %20 in the relative part are undone
            // before it is resolved against the base.
            var absoluteUri = new Uri(new Uri(basePath), Uri.UnescapeDataString(relative));
            return absoluteUri.LocalPath;
        }

        // A number in a course file: written in the invariant culture, or in this machine's culture by an earlier version
        public static bool TryParseDouble(string value, out double result) {
            // NumberStyles.Float allows no thousands separator, so "1,5" fails the invariant parse
            // and is read in the machine culture.
            return Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || Double.TryParse(value, out result);
        }

        /// <summary>
        /// Both paths must be absolute. The last segment of basePath is dropped unless it ends in a
        /// slash, so a file path acts as its folder.
        /// </summary>
        public static string GetRelativePath(string basePath, string absolute) {
            Uri uri = new Uri(absolute);
            Uri baseUri = new Uri(basePath);
            return baseUri.MakeRelativeUri(uri).ToString();
        }

        public static System.Windows.Window MainWindow {
            get {
                // Only valid while a WPF Application is running.
                return System.Windows.Application.Current.MainWindow;
            }
        }
    }
}
