using System.Windows;

namespace OPlanner
{
    // Default settings of a new course file. Sizes are in WPF units (96 per inch),
    // worked out from the usual print sizes of a course overprint.
    public static class OPlannerDefaults
    {
        // One millimetre in WPF units
        const double Millimetre = 96 / 25.4;

        // An A4 page
        public static readonly Size DefaultCanvasSize = new Size(210 * Millimetre, 297 * Millimetre);

        /// <summary>
        /// Worked example: ControlSize is 6 mm, about 22.68 units, and LineWidth is 0.35 mm, about
        /// 1.32 units.
        /// </summary>
        public const double MapScale = 15000;
        public const double ControlSize = 6 * Millimetre;
        public const double NumberSize = 4 * Millimetre;
        public const double NumberOffsetDistance = 1 * Millimetre;
        public const double LineWidth = 0.35 * Millimetre;
        public const double DescriptionSize = 6 * Millimetre;
        public const double OTextSize = 4 * Millimetre;
        public const double TransparentAreaSize = 10 * Millimetre;
        /// <summary>
        /// OStart passes this to ColorConverter when drawing, so it must stay a string that
        /// ColorConverter accepts.
        /// </summary>
        public const string ControlColour = "#B400FF";
    }
}
