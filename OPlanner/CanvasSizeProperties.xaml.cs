/*
 * Lets the user either keep the canvas sized automatically or give it a manual width and height in
 * millimetres. SetInfo must be called before OK is pressed, because OK writes to the shared data
 * through it. DefaultSize only fills the boxes, turning WPF units into millimetre text. On OK a
 * manual size is read back into WPF units. The change is wrapped in one
 * InvokeDataChanging/InvokeDataChanged pair labelled "Canvas Size", and then InvokeMapUpdated is
 * raised.
 */
using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for CanvasSizeProperties.xaml: the canvas takes the size of the map or a size of its own
    /// </summary>
    public partial class CanvasSizeProperties : Window
    {
        private OCurrentInfo info;

        public CanvasSizeProperties()
        {
            InitializeComponent();
        }

        // The size of the canvas now; the width and height are filled in from it
        public Size DefaultSize
        {
            // There is no getter, so the boxes are the only record of the size shown.
            set
            {
                widthBox.Text = DialogHelper.GetMillimetresText(value.Width);
                heightBox.Text = DialogHelper.GetMillimetresText(value.Height);
            }
        }

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;

            // Any mode other than Manual checks the Auto button.
            if (info.Data.CanvasSizeMode == AutoManual.Manual)
                manualButton.IsChecked = true;
            else
                autoButton.IsChecked = true;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so null counts as automatic.
            bool manual = manualButton.IsChecked == true;
            Size size = new Size();
            if (manual)
            {
                // Both boxes are read before the errors are checked, so one message can list both
                // problems; a bad box reads as 0.
                ErrorManager manager = new ErrorManager();
                size.Width = OPlannerHelper.MillimetresToPixels(DialogHelper.ReadPositiveNumber(widthBox, "Width", manager));
                size.Height = OPlannerHelper.MillimetresToPixels(DialogHelper.ReadPositiveNumber(heightBox, "Height", manager));
                if (manager.HasErrors)
                {
                    manager.ShowErrors(this);
                    return;
                }
            }

            // Bad input returns above, before anything is changed.
            info.InvokeDataChanging(this, "Canvas Size");
            if (manual)
            {
                info.Data.CanvasSizeMode = AutoManual.Manual;
                info.Data.CanvasSize = size;
            }
            else
            {
                // The old CanvasSize stays in the data, so switching back to manual later does not
                // lose it.
                info.Data.CanvasSizeMode = AutoManual.Auto;
            }
            info.InvokeDataChanged(this, "Canvas Size");

            // the canvas sizes itself again
            info.InvokeMapUpdated(this);
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
