/*
 * Draws one map object as a WPF control on a canvas, taking its geometry, rotation, opacity and
 * visuals from capability objects it looks up on its data through GetObject. LoadData,
 * SetParentCanvas and SetInfo must all have run before UpdateObject, because the drawing,
 * positioning and line code read the data, the canvas and the current info. UpdateObject sends
 * each update type to a fixed sequence of DrawObject, PositionObject, RotateObject and DrawLine.
 * DrawLine keeps one Line in the canvas's object container, joining this object to the next
 * connectable object of its course. Model coordinates are centred on the canvas, so every screen
 * position adds half the canvas width and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace OPlanner
{
    public class OObjectVisual : UserControl
    {
        private OBaseObject objectData;
        public OBaseObject ObjectData { get { return objectData; } }
        /// <summary>
        /// Set by Select and cleared by Deselect.
        /// </summary>
        public bool IsSelected;

        /// <summary>
        /// Holds the adorner that Select created most recently; after a rotate update UpdateObject
        /// asks it to arrange again.
        /// </summary>
        SelectObjectAdorner adorner;
        protected SelectObjectAdorner SelectAdorner { get { return adorner; } }

        protected OCanvas parentCanvas;
        /// <summary>
        /// Line from this object to the next connectable object in its course. This visual adds and
        /// removes it in the canvas's object container, and it is null while no line is shown;
        /// every path that removes it also resets brushColor.
        /// </summary>
        Line associatedLine;

        public event SenderEventHandler CustomDoubleClick;

        /// <summary>
        /// Click-timing state for MouseLeftButtonUpHandler; doubleClickInterval is in milliseconds
        /// and is compared with differences of Environment.TickCount.
        /// </summary>
        private bool hasClickedOnce;
        private int firstClickTime;
        private int doubleClickInterval = 500;

        protected OCurrentInfo info;

        protected ContentControl MainVisual { get { return mainVisual; } }
        protected FrameworkElement OutlineVisual { get { return outlineVisual; } }
        protected FrameworkElement NormalVisual { get { return normalVisual; } }

        private ContentControl mainVisual;
        private FrameworkElement outlineVisual;
        private FrameworkElement normalVisual;

        /// <summary>
        /// Colour string of the brush last put on associatedLine, so that DrawLine builds a new
        /// SolidColorBrush only when the control colour changes; empty means no brush is cached.
        /// </summary>
        private string brushColor;

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;
        }

        public void SetParentCanvas(OCanvas newCanvas)
        {
            parentCanvas = newCanvas;
        }

        public void LoadData(OBaseObject data)
        {
            objectData = data;
        }

        public OObjectVisual()
        {
            IsSelected = false;
            this.hasClickedOnce = false;
            this.firstClickTime = 0;

            MouseLeftButtonUp += new MouseButtonEventHandler(MouseLeftButtonUpHandler);

            // Everything DrawObject builds goes inside this ContentControl, so rotation and
            // opacity set on it apply to the whole drawn content.
            mainVisual = new ContentControl();
            this.Content = mainVisual;

            

            brushColor = "";
        }

        /// <summary>
        /// Two releases within doubleClickInterval count as a double-click. For example, a release
        /// at tick 1000 arms the state, and a release at 1400 gives 400 &lt;= 500, so the event is
        /// raised and the state is cleared. If the second release came at 1600 instead, 600 &gt;
        /// 500 and that release becomes the new first click.
        /// </summary>
        private void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (hasClickedOnce)
            {
                int time = Environment.TickCount;
                if (time - firstClickTime <= doubleClickInterval)
                {
                    OnCustomDoubleClick();
                    hasClickedOnce = false;
                    firstClickTime = 0;
                }
                else
                {
                    hasClickedOnce = true;
                    firstClickTime = Environment.TickCount;
                }
            }
            else
            {
                hasClickedOnce = true;
                firstClickTime = Environment.TickCount;
            }
        }

        public virtual void Select()
        {
            IsSelected = true;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            // With no adorner layer above this control, Select only sets the flag.
            if (layer == null)
                return;
            
            adorner = new SelectObjectAdorner(this);
            layer.Add(adorner);
        }

        public virtual void Deselect()
        {
            IsSelected = false;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null && adorner != null)
            {
                layer.Remove(adorner);                
            }

        }

        /// <summary>
        /// Returns the object's centre in canvas coordinates, or a NaN point when the data has no
        /// IMapObject. For example, a model centre of (10, -5) on a 200 x 100 canvas gives (110,
        /// 45).
        /// </summary>
        public Point GetCentre()
        {
            IMapObject mapObj = (IMapObject)objectData.GetObject(typeof(IMapObject));
            if (mapObj == null)
                return new Point(double.NaN, double.NaN);

            Point p = mapObj.GetCentre();
            p.X += parentCanvas.CanvasWidth / 2;
            p.Y += parentCanvas.CanvasHeight / 2;
            
            return p;
        }

        protected virtual void SetVisibility(Visibility visibility)
        {
            MainVisual.Visibility = visibility;
        }

        /// <summary>
        /// Creates, moves or removes the connector line. The line is removed when auto-join is off,
        /// when this is the course's last connectable object, when either endpoint is undefined, or
        /// when one end falls inside the other object.
        /// </summary>
        private void DrawLine()
        {

            IConnectableObject thisConn = (IConnectableObject)ObjectData.GetObject(typeof(IConnectableObject));
            if (thisConn == null)
                return;

            Course course = ObjectData.GetCourse();
            if (course == null)
                return;

            // Objects without IAutoJoin are always joined; objects with it are joined only while
            // AutoJoin is true.
            IAutoJoin autoLine = (IAutoJoin)ObjectData.GetObject(typeof(IAutoJoin));
            if (autoLine != null)
            {
                if (!autoLine.AutoJoin)
                {
                    if (associatedLine != null)
                    {
                        parentCanvas.OObjectContainer.Children.Remove(associatedLine);
                        brushColor = "";
                        associatedLine = null;
                    }
                    return;                       
                }

                
            }

            OBaseObject nextObject = course.GetNextConnectableObject(ObjectData);
            if (nextObject == null)
            {
                // the last object of the course has no line
                if (associatedLine != null)
                {
                    parentCanvas.OObjectContainer.Children.Remove(associatedLine);
                    brushColor = "";
                    associatedLine = null;
                }
                return;
            }

            IConnectableObject nextConn = (IConnectableObject)nextObject.GetObject(typeof(IConnectableObject));
            // If the next object has no IConnectableObject, the existing line is left as it is.
            if (nextConn == null)
                return;

            if (associatedLine == null)
            {
                associatedLine = new Line();
                Panel.SetZIndex(associatedLine, 0);
                parentCanvas.OObjectContainer.Children.Add(associatedLine);
            }


            // Each endpoint is requested relative to the other object's target point.
            Nullable<Point> startPos = thisConn.GetLineStart(nextConn.GetLineEndTarget());
            Nullable<Point> endPos = nextConn.GetLineEnd(thisConn.GetLineStartTarget());

            if (!startPos.HasValue || !endPos.HasValue )
            {
                parentCanvas.OObjectContainer.Children.Remove(associatedLine);
                brushColor = "";
                associatedLine = null;
                return;
            }

            // If the line's end lies inside this object or its start lies inside the next one, the
            // line is removed instead of drawn.
            if (thisConn.ContainsPoint(endPos) || nextConn.ContainsPoint(startPos))
            {
                parentCanvas.OObjectContainer.Children.Remove(associatedLine);
                brushColor = "";
                associatedLine = null;
                return;
            }

            associatedLine.X1 = (startPos.Value.X + parentCanvas.CanvasWidth / 2);
            associatedLine.Y1 = (startPos.Value.Y + parentCanvas.CanvasHeight / 2);

            associatedLine.X2 = (endPos.Value.X + parentCanvas.CanvasWidth / 2);
            associatedLine.Y2 = (endPos.Value.Y + parentCanvas.CanvasHeight / 2);

            // The All view draws every line thin and black and drops the cached colour. Other
            // views take the width and colour from info.Data, and ColorConverter parses the colour
            // string.
            if (info.CourseViewType == CourseViewType.All)
            {
                associatedLine.StrokeThickness = 1;
                associatedLine.Stroke = Brushes.Black;
                brushColor = "";
                
            }
            else
            {
                associatedLine.StrokeThickness = info.Data.LineWidth;

                if (brushColor != info.Data.ControlColour)
                {
                    associatedLine.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.Data.ControlColour));
                    brushColor = info.Data.ControlColour;
                }
            }

            

            // Dashes the leg from a control to the finish when the course uses tapes to the
            // finish. WPF measures dash lengths in multiples of the stroke thickness, so dividing
            // by LineWidth keeps the dashes at 8 and 2 units. For example, a width of 2 gives {4,
            // 1}, which still draws as 8 and 2.
            if (nextObject.GetObject(typeof(OFinish)) != null && ObjectData.GetObject(typeof(OControl)) != null && course.TapesToFinish)
            {
                if (info.CourseViewType == CourseViewType.All)
                {
                    
                    associatedLine.StrokeDashArray = new DoubleCollection(new double[] { 8, 2 });
                }
                else
                {
                    associatedLine.StrokeDashArray = new DoubleCollection(new double[] { 8 / info.Data.LineWidth, 2 / info.Data.LineWidth });
                }
            }
            else
            {
                associatedLine.StrokeDashArray = null;
            }
        }

        /// <summary>
        /// Removes only the connector line from the canvas container; the visual itself is not
        /// removed here.
        /// </summary>
        public virtual void CleanUp()
        {
            if (associatedLine != null)
            {
                parentCanvas.OObjectContainer.Children.Remove(associatedLine);
                brushColor = "";
                associatedLine = null;
            }
        }

        protected virtual void OnCustomDoubleClick()
        {
            if (CustomDoubleClick != null)
                CustomDoubleClick(this);
        }

        /// <summary>
        /// Redraw rebuilds the content before laying out the line, position and rotation. Position
        /// applies rotation, then position, then the line. Rotate only rotates and re-arranges the
        /// adorner. Every update type, known or not, then goes on to the visibility check.
        /// </summary>
        public virtual void UpdateObject(UpdateType updateType)
        {
            if (updateType == UpdateType.Redraw)
            {
                DrawObject();
                DrawLine();
                PositionObject();
                RotateObject();
            }
            else if (updateType == UpdateType.Position)
            {
                RotateObject();
                PositionObject();
                DrawLine();
            }
            else if (updateType == UpdateType.Rotate)
            {
                RotateObject();
                if (adorner != null)                
                    adorner.InvalidateArrange();
            }


            // For a reference object, only the course's first match for its target stays visible,
            // so a target referenced several times is drawn once. Hidden keeps the control's
            // layout space.
            OConnectableObjectRef objectRef = (OConnectableObjectRef)ObjectData.GetObject(typeof(OConnectableObjectRef));
            if (objectRef == null)
                return;

            Course course = objectRef.GetCourse();
            if (course != null)
            {
                if (course.GetFirstMatch(objectRef.TargetObject) != objectRef)
                {
                    SetVisibility(Visibility.Hidden);
                }
                else
                {
                    SetVisibility(Visibility.Visible);
                }
            }

        }



        protected virtual void PositionObject()
        {
            IMapObject mapObj = (IMapObject)objectData.GetObject(typeof(IMapObject));
            if (mapObj == null)
                return;

            // Places the control's top-left corner at the map X and Y, shifted by half the canvas
            // size.
            Canvas.SetLeft(this, mapObj.X + parentCanvas.CanvasWidth / 2);
            Canvas.SetTop(this, mapObj.Y + parentCanvas.CanvasHeight / 2);

        }

       

        /// <summary>
        /// An explicit IRotatableObject rotation wins. Failing that, IAutoRotate points at the
        /// centre of the next connectable object in the course. Otherwise the rotation is 0.
        /// </summary>
        protected double GetRotation()
        {
            IRotatableObject rotateObj = (IRotatableObject)objectData.GetObject(typeof(IRotatableObject));
            if (rotateObj != null)            
                return rotateObj.Rotation;


            IAutoRotate autoRotate = (IAutoRotate)objectData.GetObject(typeof(IAutoRotate));
            if (autoRotate != null)
            {
                Course course = objectData.GetCourse();
                if (course != null)
                {
                    OBaseObject nextObject = course.GetNextConnectableObject(objectData);
                    if (nextObject != null)
                    {
                        IConnectableObject nextConn = (IConnectableObject)nextObject.GetObject(typeof(IConnectableObject));
                        if (nextConn != null)
                        {
                            return autoRotate.GetRotation(nextConn.GetCentre());
                        }
                    }
                }
            }

            return 0;
        }

        protected virtual void RotateObject()
        {
            double rotation = GetRotation();

            // A zero rotation clears the transform rather than setting an identity rotation.
            if (rotation == 0)
            {
                MainVisual.RenderTransform = null;
                return;
            }

            MainVisual.RenderTransform = new RotateTransform(rotation);
        }

        /// <summary>
        /// Builds a new Grid on every call and replaces MainVisual's content with it. The normal
        /// visual goes in first, and the outline is added on top only in the All view and only for
        /// objects that belong to a course.
        /// </summary>
        protected virtual void DrawObject()
        {
            IGetVisual getVisual = (IGetVisual)objectData.GetObject(typeof(IGetVisual));
            if (getVisual == null)
                return;

            outlineVisual = null;
            normalVisual = null;

            Grid gridContainer = new Grid();
            
            FrameworkElement nVisual = getVisual.GetVisual(info.CourseViewType);
            if (nVisual != null)
            {
                normalVisual = nVisual;
                gridContainer.Children.Add(nVisual);
            }



            if (info.CourseViewType == CourseViewType.All
                && ObjectData.GetCourse() != null)
            {
                FrameworkElement oVisual = getVisual.GetOutlineVisual();
                if (oVisual != null)
                {
                    outlineVisual = oVisual;
                    gridContainer.Children.Add(oVisual);
                }

            }

            IOpacityObject opacityObj = (IOpacityObject)objectData.GetObject(typeof(IOpacityObject));
            if (opacityObj != null)
            {
                // Opacity is a percentage. It is assigned only when the object is not fully opaque
                // or when MainVisual was changed before, so 50 gives 0.5 and a later 100 sets it
                // back to 1.
                if (opacityObj.Opacity != 100 || MainVisual.Opacity != 1)
                {
                    MainVisual.Opacity = opacityObj.Opacity / 100.0;
                }
            }

            MainVisual.Content = gridContainer;
        }

        /// <summary>
        /// Falls back to the control's render size when there is no IGetVisual; otherwise the
        /// rotation is passed on as a transform, or as null when it is zero.
        /// </summary>
        public virtual Rect GetVisualBounds()
        {
            IGetVisual getVisual = (IGetVisual)objectData.GetObject(typeof(IGetVisual));
            if (getVisual == null)
                return new Rect(this.RenderSize);


            double rotation = GetRotation();

            if (rotation == 0)
                return getVisual.GetVisualBounds(null);

            return getVisual.GetVisualBounds(new RotateTransform(rotation));

        }

        


    }
}
