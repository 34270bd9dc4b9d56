using System;
using System.Windows;
using System.Windows.Controls;

namespace OPlanner
{
	// The tools of the map canvas: select, create an object, or edit the points of a drawing
	public partial class ToolsPanel : UserControl
	{
		private OCurrentInfo info;
		private bool updating;

		public ToolsPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Until this is called, selections in the box are ignored because info is null. Each call
		/// subscribes the handlers again.
		/// </summary>
		public void SetInfo(OCurrentInfo newInfo)
		{
			info = newInfo;
			info.DataLoaded += DataLoadedHandler;
			info.CourseSelected += CourseSelectedHandler;
			UpdateCourseTools();
		}

		#region Event handlers

		private void DataLoadedHandler()
		{
			// a new file starts with the Select tool, an undone step keeps its tool
			string tool = info.SelectedTool.ToString();
			// A Create tool is listed under its create mode name, not under Create.
			if (info.SelectedTool == ToolType.Create)
				tool = info.CreateMode.ToString();

			// Keeps toolBox_SelectionChanged from writing back to info while the box is only being
			// synced to it.
			updating = true;
			for (int i = 0; i < toolBox.Items.Count; i++)
			{
				if (((TextValueComboBoxItem)toolBox.Items[i]).Value == tool)
					toolBox.SelectedIndex = i;
			}
			updating = false;

			UpdateCourseTools();
		}

		private void CourseSelectedHandler(object sender)
		{
			UpdateCourseTools();
		}

		#endregion

		// Lines and invisible points belong to a course: they are offered only while a course is selected
		private void UpdateCourseTools()
		{
			bool courseSelected = info.SelectedCourse != null;
			invisiblePointItem.IsEnabled = courseSelected;
			lineItem.IsEnabled = courseSelected;

			if (!courseSelected && info.SelectedTool == ToolType.Create
				&& (info.CreateMode == CreateMode.OInvisiblePoint || info.CreateMode == CreateMode.OLine))
			{
				// back to Select, through toolBox_SelectionChanged
				toolBox.SelectedIndex = 0;
			}
		}

		// Drawings are drawn freehand or point by point
		private static bool IsDrawing(CreateMode mode)
		{
			return mode == CreateMode.OLine || mode == CreateMode.OTapedRoute || mode == CreateMode.OUncrossableBoundary
				|| mode == CreateMode.OOOBArea || mode == CreateMode.OAreaBlock;
		}

		// Sets how a drawing is drawn and tells the canvas the tool
		private void SelectDrawingMode()
		{
			// A mode that is not a drawing always gets DrawingMode.None, so a freehand choice
			// never stays on it.
			info.DrawingMode = DrawingMode.None;
			if (IsDrawing(info.CreateMode))
			{
				if (freehandButton.IsChecked == true)
					info.DrawingMode = DrawingMode.Freehand;
				else
					info.DrawingMode = DrawingMode.PointByPoint;
			}

			info.InvokeToolSelected(this);
		}

		private void toolBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TextValueComboBoxItem item = toolBox.SelectedItem as TextValueComboBoxItem;
			if (updating || info == null || item == null)
				return;

			CreateMode mode;
			// Item values name either a create mode or a tool; a name that is neither makes
			// Enum.Parse throw.
			if (Enum.TryParse(item.Value, out mode))
			{
				info.SelectedTool = ToolType.Create;
				info.CreateMode = mode;
			}
			else
			{
				info.SelectedTool = (ToolType)Enum.Parse(typeof(ToolType), item.Value);
				info.CreateMode = CreateMode.None;
			}

			SelectDrawingMode();
		}

		private void drawingModeButton_Click(object sender, RoutedEventArgs e)
		{
			// The freehand and point-by-point buttons only matter while a drawing tool is
			// selected.
			if (info != null && IsDrawing(info.CreateMode))
				SelectDrawingMode();
		}
	}
}
