/*
 * Fills a geometry with parallel hatch lines. OnRender clips to Data and finds the area to cover
 * in the pattern space of FillTransform. It then derives the line pitch from SpacingMode and draws
 * vertical lines across that area, so any rotation or skew of the hatching comes only from
 * FillTransform. The dependency properties are registered without metadata, so only the Data
 * setter requests a re-render. Clip and transform are pushed and popped in matching order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OcdToXamlConverter
{
    //======================================================================
    //	Class:		HatchedArea
    //	Descr.:		The class is a container of a vector hatching pattern 
    //              that is filled into another geometry shape.
    //              Unfortunately, the WPF does not support saving bindings 
    //              to XAML in the XamlWriter class, so I cannot use the
    //              DrawingBrush for the hatching.
    //----------------------------------------------------------------------
    public class HatchedArea : Control
    {
        //..................................................................
        // Property definitions
        //..................................................................
        #region Property_definitions

        public static DependencyProperty DataProperty;
        public static DependencyProperty HatchLineWidthProperty;
        public static DependencyProperty HatchLineSpacingProperty;
        public static DependencyProperty HatchColorProperty;
        public static DependencyProperty FillTransformProperty;
        public static DependencyProperty SpacingModeProperty;
        public static DependencyProperty OffsetModeProperty;

        static HatchedArea()
        {
            DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(HatchedArea));
            // With no registered default, the width starts at 0, so OnRender draws nothing until a
            // positive HatchLineWidth is set.
            HatchLineWidthProperty = DependencyProperty.Register("HatchLineWidth", typeof(double), typeof(HatchedArea));
            HatchLineSpacingProperty = DependencyProperty.Register("HatchLineSpacing", typeof(double), typeof(HatchedArea));
            HatchColorProperty = DependencyProperty.Register("HatchColor", typeof(System.Windows.Media.Color), typeof(HatchedArea));
            FillTransformProperty = DependencyProperty.Register("FillTransform", typeof(Transform), typeof(HatchedArea));
            // Unset enum properties take their zero members: Relative spacing and Predictable
            // offset.
            SpacingModeProperty = DependencyProperty.Register("SpacingMode", typeof(SpacingMode), typeof(HatchedArea));
            OffsetModeProperty = DependencyProperty.Register("OffsetMode", typeof(CustomOffsetMode), typeof(HatchedArea));
        }

        public Geometry Data
        {
            get
            {
                return (Geometry)GetValue(DataProperty);
            }
            set
            {
                if (this.Data != value)
                {
                    this.InvalidateVisual();
                }
                SetValue(DataProperty, value);
            }
        }

        public double HatchLineWidth
        {
            get
            {
                return (double)GetValue(HatchLineWidthProperty);
            }
            set
            {
                SetValue(HatchLineWidthProperty, value);
            }
        }

        public double HatchLineSpacing
        {
            get
            {
                return (double)GetValue(HatchLineSpacingProperty);
            }
            set
            {
                SetValue(HatchLineSpacingProperty, value);
            }
        }

        public System.Windows.Media.Color HatchColor
        {
            get
            {
                return (System.Windows.Media.Color)GetValue(HatchColorProperty);
            }
            set
            {
                SetValue(HatchColorProperty, value);
            }
        }

        public Transform FillTransform
        {
            get
            {
                return (Transform)GetValue(FillTransformProperty);
            }
            set
            {
                SetValue(FillTransformProperty, value);
            }
        }

        public SpacingMode SpacingMode
        {
            get
            {
                return (SpacingMode)GetValue(SpacingModeProperty);
            }
            set
            {
                SetValue(SpacingModeProperty, value);
            }
        }

        public CustomOffsetMode OffsetMode
        {
            get
            {
                return (CustomOffsetMode)GetValue(OffsetModeProperty);
            }
            set
            {
                SetValue(OffsetModeProperty, value);
            }
        }

        #endregion

        //..................................................................
        // Method overrides
        //..................................................................
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Returns before anything is pushed, so this path owes no Pop.
            if (this.HatchLineWidth <= 0.0 || this.Data == null) 
                return;

            // Clip output
            drawingContext.PushClip(this.Data);

            // Determine the bounds of the data
            Rect bounds = this.Data.Bounds;
            // adjBounds is the shape's bounding box in pattern space: lines are laid out before
            // FillTransform maps them, so the inverse shows where lines must go to cover the shape
            // after the transform; a non-invertible transform leaves the box unchanged.
            Rect adjBounds = bounds;
            if (this.FillTransform != null)
            {
                if (this.FillTransform.Inverse != null)
                {
                    adjBounds = this.FillTransform.Inverse.TransformBounds(bounds);
                }
            }

            // Calculate the total spacing
            double spacing;
            // In Absolute mode HatchLineSpacing is the centre-to-centre pitch; otherwise it is the
            // gap between strokes, e.g. width 0.5 and spacing 1.5 give a pitch of 2. A zero or
            // negative spacing in Absolute mode falls through to the relative rule.
            if (SpacingMode == SpacingMode.Absolute && HatchLineSpacing > 0.0)
            {
                spacing = HatchLineSpacing;
            }
            else
            {
                spacing = this.HatchLineWidth + this.HatchLineSpacing;
                if (spacing <= 0.0)
                    return;
            }

            // Apply the fill transformation
            if (this.FillTransform != null)
            {
                // Pushed after the clip, so the clip stays in element coordinates while the lines
                // are drawn in pattern coordinates.
                drawingContext.PushTransform(this.FillTransform);
            }

            Pen hatchPen = new Pen(new SolidColorBrush(this.HatchColor), this.HatchLineWidth);

            // Special calculations in the predictable offset style
            double xOffCorr = 0.0;
            if (OffsetMode == CustomOffsetMode.Predictable)
            {
                // Snaps the first line to a whole multiple of the pitch, so neighbouring areas
                // with the same pattern share line positions: Left 7.4 and pitch 2 give 3.7,
                // rounded to 4, so xOffCorr is 0.6 and the first line sits at 8.
                int iDistance = (int)Math.Round(adjBounds.Left / spacing);
                xOffCorr = spacing * iDistance - adjBounds.Left;
            }

            // Draw lines
            double x;
            // The half-width allowance keeps a line whose stroke still reaches the right edge:
            // with start 8, Right 12, pitch 2 and width 0.5, lines fall at 8, 10 and 12, and 14
            // exceeds 12.25.
            for (x = adjBounds.Left + xOffCorr; x <= adjBounds.Right + this.HatchLineWidth / 2; x += spacing)
            {
                drawingContext.DrawLine(hatchPen, new Point(x, adjBounds.Top), new Point(x, adjBounds.Bottom));
            }
            // Pops in reverse push order: the fill transform first, then the clip.
            if (this.FillTransform != null)
            {
                drawingContext.Pop();
            }

            drawingContext.Pop();
        }

    }
}
