using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace OPlanner {
    /// <summary>
    /// Visual for a control plus a separate number text. The text's centre sits at the control
    /// centre plus a per-course offset and can be dragged when the offset is manual.
    /// </summary>
    public class OControlVisual : OObjectVisual {
        private bool isNumberDragging;
        private bool hasNumberMoved;
        private Point dragNumberStart;
        private OControlTextVisual numberText;

        public OControlVisual() {
            isNumberDragging = false;
            hasNumberMoved = false;
        }

        public override void Select() {
            base.Select();

            // The number is selected only when this is the single selected object.
            if (numberText != null && info.SelectedObjects.Count == 1) {
                numberText.Select();
            }
        }

        public override void Deselect() {
            base.Deselect();
            if (numberText != null) {
                numberText.Deselect();
            }
        }

        protected override void PositionObject() {
            base.PositionObject();

            OCourseControl control = (OCourseControl)ObjectData.GetObject(typeof(OCourseControl));
            if (control == null) return;

            // numberText stays null until DrawObject creates it, so positioning before the first
            // draw is skipped.
            if (numberText == null) return;

            Point offset = control.GetNumberOffset();
            Point center = GetCentre();
            Size numberTextSize = numberText.GetSize();
            // The offset locates the text's centre, hence half the width and height are
            // subtracted.
            Canvas.SetLeft(numberText, center.X + offset.X - numberTextSize.Width / 2);
            Canvas.SetTop(numberText, center.Y + offset.Y - numberTextSize.Height / 2);
        }

        protected override void DrawObject() {
            base.DrawObject();

            if (info.CourseViewType == CourseViewType.Preview) {
                return;
            }

            //Get the course and return if its not one
            OCourseControl control = (OCourseControl)ObjectData.GetObject(typeof(OCourseControl));
            if (control == null) return;

            //Draw the number if it isnt already created
            if (numberText == null) {
                numberText = new OControlTextVisual();
                numberText.MouseLeftButtonDown += new MouseButtonEventHandler(NumberMouseDown);
                numberText.MouseLeftButtonUp += new MouseButtonEventHandler(NumberMouseUp);
                numberText.MouseMove += new MouseEventHandler(NumberMouseMove);
                numberText.LostMouseCapture += new MouseEventHandler(NumberLostMouseCapture);

                //Set the z depth of the text to the same as the object it represents
                IMapObject depthObj = (IMapObject)ObjectData.GetObject(typeof(IMapObject));
                if(depthObj != null) {
                    Panel.SetZIndex(numberText, depthObj.Depth);
                }

                parentCanvas.AddOObjectVisual(numberText);
            }

            //Update the text of the number
            RedrawNumberText();
        }

        private void RedrawNumberText() {
            OCourseControl control = (OCourseControl)ObjectData.GetObject(typeof(OCourseControl));
            if (control == null) return;

            //Get the text from the control and see if its blank
            string text = control.GetNumberText();
            // Removing the empty text here lets the next DrawObject build it again with fresh
            // handlers.
            if (text == null || text == "") {
                //Clear the text because there is nothing to show here
                ClearText();
                return;
            }

            //The text will use the same colour as the control.
            numberText.SetFontColour(
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.Data.ControlColour)));

            //Check if either start of finish then the text is smaller
            double fontSize = 0;
            // Without a course the number uses 70% of NumberSize, e.g. 10 becomes 7.
            if (control.GetCourse() == null) {
                fontSize = info.Data.NumberSize * 0.7;
            }
            else {
                fontSize = info.Data.NumberSize;
            }

            //Set the fonte size
            numberText.SetFontSize(fontSize);

            //Set the actual text
            numberText.Text = text;

            //Select the text if it should be
            if (IsSelected) {
                numberText.Select();
            }
            
            IOpacityObject opacityObject = (IOpacityObject)ObjectData.GetObject(typeof(IOpacityObject));
            if (opacityObject != null) {
                //Only draw opacity because its drawing is expensive
                if (opacityObject.Opacity != 100 || numberText.Opacity != 1) {
                    // (opacity val - 0 to 100) -> (opacitiy draw - 0 to 1)
                    numberText.Opacity = opacityObject.Opacity / 100.0;
                }
            }
        }

        private void ClearText() {
            if (numberText != null) {
                parentCanvas.RemoveOObjectVisual(numberText);
                numberText = null;
            }
        }

        public override void CleanUp() {
            base.CleanUp();

            ClearText();
        }

        /// <summary>
        /// The drag is committed when capture is lost. NumberMouseUp causes this by releasing
        /// capture, and any other capture loss commits the drag the same way.
        /// </summary>
        private void NumberLostMouseCapture(object sender, MouseEventArgs e) {
            OCourseControl control = (OCourseControl)ObjectData.GetObject(typeof(OCourseControl));
            if (control == null) return;

            OControlTextVisual numberTextVisual = (OControlTextVisual)sender;

            //Check that the object was being dragged
            if (isNumberDragging) {

                //Check that the mouse moved
                if (hasNumberMoved) {

                    //Save the current position
                    Point pos = Mouse.GetPosition(parentCanvas);
                    //Restrict pos to the canvas
                    if (pos.X < 0) {
                        pos.X = 0;
                    }

                    if (pos.Y < 0) {
                        pos.Y = 0;
                    }

                    if (pos.X > parentCanvas.CanvasWidth) {
                        pos.X = parentCanvas.CanvasWidth;
                    }

                    if (pos.Y > parentCanvas.CanvasHeight) {
                        pos.Y = parentCanvas.CanvasHeight;
                    }

                    Point center = GetCentre();

                    //Set offset for the current course
                    control.NumberXOffset = pos.X - dragNumberStart.X - center.X;
                    control.NumberYOffset = pos.Y - dragNumberStart.Y - center.Y;

                    //These offsets are not shared between courses so just
                    //send a datachanged event instead of dataadded
                    info.InvokeDataChanged(parentCanvas, "Move Number");

                    //Update the object so that it updates other canvases
                    info.InvokeObjectsUpdated(parentCanvas, UpdateType.Redraw,
                        new List<OBaseObject>(new OBaseObject[] { ObjectData }), true);

                    //Reset boolean variables
                    hasNumberMoved = false;
                }

                // Cleared even when nothing moved, so a plain click leaves no drag state behind.
                isNumberDragging = false;

                //The cursor has to be manually updated because the
                //number visual does not get the mousemove event even
                //when moving mouse again because the control captured the mouse
                parentCanvas.UpdateCursor();
            }
        }

        private void NumberMouseDown(object sender, MouseButtonEventArgs e) {
            OCourseControl control = (OCourseControl)ObjectData.GetObject(typeof(OCourseControl));
            if (control == null) return;

            // Only numbers with a manual offset can be dragged.
            if (control.NumberOffsetType != AutoManual.Manual) {
                return;
            }

            OControlTextVisual numberTextVisual = (OControlTextVisual)sender;

            //Only a selected number can be dragged
            if (!numberTextVisual.IsSelected) {
                return;
            }

            //Save the mouses position relative to itself
            Point pos = Mouse.GetPosition(parentCanvas);
            Size numberTextSize = numberTextVisual.GetSize();
            // Stores the cursor's position relative to the text centre, so the text does not jump
            // to the cursor when the drag starts.
            dragNumberStart = new Point(
                pos.X - Canvas.GetLeft(numberTextVisual) - numberTextSize.Width / 2,
                pos.Y - Canvas.GetTop(numberTextVisual) - numberTextSize.Height / 2);

            //Set the object to drag
            isNumberDragging = true;

            //Make the object capture the mouse
            //so that it receives mousemove events even when
            //the mouse is outside the bounds of the control
            Mouse.Capture(numberTextVisual);

            
            parentCanvas.SetArrowCursor();
        }

        private void NumberMouseMove(object sender, MouseEventArgs e) {
            OCourseControl control = (OCourseControl)ObjectData.GetObject(typeof(OCourseControl));
            if (control == null) return;

            OControlTextVisual numberTextVisual = (OControlTextVisual)sender;

            //Check that the object was being dragged
            if (isNumberDragging) {

                //Restrict the drag to the bounds of the canvas
                Point pos = Mouse.GetPosition(parentCanvas);
                if (pos.X < 0) {
                    pos.X = 0;
                }

                if (pos.Y < 0) {
                    pos.Y = 0;
                }

                if (pos.X > parentCanvas.CanvasWidth) {
                    pos.X = parentCanvas.CanvasWidth;
                }

                if (pos.Y > parentCanvas.CanvasHeight) {
                    pos.Y = parentCanvas.CanvasHeight;
                }

                //Calculate the (relative to the canvas) location of the mouse 
                //minus the drag start which is relative to the button
                double left = Canvas.GetLeft(numberTextVisual);
                double top = Canvas.GetTop(numberTextVisual);

                //Check that the mouse has moved by a different amount than 
                //the original drag start, so no permanent change is made if the user
                //just clicks
                if (!hasNumberMoved) {
                    Size numberTextSize = numberTextVisual.GetSize();
                    // Any exact difference counts as movement. DataChanging is raised once per
                    // drag, before the first offset change, so a plain click changes nothing.
                    if (pos.X - left - numberTextSize.Width / 2 != dragNumberStart.X || pos.Y - top - numberTextSize.Height / 2 != dragNumberStart.Y) {
                        info.InvokeDataChanging(parentCanvas, "Move Number");
                        hasNumberMoved = true;
                    }
                }

                if (hasNumberMoved) {
                    Point center = GetCentre();

                    //Set offset for the current course
                    control.NumberXOffset = pos.X - dragNumberStart.X - center.X;
                    control.NumberYOffset = pos.Y - dragNumberStart.Y - center.Y;

                    // Only this visual is redrawn while dragging. Other canvases are updated when
                    // capture is lost.
                    UpdateObject(UpdateType.Redraw);
                }
            }
        }

        private void NumberMouseUp(object sender, MouseButtonEventArgs e) {
            if (isNumberDragging) {
                // Releasing capture raises LostMouseCapture, where the drag is finished.
                Mouse.Capture(null);
            }
        }
    }
}
