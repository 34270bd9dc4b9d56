/*
 * Drives a window that turns a project's courses into image files or printed pages. SetInfo fills
 * the course list from the project and SetPrintDialog supplies the printer settings, and both are
 * needed before the export, preview and printer buttons are used, since those handlers read info
 * or printDialog. For each selected entry, export and preview build a fresh OCurrentInfo over a
 * clone of the project data and render it on a new OCanvas at its own desired size. That canvas is
 * then either encoded to a JPEG or PNG file or placed centred on a clipped page of a
 * FixedDocument. Printer changes made here are written back into the project data inside a
 * data-changing/changed pair.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using System.Printing;

namespace OPlanner {
    /// <summary>
    /// Interaction logic for ExportPrintCourses.xaml
    /// </summary>
    public partial class ExportPrintCourses : Window {
        private OCurrentInfo info;//Passed in info that contains the data of the project being exported

        /// <summary>
        /// Also read by UpdatePrintInfo, GetFixedDocument and the printer and print-area handlers,
        /// so it has to be set through SetPrintDialog before any of them run.
        /// </summary>
        private PrintDialog printDialog;//Keeps track of the current print options

        public ExportPrintCourses() {
            InitializeComponent();

            //Set default values
            dpiBox.Text = "96";
            // At 96 dpi one layout unit maps to one bitmap pixel; the quality value only matters
            // when JPEG is chosen, since validation and encoding ignore it for PNG.
            qualityBox.Text = "80";
        }

        public void SetPrintDialog(PrintDialog newDialog) {
            //Save the print dialog
            printDialog = newDialog;
            // Refreshes the label at once so it names the queue of the dialog just passed in.
            UpdatePrintInfo();
        }

        private void UpdatePrintInfo() {
            // Reads the name from the dialog's current PrintQueue, which is why it runs again
            // after the printer dialog closes, picking up a changed printer.
            printerLabel.Content = "Printer: " + printDialog.PrintQueue.FullName;
        }

        /// <summary>
        /// Saves a pointer to the current program info
        /// </summary>
        /// <param name="newInfo"></param>
        public void SetInfo(OCurrentInfo newInfo) {
            info = newInfo;

            //Update courses
            UpdateCourses();
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first, so one message can list them
        /// all; with showErrors false it only reports validity. Examples: dpi "0" fails, "1200"
        /// passes, "abc" fails as not a number; quality is checked only when JPEG is selected, so
        /// "0" with PNG passes.
        /// </summary>
        private bool ValidateExport(bool showErrors) {

            ErrorManager manager = new ErrorManager();

            double dpi;
            if (dpiBox.Text == "") {
                manager.AddError("Dpi is required");
            }
            else if (!double.TryParse(dpiBox.Text, out dpi)) {
                manager.AddError("Dpi must be a number");
            }
            else {
                if (dpi <= 0 || dpi > 1200) {
                    manager.AddError("Dpi must be between 1 and 1200");
                }
            }

            int quality;
            if (jpegButton.IsChecked == true) {
                if (qualityBox.Text == "") {
                    manager.AddError("Quality is required");
                }
                else if (!int.TryParse(qualityBox.Text, out quality)) {
                    manager.AddError("Quality must be an integer");
                }
                else {
                    if (quality <= 0 || quality > 100) {
                        manager.AddError("Quality must be between 1 and 100");
                    }
                }
            }

            if (showErrors) {
                manager.ShowErrors(this);
            }

            return !manager.HasErrors;
        }
        
        /// <summary>
        /// Exports each selected entry to its own file, asking for a file name per entry;
        /// cancelling one save dialog skips just that entry and the loop moves on to the next.
        /// </summary>
        private void exportButton_Click(object sender, RoutedEventArgs e) {

            if (coursesBox.SelectedItems.Count == 0) {
                ErrorManager manager = new ErrorManager();
                manager.AddError("Please select a course");
                manager.ShowErrors(this);
                return;
            }

            if (!ValidateExport(true)) return;//If the input isn't valid then exit
            
            for (int i = 0; i < coursesBox.SelectedItems.Count; i++) {

                //The offset needed for drawing the boundary
                double offset = 0;

                // ObjectData is null for "Blank Map", the OPlannerData for "All Controls", or a
                // Course otherwise; the branches below handle these three cases.
                object courseControl = ((CustomListBoxItem)coursesBox.SelectedItems[i]).ObjectData;

                //To export for the courses this will create new infos so that the current selection
                //isnt changed in the current window
                OCurrentInfo newInfo = new OCurrentInfo();
                newInfo.DescriptionManager = info.DescriptionManager;

                OCanvas outputArea = new OCanvas();
                outputArea.SetInfo(newInfo);

                //Load the data
                newInfo.LoadData(info.Data.Clone());

                //Set the selected course(s) and visibility type
                if (courseControl is OPlannerData || courseControl == null) {
                    newInfo.SelectedCourse = null;
                }
                else {
                    // The course is looked up by name in the cloned data, because the Course held
                    // by the list item belongs to the original data, not to the clone newInfo now
                    // shows.
                    newInfo.SelectedCourse = newInfo.Data.GetCourseByName(((Course)courseControl).Name);
                }

                if (courseControl == null) {
                    // Only the blank map hides courses; "All Controls" and single courses are both
                    // drawn as outlines, with SelectedCourse left null for "All Controls".
                    newInfo.CourseViewType = CourseViewType.HideAll;
                }
                else {
                    newInfo.CourseViewType = CourseViewType.Outline;
                }

                //Fire the course selected event to force the above setting to update
                newInfo.InvokeCourseSelected(this);

                //Measure and arrange the control to get the correct size based on the parameter
                outputArea.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Measuring with unlimited space lets the canvas report its full natural size,
                // which becomes the image size; offset is zero, so no margin is added around it.
                outputArea.Arrange(new Rect(new Point(offset, offset), outputArea.DesiredSize));

                Size size = outputArea.DesiredSize;

                //Create save dialog for the image
                SaveFileDialog dialog = new SaveFileDialog();
                // The default name is the list label with spaces removed, e.g. "Blank Map" becomes
                // "BlankMap.jpg" once the extension is appended below.
                dialog.FileName = Convert.ToString(((CustomListBoxItem)coursesBox.SelectedItems[i]).Content).Replace(" ", "");
                if (jpegButton.IsChecked == true) {
                    dialog.DefaultExt = ".jpg";
                    dialog.FileName += ".jpg";
                    dialog.Filter = "Jpeg|*.jpg";
                }
                else if (pngButton.IsChecked == true) {
                    dialog.DefaultExt = ".png";
                    dialog.FileName += ".png";
                    dialog.Filter = "Png|*.png";
                }


                //If succesfull then export
                if (dialog.ShowDialog(this) == true) {
                    //Get the settings
                    double dpi = Double.Parse(dpiBox.Text);
                    int quality;
                    // For PNG this result is unused; on the JPEG path the text already passed
                    // ValidateExport, so the parse succeeds there.
                    Int32.TryParse(qualityBox.Text, out quality);

                    //Create a render target to draw the visual to
                    RenderTargetBitmap rtb = new RenderTargetBitmap(
                        (int)Math.Ceiling(((size.Width + offset * 2) * dpi / 96.0)),
                        (int)Math.Ceiling(((size.Height + offset * 2) * dpi / 96.0)),
                        dpi,
                        dpi,
                        PixelFormats.Pbgra32);

                    //Create the output encoder depending what was selected
                    BitmapEncoder encoder;
                    if (jpegButton.IsChecked == true) {
                        encoder = new JpegBitmapEncoder();
                        ((JpegBitmapEncoder)encoder).QualityLevel = quality;
                    }
                    else if (pngButton.IsChecked == true) {
                        encoder = new PngBitmapEncoder();
                    }
                    else {
                        // Reached only when neither format button is checked; the entry is then
                        // skipped without writing a file.
                        continue;
                    }

                    //The exported document will have a white background so draw a
                    //white rectangle using the render targets dimensions
                    Rectangle background = new Rectangle();
                    // The bitmap's pixel size scales the layout size by dpi/96, e.g. a map 500
                    // units wide at 300 dpi gives ceil(1562.5) = 1563 pixels; rtb.Width reports
                    // that back in 96-per-inch units, so the rectangle spans the whole bitmap at
                    // any dpi.
                    background.Width = rtb.Width;
                    background.Height = rtb.Height;
                    background.Fill = Brushes.White;
                    background.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    background.Arrange(new Rect(new Point(0, 0), background.DesiredSize));
                    // The background is rendered first so the map draws over it; without it, areas
                    // the map leaves uncovered would stay transparent.
                    rtb.Render(background);

                    //Draw the visual
                    rtb.Render(outputArea);

                    //Encode the output
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    //Save to the stream
                    FileStream stream = new FileStream(dialog.FileName, FileMode.Create);
                    // FileMode.Create overwrites an existing file of the same name, and the
                    // finally block closes the stream even when encoding throws.
                    try {
                        encoder.Save(stream);
                    }
                    finally {
                        stream.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the list from scratch, so calling SetInfo again replaces entries rather than
        /// appending them; with no info or no data the list stays empty. The order is "Blank Map",
        /// "All Controls", then the courses by name.
        /// </summary>
        private void UpdateCourses() {
            coursesBox.Items.Clear();

            if(info == null) {
                return;
            }

            if(info.Data == null) {
                return;
            }

            coursesBox.Items.Add(new CustomListBoxItem("Blank Map", null));
            coursesBox.Items.Add(new CustomListBoxItem("All Controls", info.Data));

            // Sorting a copy leaves the order of info.Data.Courses untouched.
            List<Course> courses = new List<Course>(info.Data.Courses);
            courses.Sort(CompareCourses);

            for(int i = 0; i < courses.Count; i++) {
                CustomListBoxItem item = new CustomListBoxItem(
                    courses[i].Name,
                    courses[i]);
                coursesBox.Items.Add(item);
            }
        }

        private static int CompareCourses(Course x, Course y) {
            // Culture-sensitive string comparison, so "Course 10" sorts before "Course 2".
            return x.Name.CompareTo(y.Name);
        }

        /// <summary>
        /// Shows modally in PrintPreview the same pages that printing from there would use,
        /// together with the current print dialog.
        /// </summary>
        private void previewButton_Click(object sender, RoutedEventArgs e) {
            if (coursesBox.SelectedItems.Count == 0) {
                ErrorManager manager = new ErrorManager();
                manager.AddError("Please select a course");
                manager.ShowErrors(this);
                return;
            }

            FixedDocument doc = GetFixedDocument();
            if (doc == null) {
                return;
            }

            PrintPreview preview = new PrintPreview();
            preview.Owner = this;
            preview.SetPrintDialog(this.printDialog);
            preview.SetFixedDoc(doc);
            preview.SetPrintName("OPlanner Courses");
            preview.ShowDialog();
        }

        /// <summary>
        /// Builds one FixedPage per selected entry, with the same per-entry setup as export but at
        /// a zero origin and without any file dialog.
        /// </summary>
        private FixedDocument GetFixedDocument() {

            // Capabilities are read for the current ticket, so the media size and orientation
            // picked in the printer dialog decide the imageable area used below.
            PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

            //Get the printable area in pixels
            Size printableSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

            //Get the printable area size in inches
            Size printableSizeInch = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);

            FixedDocument fDoc = new FixedDocument();

            for (int i = 0; i < coursesBox.SelectedItems.Count; i++) {

                OCurrentInfo newInfo = new OCurrentInfo();
                newInfo.DescriptionManager = info.DescriptionManager;

                OCanvas outputArea = new OCanvas();
                outputArea.SetInfo(newInfo);

                //Load the data
                newInfo.LoadData(info.Data.Clone());

                //Set the selected course(s) and visibility type
                object courseControl = ((CustomListBoxItem)coursesBox.SelectedItems[i]).ObjectData;
                if (courseControl is OPlannerData || courseControl == null) {
                    newInfo.SelectedCourse = null;
                }
                else {
                    newInfo.SelectedCourse = newInfo.Data.GetCourseByName(((Course)courseControl).Name);
                }

                if (courseControl == null) {
                    newInfo.CourseViewType = CourseViewType.HideAll;
                }
                else {
                    newInfo.CourseViewType = CourseViewType.Outline;
                }

                //Fire the course selected event to force the above setting to update
                newInfo.InvokeCourseSelected(this);

                //Measure and arrange the control to get the correct size based on the parameter
                outputArea.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                outputArea.Arrange(new Rect(new Point(0,0), outputArea.DesiredSize));

                Size size = outputArea.DesiredSize;

                PageContent pageContent = new PageContent();
                FixedPage page = new FixedPage();

                pageContent.Child = page;
                fDoc.Pages.Add(pageContent);

                //Ignore margins and just use maximum for page size
                page.Width = printableSize.Width;
                page.Height = printableSize.Height;
                Canvas pageCanvas = new Canvas();
                FixedPage.SetLeft(pageCanvas, capabilities.PageImageableArea.OriginWidth);
                FixedPage.SetTop(pageCanvas, capabilities.PageImageableArea.OriginHeight);
                pageCanvas.Width = printableSizeInch.Width;
                pageCanvas.Height = printableSizeInch.Height;
                // The page takes the whole printable area, while this canvas starts at the
                // imageable origin and is clipped to the imageable extent, so any part of the map
                // outside that area is cut off instead of spilling into the margins.
                pageCanvas.ClipToBounds = true;

                //Draw the control centred on the canvas with the print offsets
                Canvas.SetLeft(outputArea, -info.Data.CoursesPrintXOffset + printableSizeInch.Width / 2 - size.Width / 2);
                // Centres the map on the canvas, then shifts it by the project's print offsets:
                // with an extent 700 wide, a map 1000 wide and CoursesPrintXOffset 50, left = -50
                // + 350 - 500 = -200, so the visible window sits 50 units right of the map's
                // centre and the overhang is clipped.
                Canvas.SetTop(outputArea, -info.Data.CoursesPrintYOffset + printableSizeInch.Height / 2 - size.Height / 2);

                pageCanvas.Children.Add(outputArea);
                page.Children.Add(pageCanvas);
            }

            return fDoc;
        }

        /// <summary>
        /// Snapshots media size and orientation first, so that only a real change to either is
        /// recorded, wrapped in one DataChanging/DataChanged pair with a single description.
        /// </summary>
        private void printerButton_Click(object sender, RoutedEventArgs e) {

            //Save old values
            PageMediaSizeName? mediaSize = printDialog.PrintTicket.PageMediaSize.PageMediaSizeName;
            PageOrientation? orientation = printDialog.PrintTicket.PageOrientation;

            //Show dialog
            printDialog.ShowDialog();

            if(printDialog.PrintTicket.PageMediaSize.PageMediaSizeName != mediaSize
                || printDialog.PrintTicket.PageOrientation != orientation) {

                info.InvokeDataChanging(this, "Change Print Courses Settings");
                //Save the new settings if they are different
                if (printDialog.PrintTicket.PageMediaSize.PageMediaSizeName
                    == printDialog.PrintQueue.DefaultPrintTicket.PageMediaSize.PageMediaSizeName) {
                    // A value equal to the printer's default is stored as null, so the project
                    // follows whatever that printer defaults to; e.g. with an A4 default, choosing
                    // A4 stores null and choosing A3 stores A3. Orientation below follows the same
                    // rule.
                    info.Data.CoursesPageMediaSize = null;
                }
                else {
                    info.Data.CoursesPageMediaSize = printDialog.PrintTicket.PageMediaSize.PageMediaSizeName;
                }

                if (printDialog.PrintTicket.PageOrientation
                    == printDialog.PrintQueue.DefaultPrintTicket.PageOrientation) {
                    info.Data.CoursesPageOrientation = null;
                }
                else {
                    info.Data.CoursesPageOrientation = printDialog.PrintTicket.PageOrientation;
                }
                info.InvokeDataChanged(this, "Change Print Courses Settings");
            }

            //Update the label
            UpdatePrintInfo();
        }

        /// <summary>
        /// Hands PrintAreaProperties the project info and the imageable extent of the current
        /// ticket, the same extent GetFixedDocument gives each page canvas.
        /// </summary>
        private void setPrintAreaButton_Click(object sender, RoutedEventArgs e) {
            PrintAreaProperties dialog = new PrintAreaProperties();
            dialog.Owner = this;

            //Pass the dpi and size of the print area
            PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
            dialog.SetAreaSize(new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight));
            dialog.SetInfo(info);
            dialog.ShowDialog();
        }

        /// <summary>
        /// The null check covers the event firing before qualityPanel has been assigned, as can
        /// happen while InitializeComponent is still building the window.
        /// </summary>
        private void jpegButton_Checked(object sender, RoutedEventArgs e) {
            if (qualityPanel != null) {
                qualityPanel.Visibility = Visibility.Visible;
            }
        }

        private void jpegButton_Unchecked(object sender, RoutedEventArgs e) {
            if (qualityPanel != null) {
                // Hidden rather than Collapsed keeps the panel's layout space, so the rest of the
                // window does not shift when the format changes.
                qualityPanel.Visibility = Visibility.Hidden;
            }
        }
    }
}
