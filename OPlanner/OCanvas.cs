/*
 * Shows a map and, above it, one visual per shown course object on a WPF canvas, and turns mouse
 * and key input into edits of the planner data. LoadMapFile builds the map from an image, XAML,
 * XPS or .ocd file and inserts it at child index 0, below oObjectContainer; UpdateCanvasSize then
 * scales and centres it. After SetInfo, events that change which objects are shown rebuild every
 * visual from GetShownObjects, while update events redraw only the matching visuals and their
 * course neighbours. The Select tool edits info.SelectedObjects and drags the selection under
 * mouse capture. The Create tool adds objects through AddNewObject and keeps a drawing open in
 * drawingObject until FinishDrawing or DropDrawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Xps.Packaging;
using OcadMapLibrary;
using OcdToXamlConverter;

namespace OPlanner
{
    // The drawing area: the map, and above it the visuals of the course objects.
    // Model coordinates are relative to the centre of the canvas.
    public class OCanvas : Canvas
    {
        /// <summary>
        /// Shared state (data, selection, tool, course and view); it is null until SetInfo, so
        /// handlers that can run earlier check it first.
        /// </summary>
        private OCurrentInfo info;
        /// <summary>
        /// Focused on each click so that key presses reach HandleKeyDownEvent; it may stay null.
        /// </summary>
        private ScrollViewer scrollContainer;
        /// <summary>
        /// Owner of the error window for a map that fails to load; while it is null, such failures
        /// are not shown.
        /// </summary>
        private Window parentWindow;

        /// <summary>
        /// Sized like the canvas and added before any map, so a map inserted at index 0 always lies
        /// beneath the object visuals.
        /// </summary>
        private Canvas oObjectContainer;
        /// <summary>
        /// One visual per object from GetShownObjects. The container may also hold elements added
        /// through AddOObjectVisual that are not in this list.
        /// </summary>
        private List<OObjectVisual> visuals;

        /// <summary>
        /// The map element, or null when no map is shown; it is always the child at index 0 of the
        /// canvas.
        /// </summary>
        private FrameworkElement mapElement;
        /// <summary>
        /// The unscaled size of the map, measured once in LoadMapFile; scaling is applied on top of
        /// it in GetMapSize.
        /// </summary>
        private Size mapSize;
        /// <summary>
        /// Path of the map shown, or "" when there is none; LoadDataMap compares against it so the
        /// same path is not loaded twice.
        /// </summary>
        private string mapFile;
        // the map of the data that could not be loaded; it is reported once
        private string failedMapFile;
        /// <summary>
        /// Kept open while its first page is shown through a VisualBrush, and closed only in
        /// RemoveMap.
        /// </summary>
        private XpsDocument xpsDocument;
        /// <summary>
        /// The size last given to SetCanvasSize; CanvasWidth and CanvasHeight read it to place the
        /// model origin.
        /// </summary>
        private Size canvasSize;

        // moving the selected objects
        private bool isDragging;
        /// <summary>
        /// Set once the mouse passes the system drag distance. Only then are the DataChanging and
        /// DataChanged pair sent for the move.
        /// </summary>
        private bool hasMoved;
        /// <summary>
        /// Position of the last move step, not of the press, so each step applies only its own
        /// increment.
        /// </summary>
        private Point dragStart;
        /// <summary>
        /// Result of the last move step. When capture ends it is reported again, with the
        /// properties panel update turned on.
        /// </summary>
        private List<OBaseObject> movedObjects;

        // the drawing in progress, and what is selected when it is finished
        private ODrawingObject drawingObject;
        /// <summary>
        /// Either the new drawing itself or the course reference that AddNewObject returned for it;
        /// this is what gets selected when drawing finishes.
        /// </summary>
        private OBaseObject drawingSelection;
        /// <summary>
        /// True while a freehand drawing holds mouse capture; move events then add segments.
        /// </summary>
        private bool isFreehandDrawing;

        /// <summary>
        /// The container is added before any map exists, so a later Insert(0, map) puts the map
        /// beneath it.
        /// </summary>
        public OCanvas()
        {
            this.visuals = new List<OObjectVisual>();
            this.oObjectContainer = new Canvas();
            this.Children.Add(this.oObjectContainer);

            // the empty map is white, and takes the clicks
            this.Background = Brushes.White;

            this.mapFile = "";
            // Only the default size can be used here, because UpdateCanvasSize needs data, which
            // arrives after SetInfo.
            this.SetCanvasSize(OPlannerDefaults.DefaultCanvasSize);

            this.MouseLeftButtonDown += MouseLeftButtonDownHandler;
            this.MouseLeftButtonUp += MouseLeftButtonUpHandler;
            this.MouseMove += MouseMoveHandler;
            // Both drag and freehand drawing end in LostMouseCaptureHandler, whether the button
            // release or something else takes the capture away.
            this.LostMouseCapture += LostMouseCaptureHandler;
        }

        /// <summary>
        /// Connects the canvas to the shared events. A change of the course view uses the same
        /// handler as a course change, because both change the set of shown objects.
        /// </summary>
        public void SetInfo(OCurrentInfo newInfo)
        {
            this.info = newInfo;

            this.info.DataLoaded += DataLoadedHandler;
            this.info.MapUpdated += MapUpdatedHandler;
            this.info.ToolSelected += ToolSelectedHandler;
            this.info.CourseSelected += CourseSelectedHandler;
            this.info.CourseViewModeChanged += CourseSelectedHandler;
            // Creating or deleting objects changes the set of shown objects, so both rebuild every
            // visual instead of patching the list.
            this.info.ObjectsCreated += RebuildHandler;
            this.info.ObjectsDeleted += RebuildHandler;
            this.info.ObjectsUpdated += ObjectsUpdatedHandler;
            this.info.ObjectsSelected += SelectionHandler;
            this.info.ObjectsDeselected += SelectionHandler;
        }

        public ScrollViewer ScrollContainer
        {
            set { this.scrollContainer = value; }
        }

        public Window ParentWindow
        {
            set { this.parentWindow = value; }
        }

        /// <summary>
        /// Half of this width is the model X origin; see GetModelPoint.
        /// </summary>
        public double CanvasWidth
        {
            get { return this.canvasSize.Width; }
        }

        public double CanvasHeight
        {
            get { return this.canvasSize.Height; }
        }

        // Holds the visuals, the leg lines and the control numbers
        public Canvas OObjectContainer
        {
            get { return this.oObjectContainer; }
        }

        #region Map

        // Shows the map file. On failure the message says why and the map shown stays.
        public CustomResult LoadMapFile(string fileName)
        {
            // Lowercased so that ".PNG" and ".png" take the same branch; a name with no extension
            // falls through to the unsupported case.
            string extension = System.IO.Path.GetExtension(fileName).ToLower();
            // The new map stays in locals until loading succeeds, so any failure returns before
            // RemoveMap and the current map stays on screen.
            FrameworkElement newMap = null;
            XpsDocument newXpsDocument = null;

            try
            {
                if (extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".gif"
                    || extension == ".tif" || extension == ".tiff")
                {
                    // read the whole file at once so that it is not kept open
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // A relative path cannot form a Uri and throws; the catch below turns that
                    // into a failed result.
                    bitmap.UriSource = new Uri(fileName);
                    bitmap.EndInit();

                    Image image = new Image();
                    image.Source = bitmap;
                    image.Stretch = Stretch.Fill;
                    // bitmap.Width and Height are in device-independent units, so a
                    // 1920-pixel-wide image at 192 dpi is sized 960 wide.
                    image.Width = bitmap.Width;
                    image.Height = bitmap.Height;
                    newMap = image;
                }
                else if (extension == ".xaml")
                {
                    object root;
                    using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // The whole object tree is built while the stream is open; the using block
                        // closes the file afterwards.
                        root = XamlReader.Load(stream);
                    }

                    // A XAML root that is not a FrameworkElement, for example a resource
                    // dictionary, cannot be placed on the canvas and is rejected.
                    newMap = root as FrameworkElement;
                    if (newMap == null)
                        return new CustomResult(false, "The XAML file does not hold a visual element: " + fileName);
                }
                else if (extension == ".xps")
                {
                    newXpsDocument = new XpsDocument(fileName, FileAccess.Read);
                    FixedDocumentSequence sequence = newXpsDocument.GetFixedDocumentSequence();
                    // Missing serves as the "no page" value when the document has no fixed
                    // sequence.
                    DocumentPage page = DocumentPage.Missing;
                    if (sequence != null)
                        page = sequence.DocumentPaginator.GetPage(0);

                    if (page == DocumentPage.Missing || page.Visual == null)
                    {
                        // Closed here because the early return would leave it unreferenced but
                        // open.
                        newXpsDocument.Close();
                        return new CustomResult(false, "The XPS document has no page: " + fileName);
                    }

                    // the page stays in its document, so it is shown through a brush
                    Rectangle pageRectangle = new Rectangle();
                    pageRectangle.Width = page.Size.Width;
                    pageRectangle.Height = page.Size.Height;
                    pageRectangle.Fill = new VisualBrush(page.Visual);
                    newMap = pageRectangle;
                }
                else if (extension == ".ocd")
                {
                    OcadMap ocadMap = new OcadMap();
                    if (!ocadMap.LoadMap(fileName))
                        return new CustomResult(false, "The file is not an OCAD 6-10 map: " + fileName);

                    // The bounds of the map objects in the map's own coordinates.
                    Rect bounds = ocadMap.GetBoundingRect();
                    if (bounds.IsEmpty)
                        return new CustomResult(false, "The OCAD map holds no objects: " + fileName);

                    // draw the map once, with the top left corner of its objects at the origin
                    DrawingGroup drawing = new DrawingGroup();
                    using (DrawingContext drawingContext = drawing.Open())
                    {
                        // Moves the bounds corner to the origin: with bounds at X = -500, Y = 200
                        // the translation is (+500, -200).
                        drawingContext.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
                        ocadMap.DrawMap(drawingContext);
                        drawingContext.Pop();
                    }

                    CustomDrawingContainer container = new CustomDrawingContainer();
                    container.Drawing = drawing;
                    // Setting the container size to the bounds size is what makes the Measure
                    // below report the map size.
                    container.Width = bounds.Width;
                    container.Height = bounds.Height;
                    newMap = container;

                    // For .ocd maps, the map information is copied into the data when data exists.
                    // This happens before the map is shown, but nothing after this point returns a
                    // failure.
                    if (this.info != null && this.info.Data != null)
                        this.info.Data.MapInfo.Load(ocadMap.MapInfo);
                }
                else
                {
                    return new CustomResult(false, "The map file type is not supported: " + fileName);
                }
            }
            catch (Exception ex)
            {
                // Closes an XPS document that was opened before the exception, since it will not
                // be stored.
                if (newXpsDocument != null)
                    newXpsDocument.Close();
                return new CustomResult(false, "Cannot load the map " + fileName + ": " + ex.Message);
            }

            // the size of the map before it is scaled
            newMap.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size newMapSize = newMap.DesiredSize;

            // Runs only after success. RemoveMap also clears mapFile, which is set again two lines
            // below.
            RemoveMap();
            this.mapElement = newMap;
            this.mapSize = newMapSize;
            this.mapFile = fileName;
            this.xpsDocument = newXpsDocument;
            // Index 0 keeps the map beneath oObjectContainer.
            this.Children.Insert(0, this.mapElement);

            // Without data this returns at once, and the canvas keeps its present size.
            UpdateCanvasSize();

            return new CustomResult(true, "");
        }

        private void RemoveMap()
        {
            // Closing the XPS document after removing the element ends the use of its page visual.
            if (this.mapElement != null)
                this.Children.Remove(this.mapElement);
            if (this.xpsDocument != null)
                this.xpsDocument.Close();

            this.mapElement = null;
            this.xpsDocument = null;
            this.mapFile = "";
        }

        private double GetMapScale()
        {
            // Without data, the map is drawn at its natural size.
            if (this.info == null || this.info.Data == null)
                return 1;
            // ScaleMapBy is divided by 100, so it is read as a percentage of the natural map size.
            return this.info.Data.ScaleMapBy / 100;
        }

        // The size of the map as shown
        public Size GetMapSize()
        {
            // With no map, the canvas size is returned, so callers always get a usable size.
            if (this.mapElement == null)
                return new Size(CanvasWidth, CanvasHeight);

            double scale = GetMapScale();
            return new Size(this.mapSize.Width * scale, this.mapSize.Height * scale);
        }

        /// <summary>
        /// The container gets the same size as the canvas, so canvas coordinates and container
        /// coordinates agree for the visuals.
        /// </summary>
        private void SetCanvasSize(Size size)
        {
            this.canvasSize = size;
            this.Width = size.Width;
            this.Height = size.Height;
            this.oObjectContainer.Width = size.Width;
            this.oObjectContainer.Height = size.Height;
        }

        // Sizes the canvas as the data says and draws the map scaled and centred
        private void UpdateCanvasSize()
        {
            if (this.info == null || this.info.Data == null)
                return;

            OPlannerData data = this.info.Data;
            Size size = data.CanvasSize;
            // In Auto mode with a map, the canvas fits the scaled map; otherwise, including Auto
            // with no map, data.CanvasSize is used.
            if (data.CanvasSizeMode == AutoManual.Auto && this.mapElement != null)
                size = GetMapSize();

            // Written back so the rest of the program can read the size actually in use.
            data.ActualCanvasSize = size;
            SetCanvasSize(size);

            if (this.mapElement != null)
            {
                double scale = GetMapScale();
                Size shownSize = GetMapSize();
                // A LayoutTransform changes the layout size too, so the element takes up its
                // scaled size on the canvas.
                this.mapElement.LayoutTransform = new ScaleTransform(scale, scale);
                // Centring: with a 1000×800 canvas and a 600×400 map as shown, the map is placed
                // at left 200, top 200.
                Canvas.SetLeft(this.mapElement, (size.Width - shownSize.Width) / 2);
                Canvas.SetTop(this.mapElement, (size.Height - shownSize.Height) / 2);
            }
        }

        // Loads the map of the data, or removes the map when the data has none
        private void LoadDataMap()
        {
            // Callers check info.Data first; this method reads it without a null check.
            string fileName = this.info.Data.MapFileAbsolute;
            if (fileName == null || fileName == "")
            {
                RemoveMap();
            }
            else if (fileName != this.mapFile)
            {
                CustomResult result = LoadMapFile(fileName);
                if (!result.Success)
                {
                    // The old map, which may belong to another file, is removed too, so the canvas
                    // never shows a map that differs from the data.
                    RemoveMap();

                    // the course is shown without its map, and the window says why
                    if (this.parentWindow != null && fileName != this.failedMapFile)
                    {
                        ErrorManager manager = new ErrorManager();
                        manager.AddError(result.Message);
                        manager.ShowErrors(this.parentWindow);
                    }
                    // Remembered so that repeated map updates with the same failing path show the
                    // error window only once.
                    this.failedMapFile = fileName;
                }
            }

            // Called even when the file did not change, because the size settings in the data may
            // have changed.
            UpdateCanvasSize();
        }

        #endregion

        #region Event handlers

        private void DataLoadedHandler()
        {
            // the drawing in progress belongs to the data that was replaced
            this.drawingObject = null;
            // Cleared so that a later loss of capture does not report a move on the new data.
            this.isDragging = false;
            UpdateCursor();

            if (this.info.Data == null)
            {
                ClearVisuals();
                RemoveMap();
                // Cleared only when the data is closed, so opening the failing map again reports
                // it again.
                this.failedMapFile = null;
                return;
            }

            LoadDataMap();
            RebuildVisuals();
        }

        private void MapUpdatedHandler(object sender)
        {
            if (this.info.Data == null)
                return;

            LoadDataMap();
            RebuildVisuals();
        }

        private void RebuildHandler(object sender)
        {
            if (this.info.Data == null)
                return;

            RebuildVisuals();
        }

        private void CourseSelectedHandler(object sender)
        {
            if (this.info.Data == null)
                return;

            // The drawing is finished before the rebuild, because the new course or view may not
            // show it; FinishDrawing keeps it if it has segments.
            if (this.drawingObject != null)
                FinishDrawing();

            RebuildVisuals();
        }

        private void ToolSelectedHandler(object sender)
        {
            // Changing tools ends the drawing in progress and keeps it when it has at least one
            // segment.
            if (this.drawingObject != null)
                FinishDrawing();

            UpdateCursor();
        }

        private void SelectionHandler(object sender)
        {
            UpdateSelection();
        }

        private void ObjectsUpdatedHandler(object sender, UpdateType updateType, List<OBaseObject> objects, bool updatePropertiesPanel)
        {
            // Without data, or with no object list, there is nothing to match.
            if (this.info.Data == null || objects == null)
                return;

            List<OObjectVisual> updated = new List<OObjectVisual>();
            List<OObjectVisual> neighbours = new List<OObjectVisual>();

            // a control shows its code as its number, so a new code is drawn again
            UpdateType visualUpdateType = updateType;
            if (updateType == UpdateType.Code)
                visualUpdateType = UpdateType.Redraw;

            for (int i = 0; i < this.visuals.Count; i++)
            {
                OObjectVisual visual = this.visuals[i];
                // The updated objects may be references; MatchesAny compares each visual's object
                // against their targets.
                if (!MatchesAny(visual.ObjectData, objects))
                    continue;

                visual.UpdateObject(visualUpdateType);
                updated.Add(visual);

                // the leg from the previous object, a start's rotation and the numbers beside it are drawn from this object
                Course course = visual.ObjectData.GetCourse();
                if (course != null)
                {
                    AddVisualsOf(course.GetPreviousConnectableObject(visual.ObjectData), neighbours);
                    AddVisualsOf(course.GetNextConnectableObject(visual.ObjectData), neighbours);
                }
            }

            // Neighbours that were already redrawn above are skipped; the others only need their
            // position-dependent parts updated.
            for (int i = 0; i < neighbours.Count; i++)
            {
                if (!updated.Contains(neighbours[i]))
                    neighbours[i].UpdateObject(UpdateType.Position);
            }

            // the description sheets show the codes, the descriptions and the lengths; while an object is
            // moved or drawn freehand they wait for the last update (the one that also updates the panels)
            if ((updateType == UpdateType.Position || updateType == UpdateType.Drawing || updateType == UpdateType.FreehandDrawing)
                && !updatePropertiesPanel)
                return;

            // Each description sheet is updated, except a sheet that was itself in the list and
            // already got a Description update above.
            for (int i = 0; i < this.visuals.Count; i++)
            {
                if (this.visuals[i] is OCourseDescriptionsVisual
                    && !(updated.Contains(this.visuals[i]) && updateType == UpdateType.Description))
                {
                    this.visuals[i].UpdateObject(UpdateType.Description);
                }
            }
        }

        #endregion

        #region Visuals

        // The object itself, or the target of a reference
        private static OBaseObject GetTarget(OBaseObject obj)
        {
            // A reference with no target is returned as itself.
            IObjectRef objectRef = obj as IObjectRef;
            if (objectRef != null && objectRef.TargetObject != null)
                return objectRef.TargetObject;
            return obj;
        }

        /// <summary>
        /// Compares with MatchesObject against each object or its target; returns false for an
        /// empty list.
        /// </summary>
        public static bool MatchesAny(OBaseObject obj, List<OBaseObject> objects)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (obj.MatchesObject(GetTarget(objects[i])))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by reference equality, unlike MatchesAny, and adds no visual twice; a null
        /// object adds nothing.
        /// </summary>
        private void AddVisualsOf(OBaseObject obj, List<OObjectVisual> list)
        {
            if (obj == null)
                return;

            for (int i = 0; i < this.visuals.Count; i++)
            {
                if (this.visuals[i].ObjectData == obj && !list.Contains(this.visuals[i]))
                    list.Add(this.visuals[i]);
            }
        }

        private void ClearVisuals()
        {
            // Deselected before CleanUp, so each visual leaves its selected state before it is
            // discarded.
            for (int i = 0; i < this.visuals.Count; i++)
            {
                this.visuals[i].Deselect();
                this.visuals[i].CleanUp();
            }
            this.visuals.Clear();
            // Clears the whole container, including elements added through AddOObjectVisual.
            this.oObjectContainer.Children.Clear();
        }

        // The objects shown for the selected course and view
        private List<OBaseObject> GetShownObjects()
        {
            List<OBaseObject> shown = new List<OBaseObject>();
            OPlannerData data = this.info.Data;

            // With HideAll, no visuals are built and the map is shown alone.
            if (this.info.CourseViewType == CourseViewType.HideAll)
                return shown;

            // With no course selected and the view not All, the controls are shown through the
            // wrappers in AllControls, and plain OControl entries of the data are skipped so none
            // appears twice.
            if (this.info.SelectedCourse == null && this.info.CourseViewType != CourseViewType.All)
            {
                // all controls: the controls through their wrappers, and every other object
                shown.AddRange(data.AllControls);
                for (int i = 0; i < data.OObjects.Count; i++)
                {
                    if (!(data.OObjects[i] is OControl))
                        shown.Add(data.OObjects[i]);
                }
                return shown;
            }

            List<Course> courses = new List<Course>();
            // The All view shows the objects of every course; otherwise only those of the selected
            // course are shown.
            if (this.info.CourseViewType == CourseViewType.All)
                courses.AddRange(data.Courses);
            else
                courses.Add(this.info.SelectedCourse);

            for (int i = 0; i < courses.Count; i++)
            {
                shown.AddRange(courses[i].OObjects);
            }

            // the global objects that are shown on every course, unless a course shows them already
            for (int i = 0; i < data.OObjects.Count; i++)
            {
                // GetObject returns the object's IGlobalObject part, or null when it has none.
                IGlobalObject globalObject = (IGlobalObject)data.OObjects[i].GetObject(typeof(IGlobalObject));
                if (globalObject == null || !globalObject.DisplayGlobally)
                    continue;

                bool inCourse = false;
                for (int j = 0; j < courses.Count; j++)
                {
                    // Checked so that an object already shown by a course does not get a second
                    // visual.
                    if (courses[j].Contains(data.OObjects[i]))
                        inCourse = true;
                }
                if (!inCourse)
                    shown.Add(data.OObjects[i]);
            }

            return shown;
        }

        private OObjectVisual CreateVisual(OBaseObject obj)
        {
            // The order matters: description sheets and drawings are tested before course
            // controls, and anything else gets the plain visual.
            if (obj.GetObject(typeof(OCourseDescriptions)) != null)
                return new OCourseDescriptionsVisual();
            if (obj.GetObject(typeof(ODrawingObject)) != null)
                return new ODrawingObjectVisual();
            if (obj is OCourseControl)
                return new OControlVisual();
            return new OObjectVisual();
        }

        // Creates a visual for every object shown
        private void RebuildVisuals()
        {
            // Every old visual is discarded; new ones start unselected, which is why the selection
            // is applied again at the end.
            ClearVisuals();

            List<OBaseObject> shown = GetShownObjects();
            for (int i = 0; i < shown.Count; i++)
            {
                OObjectVisual visual = CreateVisual(shown[i]);
                visual.SetInfo(this.info);
                visual.SetParentCanvas(this);
                visual.LoadData(shown[i]);

                IMapObject mapObject = (IMapObject)shown[i].GetObject(typeof(IMapObject));
                // Depth sets the stacking order in the container; objects without a map part keep
                // the default Z index of 0.
                if (mapObject != null)
                    Panel.SetZIndex(visual, mapObject.Depth);

                this.oObjectContainer.Children.Add(visual);
                this.visuals.Add(visual);
            }

            // the legs are drawn from the neighbouring objects, so every visual is there before any is drawn
            for (int i = 0; i < this.visuals.Count; i++)
            {
                this.visuals[i].UpdateObject(UpdateType.Redraw);
            }

            UpdateSelection();
        }

        // Shows the objects of info.SelectedObjects as selected
        private void UpdateSelection()
        {
            // Only visuals whose state differs from the selection are changed, so repeated calls
            // do no extra work.
            for (int i = 0; i < this.visuals.Count; i++)
            {
                OObjectVisual visual = this.visuals[i];
                bool selected = MatchesAny(visual.ObjectData, this.info.SelectedObjects);

                if (selected && !visual.IsSelected)
                    visual.Select();
                else if (!selected && visual.IsSelected)
                    visual.Deselect();
            }
        }

        /// <summary>
        /// For elements that are not in the visuals list. They are still cleared along with the
        /// container in ClearVisuals.
        /// </summary>
        public void AddOObjectVisual(UIElement visual)
        {
            this.oObjectContainer.Children.Add(visual);
        }

        public void RemoveOObjectVisual(UIElement visual)
        {
            this.oObjectContainer.Children.Remove(visual);
        }

        #endregion

        #region Tools

        // The point of the model (relative to the centre of the canvas) under the mouse
        private Point GetModelPoint(Point position)
        {
            // Example: on a 1000×800 canvas, a click at (600, 300) becomes the model point (100,
            // -100).
            return new Point(position.X - CanvasWidth / 2, position.Y - CanvasHeight / 2);
        }

        // The nearest element of the type above the clicked element
        private T FindAncestor<T>(object source) where T : DependencyObject
        {
            // Walks visual parents, and logical parents for elements that are not visuals, such as
            // text runs. It stops at this canvas, so it returns null when no match lies inside it.
            DependencyObject element = source as DependencyObject;
            while (element != null && element != this)
            {
                if (element is T)
                    return (T)element;

                if (element is Visual)
                    element = VisualTreeHelper.GetParent(element);
                else
                    element = LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        private void MouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (this.info == null || this.info.Data == null)
                return;

            // the keys (Delete, Escape, Enter) go to the map
            if (this.scrollContainer != null)
                this.scrollContainer.Focus();

            // Canvas coordinates; GetModelPoint converts them where a model point is needed.
            Point position = e.GetPosition(this);

            // An open drawing takes every click, whatever tool is selected.
            if (this.drawingObject != null)
            {
                // a drawing point by point: a click adds a point, a double click ends it
                if (e.ClickCount > 1)
                    FinishDrawing();
                else
                    AddDrawingPoint(position);
                e.Handled = true;
            }
            else if (this.info.SelectedTool == ToolType.Select)
            {
                // Left unhandled, unlike the other branches.
                SelectAt(e.OriginalSource, position);
            }
            else if (this.info.SelectedTool == ToolType.Create)
            {
                // a double click makes one object, not two
                if (e.ClickCount == 1)
                    CreateAt(position);
                e.Handled = true;
            }
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (this.info == null || this.info.Data == null)
                return;

            Point position = e.GetPosition(this);

            if (this.isDragging)
            {
                // Measured from the previous step, so moving the objects by offset adds exactly
                // the new movement.
                Vector offset = Point.Subtract(position, this.dragStart);
                if (!this.hasMoved)
                {
                    // a click that moves the mouse a little is not a move
                    if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
                        && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                        return;

                    // Sent once per drag, at the first real move; LostMouseCaptureHandler sends
                    // the matching DataChanged.
                    this.info.InvokeDataChanging(this, "Move Objects");
                    this.hasMoved = true;
                }

                this.movedObjects = MoveSelectedObjects(offset);
                this.dragStart = position;
                // Panel updates are off during the drag, so description sheets wait for the final
                // report.
                this.info.InvokeObjectsUpdated(this, UpdateType.Position, this.movedObjects, false);
            }
            else if (this.drawingObject != null && this.isFreehandDrawing)
            {
                // a new segment once the mouse is a line width away from the end of the drawing
                Point end = this.drawingObject.Path.End;
                // The path is stored relative to the object's X and Y. With the object at (100,
                // 50) and a path end of (10, 0), the end in model space is (110, 50).
                end.Offset(this.drawingObject.X, this.drawingObject.Y);
                // With a line width of 3, a new segment is added once the mouse is 6 model units
                // from the current end.
                if (Point.Subtract(GetModelPoint(position), end).Length >= this.info.Data.LineWidth * 2)
                    AddDrawingPoint(position);
            }
        }

        private void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (this.isDragging || this.isFreehandDrawing)
                ReleaseMouseCapture();
        }

        private void LostMouseCaptureHandler(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                this.isDragging = false;
                if (this.hasMoved)
                {
                    // Closes the pair opened at the first move, then reports the moved objects
                    // once more with panel updates on.
                    this.info.InvokeDataChanged(this, "Move Objects");
                    this.info.InvokeObjectsUpdated(this, UpdateType.Position, this.movedObjects, true);
                }
            }
            else if (this.isFreehandDrawing && this.drawingObject != null)
            {
                // A freehand drawing ends when capture is lost, whether by button release or any
                // other cause.
                FinishDrawing();
            }
        }

        // A click selects the object (Ctrl adds or removes it), and starts moving the selection
        private void SelectAt(object source, Point position)
        {
            OObjectVisual visual = FindAncestor<OObjectVisual>(source);
            // Ctrl toggles the clicked object in the selection instead of replacing the selection,
            // and starts no drag.
            bool addToSelection = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

            if (visual == null)
            {
                // a control number is moved by the visual of its control
                if (FindAncestor<OControlTextVisual>(source) != null)
                    return;

                // A click on an empty spot without Ctrl clears the selection; with Ctrl, the
                // selection is kept.
                if (!addToSelection && this.info.SelectedObjects.Count > 0)
                {
                    this.info.SelectedObjects.Clear();
                    this.info.InvokeObjectsDeselected(this);
                }
                return;
            }

            OBaseObject obj = visual.ObjectData;

            if (addToSelection)
            {
                bool removed = false;
                // Runs backwards so RemoveAt does not shift entries that are still to be checked.
                // Every entry that matches is removed, including references to the same target.
                for (int i = this.info.SelectedObjects.Count - 1; i >= 0; i--)
                {
                    if (obj.MatchesObject(GetTarget(this.info.SelectedObjects[i])))
                    {
                        this.info.SelectedObjects.RemoveAt(i);
                        removed = true;
                    }
                }
                if (!removed)
                    this.info.SelectedObjects.Add(obj);

                if (this.info.SelectedObjects.Count == 0)
                    this.info.InvokeObjectsDeselected(this);
                else
                    this.info.InvokeObjectsSelected(this);
                return;
            }

            // Clicking an object that is already selected keeps a multi-selection, so the whole
            // selection is dragged.
            if (!MatchesAny(obj, this.info.SelectedObjects))
            {
                this.info.SelectedObjects.Clear();
                this.info.SelectedObjects.Add(obj);
                this.info.InvokeObjectsSelected(this);
            }

            this.isDragging = true;
            this.hasMoved = false;
            this.dragStart = position;
            // Capture keeps move events coming when the mouse leaves the canvas, and ensures
            // LostMouseCapture ends the drag.
            CaptureMouse();
        }

        // Moves the map objects of the selection (a reference moves its target); returns what was moved
        private List<OBaseObject> MoveSelectedObjects(Vector offset)
        {
            List<OBaseObject> moved = new List<OBaseObject>();
            for (int i = 0; i < this.info.SelectedObjects.Count; i++)
            {
                OBaseObject target = GetTarget(this.info.SelectedObjects[i]);
                // An object and a reference to it both resolve to one target, which is moved only
                // once.
                if (moved.Contains(target))
                    continue;

                IMapObject mapObject = (IMapObject)target.GetObject(typeof(IMapObject));
                // Selected objects without a map part are skipped and are not reported as moved.
                if (mapObject != null)
                {
                    mapObject.X += offset.X;
                    mapObject.Y += offset.Y;
                    moved.Add(target);
                }
            }
            return moved;
        }

        // A new object of the create mode, or null when it cannot be made
        private OBaseObject NewObject(OCodeContainer parent)
        {
            // A create mode not listed here returns null, and AddNewObject then makes nothing.
            switch (this.info.CreateMode)
            {
                case CreateMode.OControl: return new OControl(parent);
                case CreateMode.OStart: return new OStart(parent);
                case CreateMode.OFinish: return new OFinish(parent);
                case CreateMode.OCrossingPoint: return new OCrossingPoint(parent);
                case CreateMode.ODrinksPoint: return new ODrinksPoint(parent);
                case CreateMode.OFirstAidPoint: return new OFirstAidPoint(parent);
                case CreateMode.OOOBCross: return new OOOBCross(parent);
                case CreateMode.OCourseDescriptions: return new OCourseDescriptions(parent);
                case CreateMode.OText: return new OText(parent);
                case CreateMode.OInvisiblePoint: return new OInvisiblePoint(parent);
                case CreateMode.OLine: return new OLine(parent);
                case CreateMode.OTapedRoute: return new OTapedRoute(parent);
                case CreateMode.OUncrossableBoundary: return new OUncrossableBoundary(parent);
                case CreateMode.OOOBArea: return new OOOBArea(parent);
                case CreateMode.OAreaBlock: return new OAreaBlock(parent);
            }
            return null;
        }

        // Makes an object of the create mode at the point and files it; returns what is to be selected
        private OBaseObject AddNewObject(Point point)
        {
            OPlannerData data = this.info.Data;
            Course course = this.info.SelectedCourse;
            CreateMode mode = this.info.CreateMode;

            // lines and invisible points belong to a course; texts and taped routes to the course or the data;
            // the other objects to the data, and to the selected course through a reference
            OCodeContainer parent = data;
            // Lines and invisible points need a selected course; without one, nothing is created.
            if (mode == CreateMode.OLine || mode == CreateMode.OInvisiblePoint)
            {
                if (course == null)
                    return null;
                parent = course;
            }
            else if ((mode == CreateMode.OText || mode == CreateMode.OTapedRoute) && course != null)
            {
                parent = course;
            }

            OBaseObject obj = NewObject(parent);
            if (obj == null)
                return null;

            // Sent only after an object could be made, so a null result leaves no unmatched
            // DataChanging. Drawings get their DataChanged in FinishDrawing or DropDrawing.
            this.info.InvokeDataChanging(this, "Create Object");

            // The code is the object's prefix followed by the next free number its parent gives
            // for the type, for example prefix P and number 7 give "P7".
            obj.ObjectCode = obj.ObjectCodePrefix + Convert.ToString(parent.GetNextCodeNum(obj.GetType()));

            IMapObject mapObject = (IMapObject)obj.GetObject(typeof(IMapObject));
            if (mapObject != null)
            {
                mapObject.X = point.X;
                mapObject.Y = point.Y;
            }

            OText text = obj as OText;
            if (text != null)
                text.Text = "Text";

            // An object filed in the course is selected itself.
            if (parent == course)
            {
                course.AddObject(obj);
                return obj;
            }

            // An object filed in the data gets a reference in the selected course, and the
            // reference is selected. With no course, the object itself is selected.
            data.AddObject(obj);
            if (course != null)
                return course.AddObjectRef(obj);
            return obj;
        }

        private void SelectNewObject(OBaseObject obj)
        {
            this.info.SelectedObjects.Clear();
            this.info.SelectedObjects.Add(obj);
            this.info.InvokeObjectsSelected(this);
        }

        // The Create tool: a point object is made at the click, a drawing is started there
        private void CreateAt(Point position)
        {
            // The point is converted to model coordinates before the object is placed.
            OBaseObject selection = AddNewObject(GetModelPoint(position));
            if (selection == null)
                return;

            ODrawingObject drawing = (ODrawingObject)selection.GetObject(typeof(ODrawingObject));
            if (drawing == null)
            {
                // A point object is complete at once, so the edit is closed and the new object
                // selected.
                this.info.InvokeDataChanged(this, "Create Object");
                this.info.InvokeObjectsCreated(this);
                SelectNewObject(selection);
                return;
            }

            this.drawingObject = drawing;
            this.drawingSelection = selection;
            this.isFreehandDrawing = this.info.DrawingMode == DrawingMode.Freehand;
            drawing.DrawingMode = this.isFreehandDrawing ? DrawingMode.Freehand : DrawingMode.PointByPoint;

            // The rebuild gives the open drawing a visual while it is drawn; DataChanged comes
            // when the drawing ends.
            this.info.InvokeObjectsCreated(this);

            // The drawing gets segments from mouse moves until the capture ends.
            if (this.isFreehandDrawing)
                CaptureMouse();
        }

        private void AddDrawingPoint(Point position)
        {
            // Segments are added in model coordinates; GetModelPoint converts the canvas position.
            this.drawingObject.AddLineSegment(GetModelPoint(position));

            // Point-by-point and freehand drawings report different update types; both skip the
            // description sheets until the final update.
            UpdateType updateType = this.isFreehandDrawing ? UpdateType.FreehandDrawing : UpdateType.Drawing;
            this.info.InvokeObjectsUpdated(this, updateType, new List<OBaseObject>(new OBaseObject[] { this.drawingObject }), false);
        }

        // An object in a course leaves that course, any other leaves the data
        private void RemoveObject(OBaseObject obj)
        {
            // Objects in a course leave only that course; all other objects are removed from the
            // data fully.
            Course course = obj.GetCourse();
            if (course != null)
                course.RemoveObject(obj);
            else
                this.info.Data.RemoveObjectFully(obj);
        }

        // Ends the drawing in progress; a drawing without a segment is dropped
        private void FinishDrawing()
        {
            ODrawingObject drawing = this.drawingObject;
            // Cleared before the events are raised, so handlers that check drawingObject see no
            // drawing in progress.
            this.drawingObject = null;
            this.isFreehandDrawing = false;

            // An empty drawing is removed, but DataChanged is still sent to close the edit opened
            // in AddNewObject.
            if (drawing.Path.Segments.Count == 0)
            {
                RemoveObject(drawing);
                this.info.InvokeDataChanged(this, "Create Object");
                this.info.InvokeObjectsDeleted(this);
                return;
            }

            this.info.InvokeDataChanged(this, "Create Object");
            // A Redraw with panel updates off; the selection that follows updates the panels.
            this.info.InvokeObjectsUpdated(this, UpdateType.Redraw, new List<OBaseObject>(new OBaseObject[] { drawing }), false);
            SelectNewObject(this.drawingSelection);
        }

        // Escape: the drawing in progress is not kept
        private void DropDrawing()
        {
            // drawingObject and isFreehandDrawing are cleared before ReleaseMouseCapture, so the
            // LostMouseCapture it raises finds no drawing to finish.
            ODrawingObject drawing = this.drawingObject;
            this.drawingObject = null;
            if (this.isFreehandDrawing)
            {
                this.isFreehandDrawing = false;
                ReleaseMouseCapture();
            }

            // The drawing is removed even when it already has segments.
            RemoveObject(drawing);
            this.info.InvokeDataChanged(this, "Create Object");
            this.info.InvokeObjectsDeleted(this);
        }

        #endregion

        #region Delete

        public void DeleteSelectedObjects()
        {
            if (this.info.Data == null || this.info.SelectedObjects.Count == 0)
                return;

            // Opens one edit for the whole deletion; it is closed below once every object is
            // removed.
            this.info.InvokeDataChanging(this, "Delete Objects");

            // Works on a copy, so the loop does not depend on the selection list while objects are
            // removed.
            List<OBaseObject> deleted = new List<OBaseObject>(this.info.SelectedObjects);
            for (int i = 0; i < deleted.Count; i++)
            {
                RemoveObject(deleted[i]);
            }

            this.info.SelectedObjects.Clear();

            this.info.InvokeDataChanged(this, "Delete Objects");
            // Deleting rebuilds the visuals first; the Deselected event then updates the selection
            // shown on them.
            this.info.InvokeObjectsDeleted(this);
            this.info.InvokeObjectsDeselected(this);
        }

        #endregion

        #region Keys and cursor

        public void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Escape drops an open drawing, Enter ends a point-by-point drawing, and Delete
            // removes the selection; other keys are left unhandled.
            if (e.Key == Key.Escape && this.drawingObject != null)
            {
                DropDrawing();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && this.drawingObject != null && !this.isFreehandDrawing)
            {
                FinishDrawing();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                DeleteSelectedObjects();
                e.Handled = true;
            }
        }

        public void HandlePreviewKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Ctrl changes the cursor of the Select tool, so both Ctrl keys update it when pressed
            // and when released.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                UpdateCursor();
        }

        public void HandlePreviewKeyUpEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                UpdateCursor();
        }

        // Shows the cursor of the current tool
        public void UpdateCursor()
        {
            if (this.info == null)
                return;

            // Create shows a cross, any tool other than Select shows a pen, and Select shows a
            // hand while Ctrl is held.
            if (this.info.SelectedTool == ToolType.Create)
                this.Cursor = Cursors.Cross;
            else if (this.info.SelectedTool != ToolType.Select)
                this.Cursor = Cursors.Pen;
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                this.Cursor = Cursors.Hand;
            else
                this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sets the arrow whatever the tool; the next UpdateCursor call sets the tool's cursor
        /// again.
        /// </summary>
        public void SetArrowCursor()
        {
            this.Cursor = Cursors.Arrow;
        }

        #endregion
    }
}
