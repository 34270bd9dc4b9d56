/*
 * Edits the map scale, the factor the map is scaled by, and the sizes and colour that course
 * objects are drawn with. SetInfo fills the boxes from the data, showing lengths in millimetres,
 * and must be called before OK. OK checks every box, collecting all problems in one ErrorManager
 * so that a single message lists them. Only when there are none does it write the values back
 * inside one InvokeDataChanging/InvokeDataChanged pair labelled "Map Settings", turning lengths
 * from millimetres into WPF units.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for MapSettings.xaml: the map scale and the sizes and colour the course objects are drawn with
    /// </summary>
    public partial class MapSettings : Window
    {
        private OCurrentInfo info;

        public MapSettings()
        {
            InitializeComponent();
        }

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;

            OPlannerData data = info.Data;
            // The scale and the scale-by factor are plain numbers with no unit conversion, unlike
            // the lengths below.
            mapScaleBox.Text = Convert.ToString(data.MapScale);
            scaleMapByBox.Text = Convert.ToString(data.ScaleMapBy);
            controlSizeBox.Text = DialogHelper.GetMillimetresText(data.ControlSize);
            numberSizeBox.Text = DialogHelper.GetMillimetresText(data.NumberSize);
            numberOffsetDistanceBox.Text = DialogHelper.GetMillimetresText(data.NumberOffsetDistance);
            lineWidthBox.Text = DialogHelper.GetMillimetresText(data.LineWidth);
            controlColourBox.Text = data.ControlColour;
            descriptionSizeBox.Text = DialogHelper.GetMillimetresText(data.DescriptionSize);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorManager manager = new ErrorManager();
            // A failing box adds its own message and gives 0, and reading carries on, so the later
            // boxes are still checked.
            double mapScale = DialogHelper.ReadPositiveNumber(mapScaleBox, "Map scale", manager);
            double scaleMapBy = DialogHelper.ReadPositiveNumber(scaleMapByBox, "Scale map by", manager);
            double controlSize = DialogHelper.ReadPositiveNumber(controlSizeBox, "Control size", manager);
            double numberSize = DialogHelper.ReadPositiveNumber(numberSizeBox, "Number size", manager);

            // the number may also touch the control circle
            double numberOffsetDistance;
            // Unlike the other lengths, zero and negative values are accepted here; a failed parse
            // leaves 0, but the error stops the save.
            if (!double.TryParse(numberOffsetDistanceBox.Text, out numberOffsetDistance))
                manager.AddError("Number offset distance must be a number");

            double lineWidth = DialogHelper.ReadPositiveNumber(lineWidthBox, "Line width", manager);

            // the canvas draws with this colour through ColorConverter
            try
            {
                // The colour is only parsed as a check; the text itself is stored, so "Purple"
                // stays "Purple".
                ColorConverter.ConvertFromString(controlColourBox.Text);
            }
            catch (Exception)
            {
                manager.AddError("Control colour must be a colour, such as #B400FF or Purple");
            }

            double descriptionSize = DialogHelper.ReadPositiveNumber(descriptionSizeBox, "Description size", manager);

            // Returning here keeps the dialog open and leaves the data untouched.
            if (manager.HasErrors)
            {
                manager.ShowErrors(this);
                return;
            }

            OPlannerData data = info.Data;
            info.InvokeDataChanging(this, "Map Settings");
            data.MapScale = mapScale;
            data.ScaleMapBy = scaleMapBy;
            data.ControlSize = OPlannerHelper.MillimetresToPixels(controlSize);
            data.NumberSize = OPlannerHelper.MillimetresToPixels(numberSize);
            data.NumberOffsetDistance = OPlannerHelper.MillimetresToPixels(numberOffsetDistance);
            data.LineWidth = OPlannerHelper.MillimetresToPixels(lineWidth);
            // The colour is kept as text, with no conversion to a Color.
            data.ControlColour = controlColourBox.Text;
            data.DescriptionSize = OPlannerHelper.MillimetresToPixels(descriptionSize);
            info.InvokeDataChanged(this, "Map Settings");

            // the map is scaled again, and every object is drawn with the new sizes
            info.InvokeMapUpdated(this);
            // The dialog closes only after the map update has been raised.
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
