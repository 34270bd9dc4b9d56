/*
 * Lets the user view and set the X and Y print offsets of the courses, shown in millimetres while
 * the data keeps them in pixels. SetInfo must run before OK is clicked, because okButton_Click
 * reads info; SetAreaSize only fills the label. On OK both boxes are parsed, any errors are shown
 * together, and the offsets are written only when a box differs from its shown value, between
 * InvokeDataChanging and InvokeDataChanged.
 */
using System;
using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for PrintAreaProperties.xaml
    /// </summary>
    public partial class PrintAreaProperties : Window
    {
        private OCurrentInfo info;

        public PrintAreaProperties()
        {
            InitializeComponent();
        }

        // The size of the printed area, a page of the chosen printer
        public void SetAreaSize(Size areaSize)
        {
            areaSizeLabel.Content = "Print area: " + Math.Round(OPlannerHelper.PixelsToMillimetres(areaSize.Width)) + " x "
                + Math.Round(OPlannerHelper.PixelsToMillimetres(areaSize.Height)) + " mm";
        }

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;
            xOffsetBox.Text = Convert.ToString(GetShownOffset(info.Data.CoursesPrintXOffset));
            yOffsetBox.Text = Convert.ToString(GetShownOffset(info.Data.CoursesPrintYOffset));
        }

        // An offset of the data (pixels) as the boxes show it (mm)
        private static double GetShownOffset(double offset)
        {
            // Rounded to 0.1 mm, so the boxes and the change test in okButton_Click both use this
            // same value.
            return Math.Round(OPlannerHelper.PixelsToMillimetres(offset), 1);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorManager errors = new ErrorManager();

            double xOffset;
            double yOffset;
            // Both boxes are checked before any error is shown, so the user sees every problem at
            // once.
            if (!double.TryParse(xOffsetBox.Text, out xOffset))
                errors.AddError("X must be a number");
            if (!double.TryParse(yOffsetBox.Text, out yOffset))
                errors.AddError("Y must be a number");

            if (errors.HasErrors)
            {
                errors.ShowErrors(this);
                return;
            }

            // The printed area is centred at the offsets from the centre of the canvas
            if (xOffset != GetShownOffset(info.Data.CoursesPrintXOffset) || yOffset != GetShownOffset(info.Data.CoursesPrintYOffset))
            {
                info.InvokeDataChanging(this, "Set Print Area");
                info.Data.CoursesPrintXOffset = OPlannerHelper.MillimetresToPixels(xOffset);
                info.Data.CoursesPrintYOffset = OPlannerHelper.MillimetresToPixels(yOffset);
                info.InvokeDataChanged(this, "Set Print Area");
            }
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
