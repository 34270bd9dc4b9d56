/*
 * Lays copies of a Drawing on a grid inside a geometry. OnRender clips to Data and finds the area
 * to cover in FillTransform's pattern space. It then derives the horizontal and vertical pitch
 * from the drawing's size and SpacingMode and walks the grid row by row. Rows can be shifted for a
 * honeycomb layout, and tiles whose mapped box misses the shape's bounds are skipped. Only the
 * Data setter requests a re-render, because the properties are registered without metadata.
 * SpacingMode is also read by HatchedArea.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;


namespace OcdToXamlConverter
{
    /// <summary>
    /// Defines constant forms of hatching, tiling and offsetting.
    /// </summary>
    public enum SpacingMode
    {
        /// <summary>
        /// The pitch is the element's size plus the spacing, so the spacing acts as a gap that may
        /// be negative.
        /// </summary>
        Relative = 0,
        /// <summary>
        /// The spacing itself is the pitch, but only when positive; otherwise the Relative rule
        /// applies.
        /// </summary>
        Absolute = 1
    }

    //======================================================================
    //	Class:		TiledArea
    //	Descr.:		The class is a container of a drawing that is repeated
    //              in defined intervals inside another geometry shape.
    //              Unfortunately, the WPF does not support saving bindings 
    //              to XAML in the XamlWriter class, so I cannot use the
    //              TileBrush for this task.
    //----------------------------------------------------------------------
	public class TiledArea : Control
	{
		//..................................................................
		// Property definitions
        //..................................................................
        #region Property_definitions

		public static DependencyProperty DataProperty;
		public static DependencyProperty HorizontalSpacingProperty;
		public static DependencyProperty VerticalSpacingProperty;
		public static DependencyProperty TargetDrawingProperty;
        public static DependencyProperty FillTransformProperty;
        public static DependencyProperty SpacingModeProperty;
        public static DependencyProperty TileModeProperty;
        public static DependencyProperty OffsetModeProperty;
        
        /// <summary>
        /// Unset properties take their type defaults: spacings 0, null drawing and transform,
        /// Relative spacing, Normal tiling and Predictable offset.
        /// </summary>
        static TiledArea()
        {
            DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(TiledArea));
            HorizontalSpacingProperty = DependencyProperty.Register("HorizontalSpacing", typeof(double), typeof(TiledArea));
            VerticalSpacingProperty = DependencyProperty.Register("VerticalSpacing", typeof(double), typeof(TiledArea));
            TargetDrawingProperty = DependencyProperty.Register("TargetDrawing", typeof(Drawing), typeof(TiledArea));
            FillTransformProperty = DependencyProperty.Register("FillTransform", typeof(Transform), typeof(TiledArea));
            SpacingModeProperty = DependencyProperty.Register("SpacingMode", typeof(SpacingMode), typeof(TiledArea));
            TileModeProperty = DependencyProperty.Register("TileMode", typeof(CustomTileMode), typeof(TiledArea));
            OffsetModeProperty = DependencyProperty.Register("OffsetMode", typeof(CustomOffsetMode), typeof(TiledArea));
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

        public double HorizontalSpacing
        {
            get
            {
                return (double)GetValue(HorizontalSpacingProperty);
            }
            set
            {
                SetValue(HorizontalSpacingProperty, value);
            }
        }

        public double VerticalSpacing
        {
            get
            {
                return (double)GetValue(VerticalSpacingProperty);
            }
            set
            {
                SetValue(VerticalSpacingProperty, value);
            }
        }

        public Drawing TargetDrawing
        {
            get
            {
                return (Drawing)GetValue(TargetDrawingProperty);
            }
            set
            {
                SetValue(TargetDrawingProperty, value);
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

        public CustomTileMode TileMode
        {
            get
            {
                return (CustomTileMode)GetValue(TileModeProperty);
            }
            set
            {
                SetValue(TileModeProperty, value);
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
			if (TargetDrawing == null || Data == null)
				return;

			// Clip output
            drawingContext.PushClip(this.Data);

			// Determine the bounds of the data
			Rect bounds = this.Data.Bounds;

            // Calculate the bounding rectangle dimensions adjusted to include
            // the fill pattern transformation
            Rect adjBounds = bounds;
            GeneralTransform inverseFT;
            if (this.FillTransform != null)
            {
                inverseFT = this.FillTransform.Inverse;
                if (inverseFT != null)
                {
                    // For an invertible Transform, the shape itself is mapped and its own bounds
                    // are taken, which is tighter than mapping the bounding box; for example, a
                    // rotated box's box is larger than the rotated shape's box. Other general
                    // transforms only map the box.
                    if (inverseFT is Transform)
                    {
                        GeometryGroup tempG = new GeometryGroup();
                        tempG.Children.Add(this.Data.Clone());
                        tempG.Transform = (Transform)inverseFT;
                        adjBounds = tempG.Bounds;
                    }
                    else
                    {
                        adjBounds = inverseFT.TransformBounds(bounds);
                    }
                }
            }

            // The drawing's own bounds set the tile size and, through xCorr and yCorr, where its
            // content starts.
            Rect drawingBounds = this.TargetDrawing.Bounds;

            // Calculate the total spacing taking into account the effect of the spacing mode
            double wSpacing;
            if (SpacingMode == SpacingMode.Absolute && HorizontalSpacing > 0.0)
            {
                wSpacing = HorizontalSpacing;
            }
            else
            {
                // Relative pitch is tile size plus spacing; a spacing that cancels the size, such
                // as width 10 with spacing -12, falls back to 10, so tiles abut.
                wSpacing = drawingBounds.Width + HorizontalSpacing;
                if (wSpacing <= 0.0)
                    wSpacing = drawingBounds.Width;
            }
            double hSpacing;
            if (SpacingMode == SpacingMode.Absolute && VerticalSpacing > 0.0)
            {
                hSpacing = VerticalSpacing;
            }
            else
            {
                hSpacing = drawingBounds.Height + VerticalSpacing;
                if (hSpacing <= 0.0)
                    hSpacing = drawingBounds.Height;
            }

            // A tile with no positive size would leave the loops stepping by zero or less, so the
            // already-pushed clip is popped and nothing is drawn.
            if (wSpacing <= 0.0 || hSpacing <= 0.0)
            {
                drawingContext.Pop();
                return;
            }

            // Apply the fill transformation
            if (this.FillTransform != null)
            {
                // Pushed after the clip, so the clip stays in element coordinates while tiles are
                // placed in pattern coordinates.
                drawingContext.PushTransform(this.FillTransform);
            }

            // Determine the correction due to the content origin position
            double xCorr = -drawingBounds.Left;
            // Shifts each tile so the drawing's top-left lands on the grid point: a drawing whose
            // Left is -3 gets xCorr 3.
            double yCorr = -drawingBounds.Top;

            // Determine the offsett correction if the predictable mode is switched on
            double xOffCorr = 0.0;
            double yOffCorr = 0.0;
            // Floor puts the first column at the largest multiple of the pitch not right of Left,
            // fixing a global grid: Left 25 and pitch 10 give 2, so xOffCorr is -5 and the column
            // is at 20; Left -25 gives -3 and a column at -30.
            if (OffsetMode == CustomOffsetMode.Predictable)
            {
                int iDistance = (int)Math.Floor(adjBounds.Left / wSpacing);
                xOffCorr = wSpacing * iDistance - adjBounds.Left;
                iDistance = (int)Math.Floor(adjBounds.Top / hSpacing);
                yOffCorr = hSpacing * iDistance - adjBounds.Top;
            }

            // Fill the given bounds area with target drawing
            // Shapes
            double y;
            int iRow = 0;
            for (y = adjBounds.Top + yOffCorr; y <= adjBounds.Bottom; y += hSpacing)
            {
                double rowCorr = 0.0;
                // iRow alternates 0 and 1, so in honeycomb mode every second row starts half a
                // pitch further left: with pitch 10 and start 20, those rows begin at 15.
                if (iRow == 1 && TileMode == CustomTileMode.Honeycomb)
                {
                    rowCorr = -wSpacing / 2.0;
                }
                double x;
                for (x = adjBounds.Left + rowCorr + xOffCorr; x <= adjBounds.Right; x += wSpacing)
                {
                    Rect rect = new Rect(x + xCorr, y + yCorr, drawingBounds.Width, drawingBounds.Height);
                    if (this.FillTransform != null)
                    {
                        // The tile box is mapped back to element space so it can be compared with
                        // the untransformed shape bounds.
                        rect = this.FillTransform.TransformBounds(rect);
                    }
                    Rect intersection = Rect.Intersect(rect, bounds);

                    // Tiles whose box does not meet the shape's bounding box are skipped, since
                    // the clip would hide them anyway.
                    if (!(intersection == Rect.Empty))
                    {
                        TranslateTransform translate = new TranslateTransform(x + xCorr, y + yCorr);
                        // The translation is pushed inside the fill transform, so it moves the
                        // tile in pattern space; popping it at once keeps the stack balanced for
                        // the next tile.
                        drawingContext.PushTransform(translate);

                        drawingContext.DrawDrawing(this.TargetDrawing);
                        drawingContext.Pop();
                    }
                }
                iRow += 1;
                if (iRow >= 2)
                {
                    iRow = 0;
                }
            }
            if (this.FillTransform != null)
            {
                // Pops in reverse push order: the fill transform first, then the clip.
                drawingContext.Pop();
            }

			drawingContext.Pop();
		}
	}
}
