/*
 * Lets the user export a plan's control descriptions as JPEG or PNG image files, or lay them out
 * on fixed pages for a print preview. The owner must call SetPrintDialog, SetInfo and
 * SetDescriptionManager before the buttons are used, because the handlers read printDialog, info
 * and descriptionManager directly. SetInfo fills the size box and rebuilds coursesItems, and each
 * item's ExportSymbol and ExportText flags then drive both image export and page layout. Export
 * renders each chosen element to its own bitmap file. Preview builds a FixedDocument through
 * GetFixedDocument and hands it to a PrintPreview window. The printer button writes any page size
 * or orientation change back into info.Data, wrapped in change notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Markup;


namespace OPlanner
{
	/// <summary>
	/// Interaction logic for ExportPrintDescriptions.xaml
	/// </summary>
	public partial class ExportPrintDescriptions : Window
	{
		/// <summary>
		/// Holds the plan; its Data supplies the courses, the saved description size and the page
		/// settings written by the printer button.
		/// </summary>
		private OCurrentInfo info;
		private DescriptionManager descriptionManager;
		/// <summary>
		/// Shared with the preview window; its queue and ticket decide the page size, the imageable
		/// area and the printer label.
		/// </summary>
		private PrintDialog printDialog;
		/// <summary>
		/// Created once here and only refilled by UpdateCourses, so the list view's binding and the
		/// export loops read the same instance.
		/// </summary>
		private ExportDescriptionsCollection coursesItems;


		/// <summary>
		/// Starts at 96 dpi, WPF's device-independent unit, so by default an exported image's pixel
		/// size equals its layout size plus padding; the description size is filled later by
		/// SetInfo.
		/// </summary>
		public ExportPrintDescriptions()
		{
			this.InitializeComponent();

			coursesItems = new ExportDescriptionsCollection();

			this.dpiBox.Text = "96";
			this.qualityBox.Text = "80";
		}


		/// <summary>
		/// Must be called before the window is used, as UpdatePrintInfo reads the dialog's queue at
		/// once.
		/// </summary>
		public void SetPrintDialog(PrintDialog newDialog)
		{
			this.printDialog = newDialog;
			UpdatePrintInfo();
		}


		private void UpdatePrintInfo()
		{
			this.printerLabel.Content = "Printer: " + printDialog.PrintQueue.FullName;
		}


		/// <summary>
		/// Shows the stored size in millimetres, the unit the user edits, then rebuilds the course
		/// list from the new data.
		/// </summary>
		public void SetInfo(OCurrentInfo newInfo)
		{
			this.info = newInfo;
			this.descriptionSizeBox.Text = Convert.ToString(OPlannerHelper.PixelsToMillimetres(info.Data.DescriptionSize));
			UpdateCourses();
		}


		public void SetDescriptionManager(DescriptionManager newManager)
		{
			this.descriptionManager = newManager;
		}


		/// <summary>
		/// Collects every problem in one ErrorManager so they are all shown together; the return
		/// value alone says whether the size box parses to a positive number, which lets
		/// GetFixedDocument call this quietly with showErrors false.
		/// </summary>
		private bool Validate(bool showErrors)
		{
			ErrorManager errors = new ErrorManager();

			if (descriptionSizeBox.Text == "")
			{
				errors.AddError("Description size is required");
			}
			else
			{
				double tmpDescriptionSize;
				if (!double.TryParse(descriptionSizeBox.Text, out tmpDescriptionSize))
				{
					errors.AddError("Description size must be a number");
				}
				else
				{
					if (tmpDescriptionSize <= 0)
					{
						errors.AddError("Description size must be a positive number");
					}
				}
			}

			if (showErrors)
			{
				errors.ShowErrors(this);
			}
			return !errors.HasErrors;
		}


		/// <summary>
		/// Accepts a dpi above 0 and up to 600, fractions included; quality must be an integer from
		/// 1 to 100 and is only checked when JPEG is chosen.
		/// </summary>
		private bool ValidateExport(bool showErrors)
		{
			ErrorManager errors = new ErrorManager();

			double tmpResolution;
			if (dpiBox.Text == "")
			{
				errors.AddError("Dpi is required");
			}
			else
			{
				if (!double.TryParse(dpiBox.Text, out tmpResolution))
				{
					errors.AddError("Dpi must be a number");
				}
				else
				{
					if (tmpResolution <= 0 || tmpResolution > 600)
					{
						errors.AddError("Dpi must be between 1 and 600");
					}
				}
			}

			int tmpQuality;
			if (jpegButton.IsChecked == true)
			{
				if (qualityBox.Text == "")
				{
					errors.AddError("Quality is required");
				}
				else
				{
					if (!int.TryParse(qualityBox.Text, out tmpQuality))
					{
						errors.AddError("Quality must be an integer");
					}
					else
					{
						if (tmpQuality <= 0 || tmpQuality > 100)
						{
							errors.AddError("Quality must be between 1 and 100");
						}
					}
				}
			}

			if (showErrors)
			{
				errors.ShowErrors(this);
			}
			return !errors.HasErrors;
		}


		/// <summary>
		/// Every flagged symbol or text of every list item becomes its own image file, with its own
		/// save dialog; cancelling one dialog skips only that image.
		/// </summary>
		private void exportButton_Click(object sender, RoutedEventArgs e)
		{
			// Both validations run before the Parse calls below, so those parses only see text
			// that has already parsed once.
			if (!Validate(true)) { return; }
			if (!ValidateExport(true)) { return; }


			double resolution = double.Parse(dpiBox.Text);
			// Stays 0 for PNG, which uses no quality setting.
			int quality = 0;
			if (jpegButton.IsChecked == true)
			{
				quality = int.Parse(qualityBox.Text);
			}
			// The box holds millimetres, while the description renderers take pixels.
			double descriptionSize = OPlannerHelper.MillimetresToPixels(double.Parse(descriptionSizeBox.Text));
			string title = titleBox.Text;


			// Make sure something is selected
			if(!coursesItems.HasSelectedItems)
			{
				ErrorManager errors = new ErrorManager();
				errors.AddError("Please select a course");
				errors.ShowErrors(this);
				return;
			}


			// Walks every item, not just the selected ones; the ExportSymbol and ExportText flags
			// decide what is written.
			for(int i = 0; i < coursesItems.Count; i++)
			{
				// Blank margin, in device-independent units, kept around each image on all four
				// sides.
				double beginPadding = 10;


				// Symbol
				if (coursesItems[i].ExportSymbol)
				{
					Course course = coursesItems[i].Course;
					FrameworkElement descriptions;
					// A null Course marks the extra first entry, which draws from the whole
					// info.Data instead of from a single course.
					if (course == null)
					{
						descriptions = descriptionManager.GetDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
					}
					else
					{
						descriptions = descriptionManager.GetDescriptions(course, Brushes.Black, descriptionSize, 0, title);
					}

					// Arrange the symbol to get its size
					descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
					// Arranged at the padding offset so the render leaves a margin at the top and
					// left; the bitmap size below adds the matching margin on the far sides.
					descriptions.Arrange(new Rect(new Point(beginPadding, beginPadding), descriptions.DesiredSize));

					// Get the size
					Size size = descriptions.DesiredSize;


					// Prompt the file to export to
					SaveFileDialog saveFileDialog = new SaveFileDialog();
					// Suggests the course name with spaces removed plus a kind suffix and
					// extension, so a course named Long A gives LongASymbol.jpg.
					saveFileDialog.FileName = coursesItems[i].CourseName.Replace(" ", "") + "Symbol";
					if (jpegButton.IsChecked == true)
					{
						saveFileDialog.DefaultExt = ".jpg";
						saveFileDialog.FileName += ".jpg";
						saveFileDialog.Filter = "Jpeg|*.jpg";
					}
					else if (pngButton.IsChecked == true)
					{
						saveFileDialog.DefaultExt = ".png";
						saveFileDialog.FileName += ".png";
						saveFileDialog.Filter = "Png|*.png";
					}
					if (saveFileDialog.ShowDialog(this) == true)
					{
						// Pixel size scales layout units by dpi / 96. Example: a 200 by 100
						// element with padding 10 at 300 dpi gives ceil(220 * 300 / 96) = 688 by
						// ceil(120 * 300 / 96) = 375 pixels.
						RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Ceiling((size.Width + beginPadding * 2) * resolution / 96.0), (int)Math.Ceiling((size.Height + beginPadding * 2) * resolution / 96.0), resolution, resolution, PixelFormats.Pbgra32);


						// Create the encoder
						BitmapEncoder encoder;
						if (jpegButton.IsChecked == true)
						{
							encoder = new JpegBitmapEncoder();
							((JpegBitmapEncoder)encoder).QualityLevel = quality;
						}
						else if (pngButton.IsChecked == true)
						{
							encoder = new PngBitmapEncoder();
						}
						else
						{
							// With neither format checked there is no encoder, and the loop moves
							// on to the next item.
							continue;
						}


						// Draw a white background
						Rectangle background = new Rectangle();
						// RenderTargetBitmap.Width is in device-independent units, so this
						// rectangle covers the whole image at any dpi.
						background.Width = bmp.Width;
						background.Height = bmp.Height;
						background.Fill = Brushes.White;
						background.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
						background.Arrange(new Rect(new Point(0, 0), background.DesiredSize));
						// Rendered first so the descriptions are drawn over white rather than over
						// the bitmap's initially transparent pixels.
						bmp.Render(background);


						// Render to the encoder
						bmp.Render(descriptions);
						// A single frame holds the whole image.
						encoder.Frames.Add(BitmapFrame.Create(bmp));


						// Generate output
						FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create);
						encoder.Save(stream);
						stream.Close();
					}
				}


				// Text
				if (coursesItems[i].ExportText)
				{
					// Same steps as the symbol branch above, using the text form of the
					// descriptions and a Text suffix in the suggested file name.
					Course course = coursesItems[i].Course;
					FrameworkElement descriptions;
					if (course == null)
					{
						descriptions = descriptionManager.GetTextDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
					}
					else
					{
						descriptions = descriptionManager.GetTextDescriptions(course, Brushes.Black, descriptionSize, 0, title);
					}

					// Arrange the text to get its size
					descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
					descriptions.Arrange(new Rect(new Point(beginPadding, beginPadding), descriptions.DesiredSize));

					// Get the size
					Size size = descriptions.DesiredSize;


					// Prompt the file to export to
					SaveFileDialog saveFileDialog = new SaveFileDialog();
					saveFileDialog.FileName = coursesItems[i].CourseName.Replace(" ", "") + "Text";
					if (jpegButton.IsChecked == true)
					{
						saveFileDialog.DefaultExt = ".jpg";
						saveFileDialog.FileName += ".jpg";
						saveFileDialog.Filter = "Jpeg|*.jpg";
					}
					else if (pngButton.IsChecked == true)
					{
						saveFileDialog.DefaultExt = ".png";
						saveFileDialog.FileName += ".png";
						saveFileDialog.Filter = "Png|*.png";
					}
					if (saveFileDialog.ShowDialog(this) == true)
					{
						RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Ceiling((size.Width + beginPadding * 2) * resolution / 96.0), (int)Math.Ceiling((size.Height + beginPadding * 2) * resolution / 96.0), resolution, resolution, PixelFormats.Pbgra32);


						// Create the encoder
						BitmapEncoder encoder;
						if (jpegButton.IsChecked == true)
						{
							encoder = new JpegBitmapEncoder();
							((JpegBitmapEncoder)encoder).QualityLevel = quality;
						}
						else if (pngButton.IsChecked == true)
						{
							encoder = new PngBitmapEncoder();
						}
						else
						{
							continue;
						}


						// Draw a white background
						Rectangle background = new Rectangle();
						background.Width = bmp.Width;
						background.Height = bmp.Height;
						background.Fill = Brushes.White;
						background.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
						background.Arrange(new Rect(new Point(0, 0), background.DesiredSize));
						bmp.Render(background);


						// Render to the encoder
						bmp.Render(descriptions);
						encoder.Frames.Add(BitmapFrame.Create(bmp));


						// Generate output
						FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create);
						encoder.Save(stream);
						stream.Close();
					}
				}
			}
		}


		/// <summary>
		/// Clears the binding first so the view does not show the list while coursesItems is
		/// rebuilt; with no info or no data the view stays empty.
		/// </summary>
		private void UpdateCourses()
		{
			coursesView.ItemsSource = null;
			if (info == null)
			{
				return;
			}
			if (info.Data == null)
			{
				return;
			}


			// Alphabetically sort the courses list
			List<Course> sortedCourses = new List<Course>(info.Data.Courses);
			// Sorts a copy, so the order of info.Data.Courses itself is left unchanged.
			sortedCourses.Sort(CompareCourses);


			coursesItems.Clear();
			// Add "Course" option
			coursesItems.Add(new ExportDescriptionsItem(null));
			// Add courses
			for (int i = 0; i < sortedCourses.Count; i++)
			{
				// Each course gets one item after the null entry, so the list is that entry
				// followed by the courses in name order.
				ExportDescriptionsItem item = new ExportDescriptionsItem(sortedCourses[i]);
				coursesItems.Add(item);
			}


			// Set the item's source
			coursesView.ItemsSource = coursesItems;
		}


		/// <summary>
		/// Orders by Name with string.CompareTo, a culture-aware comparison.
		/// </summary>
		private static int CompareCourses(Course x, Course y)
		{
			return x.Name.CompareTo(y.Name);
		}


		/// <summary>
		/// Selection is checked before size validation here, so with nothing selected only that
		/// message appears.
		/// </summary>
		private void previewButton_Click(object sender, RoutedEventArgs e)
		{
			// Make sure something is selected
			if (!coursesItems.HasSelectedItems)
			{
				ErrorManager errors = new ErrorManager();
				errors.AddError("Please select a course");
				errors.ShowErrors(this);
				return;
			}

			if (!Validate(true)) { return; }


			// Null would mean validation or selection failed; both were checked above, so this
			// only guards the call.
			FixedDocument fixedDoc = GetFixedDocument();
			if (fixedDoc == null) { return; }


			// Open the print preview window with the document
			PrintPreview preview = new PrintPreview();
			preview.Owner = this;
			preview.SetPrintDialog(printDialog);
			preview.SetFixedDoc(fixedDoc);
			preview.SetPrintName("OPlanner Descriptions");
			preview.ShowDialog();
		}


		/// <summary>
		/// Returns null when the size box is invalid or nothing is selected. Otherwise starts one
		/// page whose canvas sits at the printer's imageable origin, then picks a layout from two
		/// choices: one selected item or many, and one element per page or as many as fit. x and y
		/// track the next free spot on the current canvas, and maxHeight tracks the tallest element
		/// in the current row.
		/// </summary>
		private FixedDocument GetFixedDocument()
		{
			// This is NULL if one does not validate
			if (!Validate(false))
			{
				return null;
			}


			string title = titleBox.Text;
			double descriptionSize = OPlannerHelper.MillimetresToPixels(double.Parse(descriptionSizeBox.Text));


			// Make sure something is selected
			if (!coursesItems.HasSelectedItems)
			{
				return null;
			}


			// Capabilities for the current ticket give the imageable area, whose origin offsets
			// the canvas and whose extent bounds the layout.
			PrintCapabilities printCapabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
			Size printSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);		// This includes margins
			Size printableArea = new Size(printCapabilities.PageImageableArea.ExtentWidth, printCapabilities.PageImageableArea.ExtentHeight);	// This doesn't include margins


			FixedDocument fixedDoc = new FixedDocument();
			PageContent pageContent = new PageContent();
			FixedPage fixedPage = new FixedPage();


			pageContent.Child = fixedPage;
			fixedDoc.Pages.Add(pageContent);


			fixedPage.Width = printSize.Width;
			fixedPage.Height = printSize.Height;


			Canvas fixedPageCanvas = new Canvas();
			// Shifting the canvas by the imageable origin makes its (0, 0) the first printable
			// point rather than the paper edge.
			FixedPage.SetLeft(fixedPageCanvas, printCapabilities.PageImageableArea.OriginWidth);
			FixedPage.SetTop(fixedPageCanvas, printCapabilities.PageImageableArea.OriginHeight);
			fixedPageCanvas.Width = printableArea.Width;
			fixedPageCanvas.Height = printableArea.Height;
			fixedPage.Children.Add(fixedPageCanvas);


			// Gap between elements and between elements and the canvas edges.
			double beginPadding = 10;
			double x = beginPadding;
			double y = beginPadding;
			double maxHeight = 0;


			// A single selected item is handled on its own so that it can be repeated to fill a
			// page.
			if (coursesItems.NumSelectedCourses == 1)
			{
				// Export only one course
				ExportDescriptionsItem item = coursesItems.SelectedItems[0];
				// One per page
				if (onePerPage.IsChecked == true)
				{
					// Tracks whether the current page already holds something, so the text starts
					// a fresh page only when a symbol was placed first.
					bool pageUsed = false;
					// Symbol
					if (item.ExportSymbol)
					{
						Course course = item.Course;
						FrameworkElement descriptions;
						if (course == null)
						{
							descriptions = descriptionManager.GetDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
						}
						else
						{
							descriptions = descriptionManager.GetDescriptions(course, Brushes.Black, descriptionSize, 0, title);
						}

						// Measure the symbol to get its size
						descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

						// Put it on the page
						Canvas.SetLeft(descriptions, x);
						Canvas.SetTop(descriptions, y);

						// The element is only measured, not arranged; the canvas lays it out at
						// its Left and Top when the page is shown.
						fixedPageCanvas.Children.Add(descriptions);
						pageUsed = true;
					}


					// Text
					if (item.ExportText)
					{
						Course course = item.Course;
						FrameworkElement descriptions;
						if (course == null)
						{
							descriptions = descriptionManager.GetTextDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
						}
						else
						{
							descriptions = descriptionManager.GetTextDescriptions(course, Brushes.Black, descriptionSize, 0, title);
						}

						// Measure the text to get its size
						descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));


						// create another page beforehand if we need it
						if (pageUsed)
						{
							// Builds the new page the same way as the first one, then resets the
							// position to the top-left padding.
							pageContent = new PageContent();
							fixedPage = new FixedPage();


							pageContent.Child = fixedPage;
							fixedDoc.Pages.Add(pageContent);


							fixedPage.Width = printSize.Width;
							fixedPage.Height = printSize.Height;


							fixedPageCanvas = new Canvas();
							FixedPage.SetLeft(fixedPageCanvas, printCapabilities.PageImageableArea.OriginWidth);
							FixedPage.SetTop(fixedPageCanvas, printCapabilities.PageImageableArea.OriginHeight);
							fixedPageCanvas.Width = printableArea.Width;
							fixedPageCanvas.Height = printableArea.Height;
							fixedPage.Children.Add(fixedPageCanvas);


							y = beginPadding;
							x = beginPadding;
						}
						// Put it on the page
						Canvas.SetLeft(descriptions, x);
						Canvas.SetTop(descriptions, y);

						fixedPageCanvas.Children.Add(descriptions);
						pageUsed = true;
					}
				}
				// or As many per page as will fit
				else
				{
					// False until the first element is placed, so the first copy always goes on
					// the page even if it is taller than the area.
					bool needPage = false;
					// Repeats the one item up to 50 times on a single page, stopping at the first
					// copy that would run past the bottom; this branch creates no further pages.
					for (int j = 0; j < 50; j++)
					{
						// Symbol
						if (item.ExportSymbol)
						{
							Course course = item.Course;
							FrameworkElement descriptions;
							if (course == null)
							{
								descriptions = descriptionManager.GetDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
							}
							else
							{
								descriptions = descriptionManager.GetDescriptions(course, Brushes.Black, descriptionSize, 0, title);
							}

							// Measure the symbol to get its size
							descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

							// Get the size
							Size size = descriptions.DesiredSize;


							// Expand to new height if the width is too big
							if ((size.Width + beginPadding * 2) <= printableArea.Width && (x + size.Width + beginPadding) > printableArea.Width)
							{
								// Wraps to a new row only when the element would cross the right
								// edge and could fit within a row at all; wider elements stay on
								// the current row. Example: with width 700, elements 200 wide sit
								// at x = 10, 220 and 430, and the fourth, needing 640 + 200 + 10 =
								// 850, wraps.
								y += maxHeight + beginPadding;
								x = beginPadding;
								maxHeight = 0;
							}
							// Stop if the height is too big
							if (needPage && (size.Height + beginPadding + y) > printableArea.Height)
							{
								// break leaves the whole repeat loop, so the text part of this
								// round is not placed either.
								break;
							}


							// Put it on the page
							Canvas.SetLeft(descriptions, x);
							Canvas.SetTop(descriptions, y);

							fixedPageCanvas.Children.Add(descriptions);
							// Advances past the element plus one gap; maxHeight sets how far the
							// next row drops.
							x += size.Width + beginPadding;
							if (size.Height > maxHeight)
							{
								maxHeight = size.Height;
							}
							needPage = true;
						}


						// Text
						if (item.ExportText)
						{
							// Same fitting as for the symbol, sharing x, y and maxHeight, so
							// symbols and texts alternate on the one page.
							Course course = item.Course;
							FrameworkElement descriptions;
							if (course == null)
							{
								descriptions = descriptionManager.GetTextDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
							}
							else
							{
								descriptions = descriptionManager.GetTextDescriptions(course, Brushes.Black, descriptionSize, 0, title);
							}

							// Measure the text to get its size
							descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

							// Get the size
							Size size = descriptions.DesiredSize;


							// Expand to new height if the width is too big
							if ((size.Width + beginPadding * 2) <= printableArea.Width && (x + size.Width + beginPadding) > printableArea.Width)
							{
								y += maxHeight + beginPadding;
								x = beginPadding;
								maxHeight = 0;
							}
							// Stop if the height is too big
							if (needPage && (size.Height + beginPadding + y) > printableArea.Height)
							{
								break;
							}


							// Put it on the page
							Canvas.SetLeft(descriptions, x);
							Canvas.SetTop(descriptions, y);

							fixedPageCanvas.Children.Add(descriptions);
							x += size.Width + beginPadding;
							if (size.Height > maxHeight)
							{
								maxHeight = size.Height;
							}
							needPage = true;
						}
					}
				}
			}
			// Export many courses
			else
			{
				// One per page
				if (onePerPage.IsChecked == true)
				{
					// Each flagged symbol and each flagged text gets its own page, and the first
					// element reuses the page built above.
					bool pageUsed = false;
					for (int i = 0; i < coursesItems.Count; i++)
					{
						ExportDescriptionsItem item = coursesItems[i];
						// Symbol
						if (item.ExportSymbol)
						{
							// create another page beforehand if we need it
							if (pageUsed)
							{
								pageContent = new PageContent();
								fixedPage = new FixedPage();


								pageContent.Child = fixedPage;
								fixedDoc.Pages.Add(pageContent);


								fixedPage.Width = printSize.Width;
								fixedPage.Height = printSize.Height;


								fixedPageCanvas = new Canvas();
								FixedPage.SetLeft(fixedPageCanvas, printCapabilities.PageImageableArea.OriginWidth);
								FixedPage.SetTop(fixedPageCanvas, printCapabilities.PageImageableArea.OriginHeight);
								fixedPageCanvas.Width = printableArea.Width;
								fixedPageCanvas.Height = printableArea.Height;
								fixedPage.Children.Add(fixedPageCanvas);


								y = beginPadding;
								x = beginPadding;
							}
							Course course = item.Course;
							FrameworkElement descriptions;
							if (course == null)
							{
								descriptions = descriptionManager.GetDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
							}
							else
							{
								descriptions = descriptionManager.GetDescriptions(course, Brushes.Black, descriptionSize, 0, title);
							}

							// Measure the symbol to get its size
							descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

							// Put it on the page
							Canvas.SetLeft(descriptions, x);
							Canvas.SetTop(descriptions, y);

							fixedPageCanvas.Children.Add(descriptions);
							pageUsed = true;
						}

						// Text
						if (item.ExportText)
						{
							// create another page beforehand if we need it
							if (pageUsed)
							{
								pageContent = new PageContent();
								fixedPage = new FixedPage();


								pageContent.Child = fixedPage;
								fixedDoc.Pages.Add(pageContent);


								fixedPage.Width = printSize.Width;
								fixedPage.Height = printSize.Height;


								fixedPageCanvas = new Canvas();
								FixedPage.SetLeft(fixedPageCanvas, printCapabilities.PageImageableArea.OriginWidth);
								FixedPage.SetTop(fixedPageCanvas, printCapabilities.PageImageableArea.OriginHeight);
								fixedPageCanvas.Width = printableArea.Width;
								fixedPageCanvas.Height = printableArea.Height;
								fixedPage.Children.Add(fixedPageCanvas);


								y = beginPadding;
								x = beginPadding;
							}
							Course course = item.Course;
							FrameworkElement descriptions;
							if (course == null)
							{
								descriptions = descriptionManager.GetTextDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
							}
							else
							{
								descriptions = descriptionManager.GetTextDescriptions(course, Brushes.Black, descriptionSize, 0, title);
							}

							// Measure the text to get its size
							descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));


							// Put it on the page
							Canvas.SetLeft(descriptions, x);
							Canvas.SetTop(descriptions, y);

							fixedPageCanvas.Children.Add(descriptions);
							pageUsed = true;
						}
					}
				}
				// or As many per page as will fit
				else
				{
					// Flows the flagged elements of all items left to right and top to bottom,
					// starting new rows and pages as space runs out.
					for (int i = 0; i < coursesItems.Count; i++)
					{
						ExportDescriptionsItem item = coursesItems[i];
						// Symbol
						if (item.ExportSymbol)
						{
							Course course = item.Course;
							FrameworkElement descriptions;
							if (course == null)
							{
								descriptions = descriptionManager.GetDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
							}
							else
							{
								descriptions = descriptionManager.GetDescriptions(course, Brushes.Black, descriptionSize, 0, title);
							}

							// Measure the symbol to get its size
							descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

							// Get the size
							Size size = descriptions.DesiredSize;


							// Expand to new height if the width is too big
							if ((size.Width + beginPadding * 2) <= printableArea.Width && (x + size.Width + beginPadding) > printableArea.Width)
							{
								y += maxHeight + beginPadding;
								x = beginPadding;
								maxHeight = 0;
							}
							// Expand to new page if the height is too big
							if ((size.Height + beginPadding * 2) <= printableArea.Height && (y + size.Height + beginPadding) > printableArea.Height)
							{
								// Starts a new page only when the element would fit a blank page's
								// height; taller elements are placed on the current page anyway.
								pageContent = new PageContent();
								fixedPage = new FixedPage();


								pageContent.Child = fixedPage;
								fixedDoc.Pages.Add(pageContent);


								fixedPage.Width = printSize.Width;
								fixedPage.Height = printSize.Height;


								fixedPageCanvas = new Canvas();
								FixedPage.SetLeft(fixedPageCanvas, printCapabilities.PageImageableArea.OriginWidth);
								FixedPage.SetTop(fixedPageCanvas, printCapabilities.PageImageableArea.OriginHeight);
								fixedPageCanvas.Width = printableArea.Width;
								fixedPageCanvas.Height = printableArea.Height;
								fixedPage.Children.Add(fixedPageCanvas);


								y = beginPadding;
								x = beginPadding;
							}


							// Put it on the page
							Canvas.SetLeft(descriptions, x);
							Canvas.SetTop(descriptions, y);

							fixedPageCanvas.Children.Add(descriptions);
							x += size.Width + beginPadding;
							if (size.Height > maxHeight)
							{
								maxHeight = size.Height;
							}
						}

						// Text
						if (item.ExportText)
						{
							// Text elements follow the same row and page rules and share the
							// running position with the symbols.
							Course course = item.Course;
							FrameworkElement descriptions;
							if (course == null)
							{
								descriptions = descriptionManager.GetTextDescriptions(info.Data, Brushes.Black, descriptionSize, 0, title);
							}
							else
							{
								descriptions = descriptionManager.GetTextDescriptions(course, Brushes.Black, descriptionSize, 0, title);
							}

							// Measure the text to get its size
							descriptions.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

							// Get the size
							Size size = descriptions.DesiredSize;


							// Expand to new height if the width is too big
							if ((size.Width + beginPadding * 2) <= printableArea.Width && (x + size.Width + beginPadding) > printableArea.Width)
							{
								y += maxHeight + beginPadding;
								x = beginPadding;
								maxHeight = 0;
							}
							// Expand to new page if the height is too big
							if ((size.Height + beginPadding * 2) <= printableArea.Height && (y + size.Height + beginPadding) > printableArea.Height)
							{
								pageContent = new PageContent();
								fixedPage = new FixedPage();


								pageContent.Child = fixedPage;
								fixedDoc.Pages.Add(pageContent);


								fixedPage.Width = printSize.Width;
								fixedPage.Height = printSize.Height;


								fixedPageCanvas = new Canvas();
								FixedPage.SetLeft(fixedPageCanvas, printCapabilities.PageImageableArea.OriginWidth);
								FixedPage.SetTop(fixedPageCanvas, printCapabilities.PageImageableArea.OriginHeight);
								fixedPageCanvas.Width = printableArea.Width;
								fixedPageCanvas.Height = printableArea.Height;
								fixedPage.Children.Add(fixedPageCanvas);


								y = beginPadding;
								x = beginPadding;
							}


							// Put it on the page
							Canvas.SetLeft(descriptions, x);
							Canvas.SetTop(descriptions, y);

							fixedPageCanvas.Children.Add(descriptions);
							x += size.Width + beginPadding;
							if (size.Height > maxHeight)
							{
								maxHeight = size.Height;
							}
						}
					}
				}
			}
			// The document always holds at least the first page, even when nothing was placed on
			// it.
			return fixedDoc;
		}


		/// <summary>
		/// Records page size and orientation before the dialog, so only an actual change to either
		/// is stored and announced through InvokeDataChanging and InvokeDataChanged under one
		/// label.
		/// </summary>
		private void printerButton_Click(object sender, RoutedEventArgs e)
		{
			// Partial value checking
			PageMediaSizeName? oldPageMediaSizeName = printDialog.PrintTicket.PageMediaSize.PageMediaSizeName;
			PageOrientation? oldOrientation = printDialog.PrintTicket.PageOrientation;


			printDialog.ShowDialog();


			// Partial value checking
			if (printDialog.PrintTicket.PageMediaSize.PageMediaSizeName != oldPageMediaSizeName ||
			    printDialog.PrintTicket.PageOrientation != oldOrientation)
			{
				info.InvokeDataChanging(this, "Change Print Descriptions Settings");


				// Partial value checking
				if (printDialog.PrintTicket.PageMediaSize.PageMediaSizeName == printDialog.PrintQueue.DefaultPrintTicket.PageMediaSize.PageMediaSizeName)
				{
					// Null means follow the printer's default, so only a choice that differs from
					// the default is saved.
					info.Data.DescriptionsPageMediaSize = null;
				}
				else
				{
					info.Data.DescriptionsPageMediaSize = printDialog.PrintTicket.PageMediaSize.PageMediaSizeName;
				}


				// Partial value checking
				if (printDialog.PrintTicket.PageOrientation == printDialog.PrintQueue.DefaultPrintTicket.PageOrientation)
				{
					info.Data.DescriptionsPageOrientation = null;
				}
				else
				{
					info.Data.DescriptionsPageOrientation = printDialog.PrintTicket.PageOrientation;
				}
				info.InvokeDataChanged(this, "Change Print Descriptions Settings");
			}
			// Runs however the dialog closed, so the label matches the dialog's queue afterwards.
			UpdatePrintInfo();
		}

		/// <summary>
		/// Shows the quality box only for JPEG; the null check covers the handler running before
		/// qualityPanel is assigned during loading.
		/// </summary>
		private void jpegButton_Checked(object sender, RoutedEventArgs e)
		{
			if (qualityPanel != null)
			{
				qualityPanel.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Hides the quality box when PNG is chosen, with the same null guard.
		/// </summary>
		private void jpegButton_Unchecked(object sender, RoutedEventArgs e)
		{
			if (qualityPanel != null)
			{
				qualityPanel.Visibility = Visibility.Collapsed;
			}
		}
	}
}
