/*
 * Drives the main editing window: it owns the shared OCurrentInfo object, hands it to each panel
 * and the canvas, and reacts to its events to keep menu items, the title bar and the save state in
 * step. File commands (new, open, save, close) go through OpenFile, SaveFile and CloseFile, which
 * set fileOpen, needsSaving and currentFile and then refresh the controls. Edits are bracketed by
 * InvokeDataChanging and InvokeDataChanged on info, and the DataChanging handler gives UndoRedo
 * the still-unchanged state and marks the file dirty. Copy, paste, undo and redo run as WPF
 * command bindings, while zooming maps a logarithmic slider onto a scale transform of the canvas.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Printing;
using System.Xml;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared editing state passed to the panels, the canvas and the dialog windows; its events
        /// are how changes made elsewhere reach this window.
        /// </summary>
        private OCurrentInfo info;
        /// <summary>
        /// Path of the file last opened or saved; the empty string means the data has no file yet,
        /// so Save falls back to the Save As dialog.
        /// </summary>
        private string currentFile;
        /// <summary>
        /// True while data is loaded; UpdateUI and many handlers test it before touching info.Data
        /// or enabling controls.
        /// </summary>
        private bool fileOpen;
        /// <summary>
        /// Set by data changes, undo and redo, and cleared by open, new, close and a completed
        /// save; PromptSave uses it both to decide whether to ask and to detect a cancelled save.
        /// </summary>
        private bool needsSaving;
        private UndoRedo undoRedo;
        private DescriptionManager descriptionManager;
        /// <summary>
        /// Both print dialogs live as long as the window, so page choices made in one export
        /// session carry into the next; DataLoadedHandler overwrites them with values stored in a
        /// loaded file.
        /// </summary>
        private System.Windows.Controls.PrintDialog descriptionsPrinter;
        private System.Windows.Controls.PrintDialog coursesPrinter;

        /// <summary>
        /// Init must run before the command-line file is opened because OpenFile relies on info,
        /// undoRedo and the panels it sets up; the argument is made absolute so the title and later
        /// saves use a full path.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Init();

            // Load any file given on the command line
            if (App.CommandLineArgs.Length > 0)
                OpenFile(Path.GetFullPath(App.CommandLineArgs[0]));
        }

        // This function initialises the window.
        private void Init()
        {
            // Subscriptions are made once here; ObjectsDeselected reuses the selection handler
            // because both only refresh the Deselect and Delete items.
            info = new OCurrentInfo();
            info.DataChanging += DataChangingHandler;
            info.MapUpdated += MapUpdatedHandler;
            info.DataLoaded += DataLoadedHandler;
            info.ObjectsSelected += ObjectsSelectedHandler;
            info.ObjectsDeselected += ObjectsSelectedHandler;

            // The panels and the canvas all get the same info instance, so a selection or edit
            // made in one is visible to the others.
            toolsPanel.SetInfo(info);
            objectsPanel.SetInfo(info);
            objectPropertiesPanel.SetInfo(info);
            coursesPanel.SetInfo(info);
            mainCanvas.SetInfo(info);

            mainCanvas.ScrollContainer = mainView;
            mainCanvas.ParentWindow = this;

            currentFile = "";
            fileOpen = false;
            needsSaving = false;

            undoRedo = new UndoRedo();

            // The same description manager instance is shared by the properties panel, info and
            // the descriptions export window.
            descriptionManager = new DescriptionManager();
            descriptionManager.Load("DescriptionSymbols.xml");
            objectPropertiesPanel.LoadDescriptions(descriptionManager);
            info.DescriptionManager = descriptionManager;

            // fileOpen is still false here, so UpdateUI disables the file-dependent menu items and
            // panels.
            UpdateUI();

            descriptionsPrinter = new System.Windows.Controls.PrintDialog();
            coursesPrinter = new System.Windows.Controls.PrintDialog();
            CreateCommandBindings();
        }

        // Specify handlers for the edit commands
        private void CreateCommandBindings()
        {
            // Binding at window level lets the standard Copy, Paste, Undo and Redo gestures and
            // any menu items using these commands reach the handlers below; WPF asks each
            // CanExecute handler whether to enable them.
            CommandBinding commandBinding = new CommandBinding(ApplicationCommands.Copy, 
                this.CopyHandler, this.CanCopyHandler);
            this.CommandBindings.Add(commandBinding);

            commandBinding = new CommandBinding(ApplicationCommands.Paste,
                this.PasteHandler, this.CanPasteHandler);
            this.CommandBindings.Add(commandBinding);

            commandBinding = new CommandBinding(ApplicationCommands.Undo,
                this.UndoHandler, this.CanUndoHandler);
            this.CommandBindings.Add(commandBinding);

            commandBinding = new CommandBinding(ApplicationCommands.Redo,
                this.RedoHandler, this.CanRedoHandler);
            this.CommandBindings.Add(commandBinding);
        }

        private void CanCopyHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is allowed only with at least one selected object.
            if (info.SelectedObjects.Count > 0)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Rebuilds the clipboard list from the current selection, tagging each object with where
        /// it lives so paste can put its clone in the same kind of place.
        /// </summary>
        private void CopyHandler(object sender, ExecutedRoutedEventArgs e)
        {
            info.CopiedObjects.Clear();
            for (int i = 0; i < info.SelectedObjects.Count; i++)
            {
                OBaseObject currentObject = info.SelectedObjects[i];
                // A reference object is copied as the object it points to.
                if (currentObject is IObjectRef)
                {
                    currentObject = ((IObjectRef)currentObject).TargetObject;
                }

                // An object with no course belongs to the top-level data; one with a course is
                // classified by which of the course's two lists holds it, and if it is in neither,
                // nothing is added for it.
                Course parentCourse = currentObject.GetCourse();
                if (parentCourse == null)
                {
                    info.CopiedObjects.Add(new CopyPasteObject(CopyParentType.OPlannerData, currentObject));
                }
                else if (parentCourse.OrderedObjects.Contains(currentObject))
                {
                    info.CopiedObjects.Add(new CopyPasteObject(CopyParentType.CourseOrdered, currentObject));
                }
                else if (parentCourse.FixedObjects.Contains(currentObject))
                {
                    info.CopiedObjects.Add(new CopyPasteObject(CopyParentType.CourseFixed, currentObject));
                }
            }
        }

        /// <summary>
        /// Paste is enabled whenever the clipboard list holds anything, even if no course is
        /// selected and course objects would then be skipped.
        /// </summary>
        private void CanPasteHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (info.CopiedObjects.Count > 0)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Clones the copied objects into the current data or the selected course, gives each a
        /// fresh code, and leaves the pasted objects as the new selection.
        /// </summary>
        private void PasteHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (info.CopiedObjects.Count == 0)
                return;

            // Raised before any change, so DataChangingHandler passes info to the undo store while
            // it still holds the pre-paste data.
            info.InvokeDataChanging(this, "Paste Objects");

            // The selection is cleared without a deselect event; the ObjectsSelected event at the
            // end reports the final set.
            info.SelectedObjects.Clear();

            for (int i = 0; i < info.CopiedObjects.Count; i++)
            {
                OBaseObject newObject = null;
                if (info.CopiedObjects[i].CopyParentType == CopyParentType.OPlannerData)
                {
                    // The clone is created with its new parent; its code is the type's prefix
                    // followed by the decimal next number from that parent, e.g. a next number of
                    // 7 gives the prefix plus "7".
                    newObject = info.CopiedObjects[i].CopiedObject.Clone(info.Data);
                    newObject.ObjectCode = newObject.ObjectCodePrefix + 
                        Convert.ToString(info.Data.GetNextCodeNum(newObject.GetType()));
                    info.Data.AddObject(newObject);
                }
                else if (info.CopiedObjects[i].CopyParentType == CopyParentType.CourseOrdered && 
                    info.SelectedCourse != null)
                {
                    // Course objects are pasted only when a course is selected, otherwise the
                    // entry is skipped and newObject stays null; numbering comes from the selected
                    // course, not from the whole data.
                    newObject = info.CopiedObjects[i].CopiedObject.Clone(info.SelectedCourse);
                    newObject.ObjectCode = newObject.ObjectCodePrefix + 
                        Convert.ToString(info.SelectedCourse.GetNextCodeNum(newObject.GetType()));
                    info.SelectedCourse.AddOrderedObject(newObject);
                }
                else if (info.CopiedObjects[i].CopyParentType == CopyParentType.CourseFixed &&
                    info.SelectedCourse != null)
                {
                    // Fixed course objects go to the selected course's fixed list, numbered by
                    // that course's counter.
                    newObject = info.CopiedObjects[i].CopiedObject.Clone(info.SelectedCourse);
                    newObject.ObjectCode = newObject.ObjectCodePrefix +
                        Convert.ToString(info.SelectedCourse.GetNextCodeNum(newObject.GetType()));
                    info.SelectedCourse.AddFixedObject(newObject);
                }

                // Only clones that were actually added join the new selection.
                if (newObject != null)
                    info.SelectedObjects.Add(newObject);
            }

            // DataChanged closes the step opened above; the created and selected events then let
            // the panels and canvas show the new objects.
            info.InvokeDataChanged(this, "Paste Objects");
            info.InvokeObjectsCreated(this);
            info.InvokeObjectsSelected(this);
        }

        private void CanUndoHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = undoRedo.CanUndo;
        }

        private void UndoHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // undoRedo.Undo is given the current info and its result is loaded back into info,
            // replacing what the panels and canvas show.
            info.LoadInfo(undoRedo.Undo(info));

            // Any undo marks the file as changed, even one that returns to the saved state, and
            // the items depending on data, map and selection are refreshed because the loaded
            // state may differ in all of them.
            needsSaving = true;
            UpdateUndoRedoItems();
            UpdateRemoveMapItem();
            UpdateSaveItems();
            UpdateDeleteItem();
            UpdateDeselectItem();
        }

        private void CanRedoHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = undoRedo.CanRedo;
        }

        private void RedoHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirrors UndoHandler in the other direction, with the same dirty flag and menu
            // refresh.
            info.LoadInfo(undoRedo.Redo(info));

            needsSaving = true;
            UpdateUndoRedoItems();
            UpdateRemoveMapItem();
            UpdateSaveItems();
            UpdateDeleteItem();
            UpdateDeselectItem();
        }

        private void ObjectsSelectedHandler(Object sender)
        {
            UpdateDeselectItem();
            UpdateDeleteItem();
        }

        /// <summary>
        /// Copies the print settings stored in the loaded data into the two print dialogs; each
        /// value is applied only when present, so data without one leaves that dialog's current
        /// setting in place. With no data nothing changes.
        /// </summary>
        private void DataLoadedHandler()
        {
            if (info.Data == null)
                return;

            // Set defaults for printers
            if (info.Data.CoursesPageMediaSize != null)
    			coursesPrinter.PrintTicket.PageMediaSize = new PageMediaSize(info.Data.CoursesPageMediaSize.Value);
		    if (info.Data.CoursesPageOrientation != null)
			    coursesPrinter.PrintTicket.PageOrientation = info.Data.CoursesPageOrientation;

            // The descriptions printer is set from its own stored values, independent of the
            // courses printer.
            if (info.Data.DescriptionsPageMediaSize != null)
                descriptionsPrinter.PrintTicket.PageMediaSize = new PageMediaSize(info.Data.DescriptionsPageMediaSize.Value);
            if (info.Data.DescriptionsPageOrientation != null)
                descriptionsPrinter.PrintTicket.PageOrientation = info.Data.DescriptionsPageOrientation;
        }

        /// <summary>
        /// Only the Remove Map item depends on the map, so that is all a map update refreshes.
        /// </summary>
        private void MapUpdatedHandler(Object sender)
        {
            UpdateRemoveMapItem();
        }

        /// <summary>
        /// Runs when a change is announced but before it is applied, so the state handed to
        /// SaveData is the one an undo should return to; an edit that mutates info.Data before
        /// calling InvokeDataChanging would record the wrong state.
        /// </summary>
        private void DataChangingHandler(Object sender, String changeInfo)
        {
            undoRedo.SaveData(info, changeInfo);
            UpdateUndoRedoItems();

            needsSaving = true;
            UpdateSaveItems();
        }

        #region Menu buttons

        // Load a map
        private void loadMapItem_Click(object sender, RoutedEventArgs e)
        {
            // The map is loaded into the canvas first and the change is recorded only if that
            // succeeds, so a failed load adds no undo step and leaves the stored map path
            // untouched.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.FileName = "";
            dialog.Filter = "Supported Files|*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff;*.xaml;*.xps;*.ocd";

            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                CustomResult res = mainCanvas.LoadMapFile(dialog.FileName);

                if (res.Success)
                {
                    info.InvokeDataChanging(this, "Load Map");
                    // The path is stored between the Changing and Changed calls so the undo step
                    // covers it; MapUpdated then refreshes the Remove Map item.
                    info.Data.MapFileAbsolute = dialog.FileName;
                    info.InvokeDataChanged(this, "Load Map");
                    info.InvokeMapUpdated(this);
                }
                else
                {
                    ErrorManager manager = new ErrorManager();
                    manager.AddError(res.Message);
                    manager.ShowErrors(this);
                }
            }
        }

        // Remove the current map
        private void removeMapItem_Click(object sender, RoutedEventArgs e)
        {
            // Clears the map path as an undoable step; with automatic canvas sizing the canvas
            // size is also reset, inside the same step, to what the canvas reports from
            // GetMapSize.
            info.InvokeDataChanging(this, "Remove Map");
            info.Data.MapFileAbsolute = "";
            if (info.Data.CanvasSizeMode == AutoManual.Auto)
                info.Data.CanvasSize = mainCanvas.GetMapSize();
            info.InvokeDataChanged(this, "Remove Map");
            info.InvokeMapUpdated(this);
        }

        // Open a file and load it into the editor
        private void openFileItem_Click(object sender, RoutedEventArgs e)
        {
            // Prompt to save if needed
            if (!(PromptSave()))
                return;

            // Reached only after PromptSave, so unsaved changes are saved or explicitly discarded
            // before the dialog appears; both .oplan and .xml files are offered.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.FileName = "";
            dialog.DefaultExt = ".oplan";
            dialog.Filter = "OPlanner Files|*.oplan;*.xml";

            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                OpenFile(dialog.FileName);
            }
        }

        // Function to open an OPlanner file
        private void OpenFile(string fileName)
        {
            // Any current file is closed without prompting, which also clears the undo history;
            // callers that need a prompt call PromptSave first, as openFileItem_Click does.
            CloseFile();
            fileOpen = true;

            // Data is read into a fresh object and handed to info only on success, so a failed
            // read leaves the window in the closed state with an error shown.
            OPlannerData newData = new OPlannerData();
            if (!newData.LoadFromFile(fileName))
            {
                // the file stays closed
                fileOpen = false;
                ErrorManager manager = new ErrorManager();
                manager.AddError("The course file cannot be read: " + fileName);
                manager.ShowErrors(this);
                return;
            }

            // On success the file counts as unchanged and UpdateUI enables the file-dependent
            // controls and resets the zoom.
            info.LoadData(newData);
            currentFile = fileName;
            this.Title = "OPlanner - " + currentFile;

            mainCanvas.Visibility = Visibility.Visible;

            needsSaving = false;

            UpdateUI();
        }

        // Update the deselect item
        private void UpdateDeselectItem()
        {
            // Disabled whenever no file is open, otherwise enabled exactly when something is
            // selected; UpdateDeleteItem follows the same rule.
            if (!fileOpen)
            {
                deselectItem.IsEnabled = false;
                return;
            }

            if (info.SelectedObjects.Count > 0)
                deselectItem.IsEnabled = true;
            else
                deselectItem.IsEnabled = false;
        }

        private void UpdateDeleteItem()
        {
            if (!fileOpen)
            {
                deleteItem.IsEnabled = false;
                return;
            }

            if (info.SelectedObjects.Count > 0)
                deleteItem.IsEnabled = true;
            else
                deleteItem.IsEnabled = false;
        }

        private void UpdateRemoveMapItem()
        {
            // fileOpen is tested first so the map path is read only while a file is open; both
            // null and the empty string count as no map.
            if (fileOpen && info.Data.MapFileAbsolute != "" && info.Data.MapFileAbsolute != null)
                removeMapItem.IsEnabled = true;
            else
                removeMapItem.IsEnabled = false;
        }

        /// <summary>
        /// Re-derives the file-dependent controls from fileOpen and resets the zoom to 100%.
        /// </summary>
        private void UpdateUI()
        {
            bool fileLoaded = fileOpen;

            loadMapItem.IsEnabled = fileLoaded;
            UpdateRemoveMapItem();
            UpdateSaveItems();
            UpdateDeselectItem();
            UpdateDeleteItem();

            closeFileItem.IsEnabled = fileLoaded;
            exportPrintCoursesItem.IsEnabled = fileLoaded;
            canvasSizeItem.IsEnabled = fileLoaded;
            mapSettingsItem.IsEnabled = fileLoaded;
            mapInfoItem.IsEnabled = fileLoaded;
            renumberControlsItem.IsEnabled = fileLoaded;
            scaleCoordinatesItem.IsEnabled = fileLoaded;
            exportPrintDescriptionsItem.IsEnabled = fileLoaded;

            UpdateUndoRedoItems();

            // Slider value 0 is scale e^0 = 1, i.e. 100%. The transform is cleared directly
            // because zoomSlider_ValueChanged returns early when no file is open, and raises no
            // event at all if the slider was already 0.
            zoomSlider.Value = 0;
            zoomText.Text = "100";
            mainCanvas.LayoutTransform = null;

            objectsPanel.IsEnabled = fileLoaded;
            coursesPanel.IsEnabled = fileLoaded;
            objectPropertiesPanel.IsEnabled = fileLoaded;
            toolsPanel.IsEnabled = fileLoaded;
            zoomSlider.IsEnabled = fileLoaded;
            zoomText.IsEnabled = fileLoaded;
            fullSizeButton.IsEnabled = fileLoaded;
            saveAsFileItem.IsEnabled = fileLoaded;
            exportCourseDataItem.IsEnabled = fileLoaded;
            selectUnusedControlsItem.IsEnabled = fileLoaded;
        }

        // Update the saved status
        private void UpdateSaveItems()
        {
            // Save is offered only when a file is open and has unsaved changes; Save As is enabled
            // by UpdateUI for any open file.
            bool fileLoaded = fileOpen;

            if (fileLoaded && needsSaving)
            {
                saveFileItem.IsEnabled = true;
                saveButton.IsEnabled = true;
            }
            else
            {
                saveFileItem.IsEnabled = false;
                saveButton.IsEnabled = false;
            }
        }

        // Function to close the file
        public void CloseFile()
        {
            // Clears the data, title, flags and undo history without asking; CloseFile(true) is
            // the variant that offers to save first.
            info.LoadData(null);
            currentFile = "";
            this.Title = "OPlanner";

            mainCanvas.Visibility = Visibility.Hidden;
            fileOpen = false;
            needsSaving = false;

            undoRedo.Clear();

            UpdateUI();
        }

        // Function to close the file, with the option of prompting the user to save first.
        // Returns true if the file has been closed by the user.
        public Boolean CloseFile(Boolean promptSave)
        {
            // With nothing open there is nothing to close, so the call succeeds without prompting.
            if (!fileOpen)
                return true;

            // A false result from PromptSave means the user cancelled, in the prompt or in the
            // Save dialog, and the file stays open.
            if (promptSave)
            {
                if (!(PromptSave()))
                    return false;
            }

            CloseFile();
            return true;
        }

        // Close the current file
        private void closeFileItem_Click(object sender, RoutedEventArgs e)
        {
            CloseFile(true);
        }

        // Create a new file
        public void NewFile()
        {
            // Stops if the user cancels closing the current file. CloseFile has already set
            // currentFile to the empty string, so the first save of the new data goes through the
            // Save As dialog.
            if (!(CloseFile(true)))
                return;   //File was not closed/ did not want to close

            OPlannerData newData = new OPlannerData();
            info.LoadData(newData);

            mainCanvas.Visibility = Visibility.Visible;
            fileOpen = true;
            this.Title = "OPlanner - New File";

            needsSaving = false;
            UpdateUI();
        }

        // Create a new file
        private void newFileItem_Click(object sender, RoutedEventArgs e)
        {
            NewFile();
        }

        // Function to save a file
        public void SaveFile(string fileName)
        {
            // Writes to the given path and adopts it as currentFile, so later plain saves go
            // there, then clears the dirty state.
            info.Data.WriteToFile(fileName);
            currentFile = fileName;
            this.Title = "OPlanner - " + currentFile;        // Update the title bar

            needsSaving = false;

            UpdateSaveItems();
        }

        // Persist the current data to disk
        private void SaveFile(bool saveAs)
        {
            // Plain Save writes to currentFile when one exists; Save As, or data never saved, goes
            // through the dialog, prefilled with the current path or Untitled.oplan. Cancelling
            // the dialog writes nothing and leaves needsSaving set, which PromptSave relies on.
            if (!(fileOpen))
                return;

            // If the file has previously been saved
            if (currentFile != "" && !saveAs)
            {
                SaveFile(currentFile);
            }
            else
            {   // If the file has not been saved
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                
                if (currentFile == "")
                    dialog.FileName = "Untitled.oplan";
                else
                    dialog.FileName = currentFile;        // Default file name

                dialog.DefaultExt = ".oplan";        // Default file extension
                dialog.Filter = "OPlanner Files|*.oplan";
                bool? result = dialog.ShowDialog();

                if (result == true)
                {
                    SaveFile(dialog.FileName);
                }
            }
        }

        // Save a file
        private void saveFileItem_Click(object sender, RoutedEventArgs e)
        {
            SaveFile(false);
        }

        // Save a file
        private void saveAsFileItem_Click(object sender, RoutedEventArgs e)
        {
            SaveFile(true);
        }

        // Prompt to ask if the user wants to save. Returns false if the user chose to cancel.
        private bool PromptSave()
        {
            // No prompt is needed with no file or no unsaved changes.
            if (!fileOpen || !needsSaving)
                return true;

            MessageBoxResult result = MessageBox.Show(this, "Save Changes?", "Close File", MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);

            // Cancel aborts the caller's operation; No discards the changes by returning true
            // without saving.
            if (result == MessageBoxResult.Cancel)
                return false;
            else
            {
                if (result == MessageBoxResult.Yes)
                {
                    SaveFile(false);

                    // a save that did not happen (Cancel in the Save dialog) keeps the file open
                    if (needsSaving)
                        return false;
                }

                return true;
            }
        }

        // Intercept event where the window is closed
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the prompt, or the Save dialog it may open, keeps the window open.
            if (!(PromptSave()))
                e.Cancel = true;
        }

        // Exit
        private void exitItem_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, so exiting passes through the same save prompt as closing the
            // window directly.
            this.Close();
        }

        #endregion

        // Key down event on the main canvas
        private void mainView_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses reach the canvas only while a file is open.
            if (!fileOpen)
                return;

            mainCanvas.HandleKeyDownEvent(sender, e);
        }

        // Update the undo and redo items
        private void UpdateUndoRedoItems()
        {
            // Each item is enabled from UndoRedo, and its header carries the UndoText or RedoText
            // description when there is a step to take.
            undoItem.IsEnabled = undoRedo.CanUndo;
            if (undoRedo.CanUndo)
                undoItem.Header = "Undo " + undoRedo.UndoText;
            else
                undoItem.Header = "Undo";

            redoItem.IsEnabled = undoRedo.CanRedo;
            if (undoRedo.CanRedo)
                redoItem.Header = "Redo " + undoRedo.RedoText;
            else
                redoItem.Header = "Redo";
        }

        // Export print courses
        private void exportPrintCoursesItem_Click(object sender, RoutedEventArgs e)
        {
            // The export window gets the shared coursesPrinter, so its page settings persist
            // between sessions and start from those loaded with the file.
            ExportPrintCourses window = new ExportPrintCourses();
            window.Owner = this;
            window.SetInfo(info);
            window.SetPrintDialog(coursesPrinter);
            window.ShowDialog();
        }

        // Zoom change event on the canvas
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider holds the natural logarithm of the scale, so equal slider steps multiply
            // the zoom by equal factors and 0 means 100%.
            if (!fileOpen)
                return;

            // The point at the centre of the viewport, in the canvas's currently scaled
            // coordinates, is kept centred across the zoom change.
            Point offset = new Point();
            offset.X = mainView.HorizontalOffset + mainView.ViewportWidth / 2;
            offset.Y = mainView.VerticalOffset + mainView.ViewportHeight / 2;

            // Undo previous transform
            double previousScale = Math.Exp(e.OldValue);
            // Mapping the centre back through the old scale gives unscaled canvas coordinates, and
            // the new scale places it in the new layout; e.g. old scale 1, centre (500, 300), new
            // slider value ln 2: the point becomes (1000, 600) and the view scrolls so it is
            // centred again.
            ScaleTransform previousScaleTransform = new ScaleTransform(previousScale, previousScale, 0, 0);
            GeneralTransform reverse = previousScaleTransform.Inverse;

            // Find new transform
            double newScale = Math.Exp(e.NewValue);
            ScaleTransform newScaleTransform = new ScaleTransform(newScale, newScale, 0, 0);

            Point newOffset = offset;

            // Inverse returns null for a non-invertible transform, in which case the point is used
            // without unscaling.
            if (reverse != null)
                newOffset = reverse.Transform(newOffset);

            newOffset = newScaleTransform.Transform(newOffset);

            // A LayoutTransform, unlike a RenderTransform, changes the canvas's layout size, so
            // the scroll extents follow the zoom.
            mainCanvas.LayoutTransform = newScaleTransform;

            mainView.ScrollToHorizontalOffset(newOffset.X - (mainView.ViewportWidth / 2));
            mainView.ScrollToVerticalOffset(newOffset.Y - (mainView.ViewportHeight / 2));

            // Shown as a percentage rounded to one decimal, e.g. slider 0.5 gives e^0.5 ≈ 1.6487
            // and the text "164.9".
            zoomText.Text = Math.Round(newScale * 100, 1).ToString();

            // Save in current info for objects that need it, e.g. stand text
            info.ZoomLevel = newScale;
        }

        // Double click on the slider thumb resets the zoom level to 100%
        private void zoomSlider_ThumbDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Setting 0 (scale 1) fires ValueChanged, when the value actually changes, which
            // applies the transform and updates the text.
            zoomSlider.Value = 0;
        }

        private void canvasSizeItem_Click(object sender, RoutedEventArgs e)
        {
            // The size offered as default is the canvas's current width and height.
            CanvasSizeProperties properties = new CanvasSizeProperties();
            properties.Owner = this;
            properties.DefaultSize = new Size(mainCanvas.CanvasWidth, mainCanvas.CanvasHeight);
            properties.SetInfo(info);
            properties.ShowDialog();
        }

        // Export print descriptions
        private void exportPrintDescriptions_Click(object sender, RoutedEventArgs e)
        {
            ExportPrintDescriptions window = new ExportPrintDescriptions();
            window.Owner = this;
            window.SetInfo(info);
            window.SetPrintDialog(descriptionsPrinter);
            window.SetDescriptionManager(descriptionManager);
            window.ShowDialog();
        }

        // Show the map settings window
        private void mapSettingsItem_Click(object sender, RoutedEventArgs e)
        {
            MapSettings window = new MapSettings();
            window.Owner = this;
            window.SetInfo(info);
            window.ShowDialog();
        }

        // Show the map info window
        private void mapInfoItem_Click(object sender, RoutedEventArgs e)
        {
            MapInfoWindow window = new MapInfoWindow();
            window.Owner = this;
            window.SetInfo(info);
            window.ShowDialog();
        }

        // Show the renumber controls window
        private void renumberControlsItem_Click(object sender, RoutedEventArgs e)
        {
            RenumberControls window = new RenumberControls();
            window.Owner = this;
            window.SetInfo(info);
            window.ShowDialog();
        }

        // Respond to user entering a zoom level in the text field
        private void zoomText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reads a percentage; unparsable text is replaced by the current zoom. The value is
            // clamped to the percentages the slider range allows, e.g. a maximum of ln 4 caps
            // input at 400, and since Exp(Minimum) is always positive, zero or negative input
            // still gives a defined logarithm.
            double previousScale = Math.Exp(zoomSlider.Value);
            double newValue;
            if (!double.TryParse(zoomText.Text, out newValue))
            {
                zoomText.Text = Math.Round(previousScale *100, 1).ToString();
                newValue = previousScale * 100;
            }
            if (newValue > (Math.Exp(zoomSlider.Maximum) * 100))
                newValue = Math.Exp(zoomSlider.Maximum) * 100;
            if (newValue < (Math.Exp(zoomSlider.Minimum) * 100))
                newValue = Math.Exp(zoomSlider.Minimum) * 100;

            // Update the slider
            double newScale = newValue / 100;
            // Stored as ln(value / 100), so "50" becomes about -0.693; the slider's ValueChanged
            // then applies the zoom.
            zoomSlider.Value = Math.Log(newScale);
        }

        // Show the map at its natural size
        private void fullSizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Slider value 0 is scale 1, the map's natural size.
            zoomSlider.Value = 0;
        }

        // Export course XML file
        private void exportCourseDataItem_Click(object sender, RoutedEventArgs e)
        {
            // Exporting needs loaded data, so nothing happens with no file open.
            if (!fileOpen)
                return;

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = "Courses.xml";        // Default file name
            dialog.DefaultExt = ".xml";        // Default file extension
            dialog.Filter = "Xml Files|*.xml";
            bool? dialogResult = dialog.ShowDialog();

            if (dialogResult == true)
            {
                ExportCourses(dialog.FileName);
            }
        }

        // Creates an XML document with the course details in
        private void ExportCourses(string fileName)
        {
            // The course XML is built from the data and the canvas's current size; only the write
            // to disk is guarded, and a failed write is reported in a dialog instead of
            // propagating.
            XmlDocument xml = ExportCoursesHelper.GetCoursesXml(info.Data, new Size(mainCanvas.CanvasWidth, mainCanvas.CanvasHeight));
            
            // Write the document to disk
            try
            {
                xml.Save(fileName);
            }
            catch (Exception)
            {
                ErrorManager manager = new ErrorManager();
                manager.AddError("The course data cannot be written: " + fileName);
                manager.ShowErrors(this);
            }
        }

        // Launch the window to scale coordinates
        private void scaleCoordinatesItem_Click(object sender, RoutedEventArgs e)
        {
            ScaleCoordinates window = new ScaleCoordinates();
            window.Owner = this;
            window.SetInfo(info);
            window.ShowDialog();
        }

        // Key down event on the main canvas
        private void mainView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview key events go to the canvas only while a file is open, like
            // mainView_KeyDown.
            if (!fileOpen)
                return;

            mainCanvas.HandlePreviewKeyDownEvent(sender, e);
        }

        // Key up event on the main canvas
        private void mainView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key releases follow the same rule as the preview key presses above.
            if (!fileOpen)
                return;

            mainCanvas.HandlePreviewKeyUpEvent(sender, e);
        }

        // Deselect selected items
        private void deselectItem_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected no deselect event is raised.
            if (info.SelectedObjects.Count == 0)
                return;

            info.SelectedObjects.Clear();
            info.InvokeObjectsDeselected(this);
        }

        private void selectUnusedControlsItem_Click(object sender, RoutedEventArgs e)
        {
            if (!fileOpen)
                return;

            // Replaces the selection with the controls GetUnusedControls returns and announces it
            // as a new selection.
            info.SelectedObjects.Clear();
            info.SelectedObjects.AddRange(info.Data.GetUnusedControls());
            info.InvokeObjectsSelected(this);
        }

        private void onlineHelpItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start hands the help address to the shell to open; any failure is shown
                // as an error rather than thrown.
                System.Diagnostics.Process.Start(OPlannerAbout.OnlineHelpUrl);
            }
            catch(Exception) {
                // Report the error
                ErrorManager manager = new ErrorManager();
                manager.AddError("Cannot connect to coursehelp.example");
                manager.ShowErrors(this);
            }
        }

        // Show information about the program
        private void aboutItem_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as owner.
            About window = new About();
            window.Owner = this;
            window.ShowDialog();
        }

        // Global check for updates
        private void updateCheckItem_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as owner, like the other dialogs.
            UpdateInfo window = new UpdateInfo();
            window.Owner = this;
            window.ShowDialog();
        }

        // Delete the selected objects
        private void deleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (!fileOpen)
                return;

            // Deletion of the current selection is delegated to the canvas.
            mainCanvas.DeleteSelectedObjects();
        }
    }
}
