/*
 * Shows one text block whose text, font size and colour are set by callers, and marks selection by
 * putting a SelectObjectAdorner on the control's adorner layer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace OPlanner
{
	//this is for text that adapts to the current map size
	//only used to show current explanation text
	public partial class OControlTextVisual : UserControl
	{
		public bool IsSelected;

		SelectObjectAdorner adorner;

		public OControlTextVisual()
		{
			InitializeComponent();
		}

		public void Select()
		{
			// Deselect runs first so any adorner from an earlier Select is removed before a new
			// one is added; with no adorner layer the flag is still set but nothing is drawn.
			Deselect();
			IsSelected = true;

			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
			if (layer == null)
				return;

			adorner = new SelectObjectAdorner(this);
			layer.Add(adorner);
		}

		public void Deselect()
		{
			IsSelected = false;

			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
			if (layer == null)
				return;

			if (adorner != null)
				layer.Remove(adorner);
		}

		public string Text { get { return mainText.Text; } set { mainText.Text = value; } }

		public Size GetSize()
		{
			// Measuring with no size limit makes DesiredSize the natural size of the text at its
			// current font size.
			Measure(new Size(double.PositiveInfinity,double.PositiveInfinity));
			return DesiredSize;
		}

		public void SetFontSize(double size)
		{
			mainText.FontSize = size;
		}

		public void SetFontColour(Brush newBrush)
		{
			mainText.Foreground = newBrush;
		}
	}
}
