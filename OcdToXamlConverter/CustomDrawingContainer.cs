/*
 * A WPF control that shows a single Drawing: the CLR setter asks for a re-render when a different
 * value is assigned, and OnRender draws that drawing at its own coordinates, with no scaling or
 * fitting to the control's size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OcdToXamlConverter
{
    //======================================================================
    //	Class:		CustomDrawingContainer
    //	Descr.:		The class is a simple container of a WPF drawing to
    //              be displayed.
    //----------------------------------------------------------------------
    public class CustomDrawingContainer : Control
    {
        //..................................................................
        // Property definitions
        //..................................................................
        #region Property_definitions

        public static DependencyProperty DrawingProperty;

        static CustomDrawingContainer()
        {
            // No metadata is registered, so the property does not request a re-render by itself;
            // only assignments through the CLR setter below call InvalidateVisual.
            DrawingProperty = DependencyProperty.Register("Drawing", typeof(Drawing), typeof(CustomDrawingContainer));
        }

        public Drawing Drawing
        {
            get
            {
                return (Drawing)GetValue(DrawingProperty);
            }
            set
            {
                if (Drawing != value)
                {
                    // Rendering is deferred to the next layout pass, so invalidating before
                    // SetValue still renders the new value.
                    this.InvalidateVisual();
                }
                SetValue(DrawingProperty, value);
            }
        }

        #endregion

        //..................................................................
        // Method overrides
        //..................................................................
        protected override void OnRender(DrawingContext drawingContext)
        {
            // A null drawing leaves the control blank instead of failing in DrawDrawing.
            if (this.Drawing != null)
            {
                drawingContext.DrawDrawing(this.Drawing);
            }
        }
    }
}
