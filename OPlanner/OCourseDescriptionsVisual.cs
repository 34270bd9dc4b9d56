using System.Windows.Media;
using System.Windows.Shapes;

namespace OPlanner {
    /// <summary>
    /// Draws an OCourseDescriptions object: the description sheet of the selected course, or a
    /// small placeholder.
    /// </summary>
    public class OCourseDescriptionsVisual : OObjectVisual {
        private System.Windows.FrameworkElement descriptionVisual;

        public OCourseDescriptionsVisual(): base() {

            //Give the visual a background so that the entire 
            //area will detect the mouse
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// Only description and code changes alter the sheet's contents. Other update types keep
        /// the current content.
        /// </summary>
        public override void UpdateObject(UpdateType updateType) {
            base.UpdateObject(updateType);

            if (updateType == UpdateType.Description || updateType == UpdateType.Code) {
                //The text has to be redrawn
                DrawObject();
            }
        }

        protected override void DrawObject() {
            //The base object will create a text visual
            base.DrawObject();

            OCourseDescriptions courseDesc = (OCourseDescriptions)ObjectData.GetObject(typeof(OCourseDescriptions));
            if (courseDesc == null) return;

            //If its meant to just show as a text description
            //then just show a simple text visual
            if ((ObjectData.GetCourse() == null && !courseDesc.DisplayGlobally) || info.SelectedCourse == null) {
                // Only Preview shows the placeholder. In other views the area stays empty, but the
                // transparent background still catches the mouse.
                if (info.CourseViewType == CourseViewType.Preview) {
                    //Just show a simple drawing
                    Path path = new Path();
                    path.Stroke = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(ObjectData.GetData().ControlColour));
                    path.StrokeThickness = 2;
                    path.Data = Geometry.Parse("M 0,0 L 20,0 M 0,-1 L 0,10");
                    MainVisual.Content = path;
                }
                else {
                    MainVisual.Content = null;
                }
                return;

            }

            //Check that the description manager is still active
            if (info.DescriptionManager == null) return;

            //Get the descriptions based on the control width
            SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ObjectData.GetData().ControlColour));
            // IsText picks the text form of the sheet. Both forms get the same colour, size, row
            // limit and title.
            if (!courseDesc.IsText) {
                descriptionVisual = info.DescriptionManager.GetDescriptions(
                    info.SelectedCourse, brush,
                    info.Data.DescriptionSize, courseDesc.MaxRows, courseDesc.Title);
            }
            else {
                descriptionVisual = info.DescriptionManager.GetTextDescriptions(
                    info.SelectedCourse, brush,
                    info.Data.DescriptionSize, courseDesc.MaxRows, courseDesc.Title);
            }

            // The sheet is rebuilt on every draw and replaces the previous content.
            MainVisual.Content = descriptionVisual;
        }
    }
}
