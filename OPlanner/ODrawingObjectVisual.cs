/*
 * Shows a drawing object's path and lets the user edit it on the canvas through point handles.
 * Path points are local to the object's centre from GetCentre, so mouse positions on the canvas
 * have that centre subtracted. When the object is selected outside preview, one handle is made for
 * the path start, one for each segment end and one for each curve control. Pressing a handle
 * either removes its point or starts a drag. A drag raises DataChanging on its first real movement
 * and commits when mouse capture is lost; clicking the object with an insert tool adds a point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.IO.Packaging;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using OcdToXamlConverter;

namespace OPlanner
{
    public class ODrawingObjectVisual : OObjectVisual
    {
        /// <summary>
        /// The handles now in the adorner layer, kept so they can be removed before they are
        /// rebuilt.
        /// </summary>
        private List<LinePointAdorner> adorners;
        /// <summary>
        /// True from a handle press until mouse capture is lost.
        /// </summary>
        private bool isPointDragging;
        /// <summary>
        /// Set on the first mouse move that really shifts the point, so a click with no movement
        /// records no change.
        /// </summary>
        private bool hasPointMoved;
        /// <summary>
        /// Offset from the handle's canvas position to the mouse at press time, so a dragged point
        /// keeps that offset instead of jumping under the cursor.
        /// </summary>
        private Point dragPointStart;

        public ODrawingObjectVisual()
        {
            this.adorners = new List<LinePointAdorner>();
            this.isPointDragging = false;
            this.hasPointMoved = false;
        }

        public override void UpdateObject(UpdateType updateType)
        {
            base.UpdateObject(updateType);
            // Rebuilds the geometry from the path for the normal visual, which may be a Path or a
            // HatchedArea, and for the outline; an empty path gives null geometry.
            if (updateType == UpdateType.Drawing || updateType == UpdateType.FreehandDrawing)
            {
                ODrawingObject drawingObject = (ODrawingObject)ObjectData.GetObject(typeof(ODrawingObject));
                if (drawingObject == null)
                {
                    return;
                }

                System.Windows.Shapes.Path path = this.NormalVisual as System.Windows.Shapes.Path;
                if (path != null)
                {
                    path.Data = drawingObject.Path.GetGeometry();
                }
                else
                {
                    HatchedArea hatchedArea = this.NormalVisual as HatchedArea;
                    if (hatchedArea != null)
                    {
                        hatchedArea.Data = drawingObject.Path.GetGeometry();
                    }
                }

                System.Windows.Shapes.Path outlinePath = this.OutlineVisual as System.Windows.Shapes.Path;
                if (outlinePath != null)
                {
                    outlinePath.Data = drawingObject.Path.GetGeometry();
                }
            }
        }

        protected override void DrawObject()
        {
            base.DrawObject();

            DrawAdorners();
        }

        private void ClearAdorners()
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer == null)
            {
                return;
            }
            for (int i = 0; i < this.adorners.Count; i++)
            {
                adornerLayer.Remove(this.adorners[i]);
            }
            this.adorners.Clear();
        }

        /// <summary>
        /// Clears first, so handles are never doubled. Handles are added in path order: the start
        /// of segment 0, then for each segment its control (curves only) and its end. Each joint
        /// therefore has one handle, the end of the earlier segment. A line followed by a curve
        /// gives four handles.
        /// </summary>
        private void DrawAdorners()
        {
            ClearAdorners();

            if (this.info.CourseViewType == CourseViewType.Preview)
            {
                return;
            }

            if (this.IsSelected == false)
            {
                return;
            }

            ODrawingObject drawingObject = (ODrawingObject)ObjectData.GetObject(typeof(ODrawingObject));
            if (drawingObject == null)
            {
                return;
            }

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer == null)
            {
                return;
            }

            if (drawingObject.Path.Segments.Count == 0)
            {
                return;
            }

            LinePointAdorner adorner = new LinePointAdorner(this);
            adorner.SegmentNum = 0;
            adorner.CustomPath = drawingObject.Path;
            adorner.PointType = PointType.Start;
            adornerLayer.Add(adorner);
            adorner.MouseLeftButtonDown += AdornerMouseDown;
            adorner.MouseLeftButtonUp += AdornerMouseUp;
            adorner.MouseMove += AdornerMouseMove;
            adorner.LostMouseCapture += AdornerLostMouseCapture;
            adorners.Add(adorner);

            for (int i = 0; i < drawingObject.Path.Segments.Count; i++)
            {
                if (drawingObject.Path.Segments[i] is CustomQuadraticBezierSegment)
                {
                    adorner = new LinePointAdorner(this);
                    adorner.SegmentNum = i;
                    adorner.CustomPath = drawingObject.Path;
                    adorner.PointType = PointType.Control;
                    adorner.MouseLeftButtonDown += AdornerMouseDown;
                    adorner.MouseLeftButtonUp += AdornerMouseUp;
                    adorner.MouseMove += AdornerMouseMove;
                    adorner.LostMouseCapture += AdornerLostMouseCapture;
                    adornerLayer.Add(adorner);
                    adorners.Add(adorner);
                }

                adorner = new LinePointAdorner(this);
                adorner.SegmentNum = i;
                adorner.CustomPath = drawingObject.Path;
                adorner.PointType = PointType.End;
                adorner.MouseLeftButtonDown += AdornerMouseDown;
                adorner.MouseLeftButtonUp += AdornerMouseUp;
                adorner.MouseMove += AdornerMouseMove;
                adorner.LostMouseCapture += AdornerLostMouseCapture;
                adornerLayer.Add(adorner);
                adorners.Add(adorner);
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            ClearAdorners();
        }

        public override void Select()
        {
            base.Select();

            DrawAdorners();
        }

        public override void Deselect()
        {
            base.Deselect();

            ClearAdorners();
        }

        /// <summary>
        /// Commits a drag. This runs when capture is released on mouse up or lost in any other way.
        /// It applies the clamped final position once more, then raises DataChanged to pair with
        /// the DataChanging sent on the first move.
        /// </summary>
        private void AdornerLostMouseCapture(object sender, MouseEventArgs e)
        {
            ODrawingObject drawingObject = (ODrawingObject)ObjectData.GetObject(typeof(ODrawingObject));
            if (drawingObject == null)
            {
                return;
            }

            LinePointAdorner adorner = (LinePointAdorner)sender;

            if (this.isPointDragging)
            {
                if (this.hasPointMoved)
                {
                    // The mouse is clamped to the canvas, 0 to CanvasWidth and 0 to CanvasHeight,
                    // so a point cannot be dragged off it.
                    Point point = Mouse.GetPosition(this.parentCanvas);
                    if (point.X < 0)
                    {
                        point.X = 0;
                    }
                    if (point.Y < 0)
                    {
                        point.Y = 0;
                    }
                    if (point.X > this.parentCanvas.CanvasWidth)
                    {
                        point.X = this.parentCanvas.CanvasWidth;
                    }
                    if (point.Y > this.parentCanvas.CanvasHeight)
                    {
                        point.Y = this.parentCanvas.CanvasHeight;
                    }

                    Point centre = GetCentre();
                    // The path's first point is kept at the object's local origin. Instead of
                    // moving that point, the object moves by its new local position and every path
                    // point moves back by the same amount. Example: dragging the start to local
                    // (5,-3) adds 5 to X and -3 to Y and shifts the path by (-5,3), so the other
                    // points stay where they were on screen. Every handle then has to be
                    // rearranged.
                    if (adorner.SegmentNum == 0 && adorner.PointType == PointType.Start)
                    {
                        drawingObject.Path.Offset(new Vector(-(point.X - this.dragPointStart.X - centre.X), -(point.Y - this.dragPointStart.Y - centre.Y)));
                        drawingObject.X = drawingObject.X + point.X - this.dragPointStart.X - centre.X;
                        drawingObject.Y = drawingObject.Y + point.Y - this.dragPointStart.Y - centre.Y;
                        adorner.SetPoint(new Point(0, 0));
                        UpdateAdorners();
                    }
                    else
                    {
                        // The new local position is the mouse position less the press offset and
                        // the centre.
                        adorner.SetPoint(new Point(point.X - this.dragPointStart.X - centre.X, point.Y - this.dragPointStart.Y - centre.Y));
                        adorner.InvalidateArrange();
                    }

                    this.info.InvokeDataChanged(this.parentCanvas, "Move Point");

                    this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Drawing, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), false);
                    this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Position, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), true);

                    if (this.SelectAdorner != null)
                    {
                        this.SelectAdorner.InvalidateArrange();
                    }

                    this.hasPointMoved = false;
                }

                this.isPointDragging = false;
            }
        }

        /// <summary>
        /// With the remove tool the handle's point is removed at once; with any other tool the
        /// press starts a drag.
        /// </summary>
        private void AdornerMouseDown(object sender, MouseButtonEventArgs e)
        {
            LinePointAdorner adorner = (LinePointAdorner)sender;

            if (this.info.SelectedTool == ToolType.RemovePoint)
            {
                ODrawingObject drawingObject = (ODrawingObject)ObjectData.GetObject(typeof(ODrawingObject));
                if (drawingObject == null)
                {
                    return;
                }

                bool result = drawingObject.Path.RemovePoint(adorner.Segment, adorner.PointType, beforeRemovePoint);
                if (result == true)
                {
                    // After the first start point is removed, the new first point is moved to the
                    // local origin and its old position is added to X and Y. X and Y must be
                    // updated before the offset, while Start still holds the old position.
                    // Example: a new start at (8,2) adds 8 and 2 to X and Y and shifts the path by
                    // (-8,-2).
                    if (adorner.SegmentNum == 0 && adorner.PointType == PointType.Start)
                    {
                        drawingObject.X = drawingObject.X + drawingObject.Path.Start.X;
                        drawingObject.Y = drawingObject.Y + drawingObject.Path.Start.Y;
                        drawingObject.Path.Offset(new Vector(-drawingObject.Path.Start.X, -drawingObject.Path.Start.Y));
                    }

                    this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Drawing, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), false);
                    this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Position, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), true);

                    this.info.InvokeDataChanged(this.parentCanvas, "Remove Point");

                    // Segment indices have changed, so the handles are rebuilt.
                    DrawAdorners();
                }
            }
            else
            {
                Point point = Mouse.GetPosition(this.parentCanvas);
                Point adornerPoint = adorner.Centre;
                Point centre = GetCentre();
                adornerPoint.X += centre.X;
                adornerPoint.Y += centre.Y;
                this.dragPointStart = new Point(point.X - adornerPoint.X, point.Y - adornerPoint.Y);

                isPointDragging = true;

                // Capturing the mouse keeps move and up events coming to this handle while the
                // cursor is outside it.
                Mouse.Capture(adorner);
                e.Handled = true;
            }
        }

        /// <summary>
        /// While dragging, the first move that changes the mouse-to-handle offset raises
        /// DataChanging once. Later moves only reposition the point and refresh the object.
        /// </summary>
        private void AdornerMouseMove(object sender, MouseEventArgs e)
        {
            ODrawingObject drawingObject = (ODrawingObject)ObjectData.GetObject(typeof(ODrawingObject));
            if (drawingObject == null)
            {
                return;
            }

            LinePointAdorner adorner = (LinePointAdorner)sender;

            if (isPointDragging)
            {
                Point point = Mouse.GetPosition(this.parentCanvas);
                if (point.X < 0)
                {
                    point.X = 0;
                }
                if (point.Y < 0)
                {
                    point.Y = 0;
                }
                if (point.X > this.parentCanvas.CanvasWidth)
                {
                    point.X = this.parentCanvas.CanvasWidth;
                }
                if (point.Y > this.parentCanvas.CanvasHeight)
                {
                    point.Y = this.parentCanvas.CanvasHeight;
                }

                Point adornerPoint = adorner.Centre;
                Point centre = GetCentre();
                adornerPoint.X += centre.X;
                adornerPoint.Y += centre.Y;

                double px = adornerPoint.X;
                double py = adornerPoint.Y;

                if (this.hasPointMoved == false)
                {
                    // Any difference from the offset saved at press time means the point has
                    // really moved.
                    if (point.X - px != this.dragPointStart.X || point.Y - py != this.dragPointStart.Y)
                    {
                        this.info.InvokeDataChanging(this.parentCanvas, "Move Point");
                        this.hasPointMoved = true;
                    }
                }

                if (this.hasPointMoved == true)
                {
                    if (adorner.SegmentNum == 0 && adorner.PointType == PointType.Start)
                    {
                        drawingObject.Path.Offset(new Vector(-(point.X - this.dragPointStart.X - centre.X), -(point.Y - this.dragPointStart.Y - centre.Y)));
                        drawingObject.X = drawingObject.X + point.X - this.dragPointStart.X - centre.X;
                        drawingObject.Y = drawingObject.Y + point.Y - this.dragPointStart.Y - centre.Y;
                        adorner.SetPoint(new Point(0, 0));
                    }
                    else
                    {
                        adorner.SetPoint(new Point(point.X - this.dragPointStart.X - centre.X, point.Y - this.dragPointStart.Y - centre.Y));
                        adorner.InvalidateArrange();
                    }

                    this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Drawing, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), false);
                    this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Position, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), false);

                    if (this.SelectAdorner != null)
                    {
                        this.SelectAdorner.InvalidateArrange();
                    }
                }
            }
        }

        /// <summary>
        /// Releasing capture raises LostMouseCapture, where the drag is committed.
        /// </summary>
        private void AdornerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isPointDragging)
            {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Re-lays out every handle after the whole path has shifted under them.
        /// </summary>
        private void UpdateAdorners()
        {
            for (int i = 0; i < this.adorners.Count; i++)
            {
                this.adorners[i].InvalidateArrange();
            }
        }

        /// <summary>
        /// Passed to the path's edit methods, which call it only after checking that the edit will
        /// happen and before changing anything.
        /// </summary>
        private void beforeRemovePoint()
        {
            this.info.InvokeDataChanging(this.parentCanvas, "Remove Point");
        }

        private void beforeInsertPoint()
        {
            this.info.InvokeDataChanging(this.parentCanvas, "Add Point");
        }

        /// <summary>
        /// Turns the click into path coordinates and, with an insert tool, adds a point within five
        /// line widths of the path; for a line width of 2 that is within 10 units. The event is
        /// marked handled only when a point was added, and the base handler always runs.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ODrawingObject drawingObject = (ODrawingObject)ObjectData.GetObject(typeof(ODrawingObject));
            if (drawingObject != null)
            {
                Point mousePoint = Mouse.GetPosition(this.parentCanvas);
                Point centre = GetCentre();
                Point point = new Point(mousePoint.X - centre.X, mousePoint.Y - centre.Y);

                if (this.info.SelectedTool == ToolType.CreateNormalPoint)
                {
                    bool result = drawingObject.Path.InsertPoint(point, PointType.Start, this.info.Data.LineWidth * 5, beforeInsertPoint);
                    if (result == true)
                    {
                        this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Drawing, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), false);
                        this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Position, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), true);

                        this.info.InvokeDataChanged(this.parentCanvas, "Add Point");

                        DrawAdorners();

                        e.Handled = true;
                    }
                }
                else if (this.info.SelectedTool == ToolType.CreateQuadraticBezierPoint)
                {
                    // Turns the nearest straight segment into a curve; a click nearest to a curve
                    // adds nothing.
                    bool result = drawingObject.Path.InsertPoint(point, PointType.Control, this.info.Data.LineWidth * 5, beforeInsertPoint);
                    if (result == true)
                    {
                        this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Drawing, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), false);
                        this.info.InvokeObjectsUpdated(this.parentCanvas, UpdateType.Position, new List<OBaseObject>(new OBaseObject[] { this.ObjectData }), true);

                        this.info.InvokeDataChanged(this.parentCanvas, "Add Point");

                        DrawAdorners();

                        e.Handled = true;
                    }
                }
            }

            base.OnMouseLeftButtonDown(e);
        }
    }
}
