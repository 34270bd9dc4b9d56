using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OPlanner
{
	// The courses: choose, create, delete and edit one, the view of the map, and the objects of the chosen course
	public partial class CoursesPanel : UserControl
	{
		/// <summary>
		/// Null until SetInfo; the handlers that the XAML wires up check for this.
		/// </summary>
		private OCurrentInfo info;
		/// <summary>
		/// Set while the course box is rebuilt, so the selections the rebuild makes do not reach
		/// info.SelectedCourse.
		/// </summary>
		private bool updating;
		/// <summary>
		/// Set while the lists are filled or unselected from code, so courseList_SelectionChanged
		/// does not send that selection back to info.
		/// </summary>
		private bool updatingSelection;

		public CoursesPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each call adds the handlers again; nothing here removes them.
		/// </summary>
		public void SetInfo(OCurrentInfo newInfo)
		{
			info = newInfo;
			info.DataLoaded += DataLoadedHandler;
			info.CourseCreated += CoursesChangedHandler;
			info.CourseDeleted += CoursesChangedHandler;
			info.ObjectsCreated += ObjectsChangedHandler;
			info.ObjectsDeleted += ObjectsChangedHandler;
			info.ObjectsUpdated += ObjectsUpdatedHandler;
			info.ObjectsSelected += ObjectsSelectedHandler;
			info.ObjectsDeselected += ObjectsSelectedHandler;
		}

		#region Event handlers

		private void DataLoadedHandler()
		{
			RefreshCourses();
		}

		private void CoursesChangedHandler(object sender)
		{
			RefreshCourses();
		}

		private void ObjectsChangedHandler(object sender)
		{
			RefreshLists();
		}

		private void ObjectsUpdatedHandler(object sender, UpdateType updateType, List<OBaseObject> objects, bool updatePropertiesPanel)
		{
			// the lists show the codes, and the text of a text description
			if (updateType == UpdateType.Code || updateType == UpdateType.Description)
				RefreshLists();
		}

		private void ObjectsSelectedHandler(object sender)
		{
			// The selection came from this panel's own lists, which already show it.
			if (sender == this)
				return;

			updatingSelection = true;
			ObjectsPanel.SelectMatching(orderedList, info.SelectedObjects);
			ObjectsPanel.SelectMatching(fixedList, info.SelectedObjects);
			updatingSelection = false;
		}

		#endregion

		#region Refresh

		// The choice of course: All Controls, then the courses
		private void RefreshCourses()
		{
			// Clear and each SelectedItem assignment raise SelectionChanged, which must not change
			// the selected course.
			updating = true;
			coursesBox.Items.Clear();
			ComboBoxItem allControlsItem = new ComboBoxItem();
			allControlsItem.Content = "All Controls";
			coursesBox.Items.Add(allControlsItem);
			// All Controls stays selected when no course is selected or the selected one is no
			// longer among the courses.
			coursesBox.SelectedItem = allControlsItem;

			if (info.Data != null)
			{
				for (int i = 0; i < info.Data.Courses.Count; i++)
				{
					ComboBoxItem item = new ComboBoxItem();
					item.Content = info.Data.Courses[i].Name;
					item.Tag = info.Data.Courses[i];
					coursesBox.Items.Add(item);
					if (info.Data.Courses[i] == info.SelectedCourse)
						coursesBox.SelectedItem = item;
				}
			}
			updating = false;

			RefreshCourse();
		}

		// The details, the view and the objects of the selected course
		private void RefreshCourse()
		{
			Course course = info.SelectedCourse;
			bool courseSelected = course != null;

			courseDetailsGrid.IsEnabled = courseSelected;
			deleteCourseButton.IsEnabled = courseSelected;
			newObjectButton.IsEnabled = courseSelected;
			orderedList.IsEnabled = courseSelected;
			fixedList.IsEnabled = courseSelected;

			// Cleared first, so the boxes are empty when no course is selected.
			nameBox.Text = "";
			climbBox.Text = "";
			extraLengthBox.Text = "";
			tapesToFinishBox.IsChecked = false;
			if (course != null)
			{
				nameBox.Text = course.Name;
				climbBox.Text = course.Climb.ToString();
				extraLengthBox.Text = course.ExtraLength.ToString();
				tapesToFinishBox.IsChecked = course.TapesToFinish;
			}

			outlineButton.IsChecked = info.CourseViewType == CourseViewType.Outline;
			allButton.IsChecked = info.CourseViewType == CourseViewType.All;
			previewButton.IsChecked = info.CourseViewType == CourseViewType.Preview;

			RefreshLists();
		}

		// The ordered and the fixed objects of the selected course
		private void RefreshLists()
		{
			// Empty lists when no course is selected, so both lists get cleared.
			List<OBaseObject> orderedObjects = new List<OBaseObject>();
			List<OBaseObject> fixedObjects = new List<OBaseObject>();
			if (info.SelectedCourse != null)
			{
				orderedObjects = info.SelectedCourse.OrderedObjects;
				fixedObjects = info.SelectedCourse.FixedObjects;
			}

			// Filling the lists changes their selection.
			updatingSelection = true;
			ObjectsPanel.FillList(orderedList, orderedObjects, info.SelectedObjects);
			ObjectsPanel.FillList(fixedList, fixedObjects, info.SelectedObjects);
			updatingSelection = false;
		}

		#endregion

		#region Courses

		private void coursesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxItem item = coursesBox.SelectedItem as ComboBoxItem;
			if (updating || info == null || item == null)
				return;

			// the item of All Controls has no course
			info.SelectedCourse = (Course)item.Tag;
			info.InvokeCourseSelected(this);

			RefreshCourse();
		}

		// A name for the course that no other course has ("all controls" is taken)
		private bool IsFreeName(string name, Course course)
		{
			// An empty name is refused.
			if (name == "")
				return false;
			// A course may keep its own name in another case; renaming "Red" to "RED" is allowed.
			if (course != null && name.ToLower() == course.Name.ToLower())
				return true;
			// info.Data must not be null here.
			return !info.Data.CourseExists(name);
		}

		private void newCourseButton_Click(object sender, RoutedEventArgs e)
		{
			if (info == null || info.Data == null)
				return;

			string name = newCourseBox.Text;
			if (!IsFreeName(name, null))
			{
				ObjectProperties.ShowError("Name is required and must not be used by another course", this);
				return;
			}

			// Every edit sits between InvokeDataChanging and InvokeDataChanged with the same
			// label.
			info.InvokeDataChanging(this, "New Course");
			Course course = new Course(info.Data);
			course.Name = name;
			info.Data.Courses.Add(course);
			info.InvokeDataChanged(this, "New Course");

			newCourseBox.Text = "";
			// This panel's CourseCreated handler rebuilds the box and selects the new course, so
			// SelectedCourse must be set first.
			info.SelectedCourse = course;
			info.InvokeCourseCreated(this);
			info.InvokeCourseSelected(this);
		}

		private void deleteCourseButton_Click(object sender, RoutedEventArgs e)
		{
			if (info == null || info.SelectedCourse == null)
				return;

			info.InvokeDataChanging(this, "Delete Course");
			info.Data.Courses.Remove(info.SelectedCourse);
			info.InvokeDataChanged(this, "Delete Course");

			// the selection may hold objects of the course
			info.SelectedCourse = null;
			info.SelectedObjects.Clear();
			info.InvokeCourseDeleted(this);
			info.InvokeCourseSelected(this);
			info.InvokeObjectsDeselected(this);
		}

		private void courseBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			SetCourseDetail(sender);
		}

		private void courseBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				SetCourseDetail(sender);
		}

		// The name, the climb or the extra length in a box goes to the selected course
		private void SetCourseDetail(object sender)
		{
			Course course = info.SelectedCourse;
			if (course == null)
				return;

			string text = ((TextBox)sender).Text;
			if (sender == nameBox)
			{
				// An unchanged name makes no data change.
				if (text == course.Name)
					return;
				if (!IsFreeName(text, course))
				{
					// Puts the stored values back in the boxes before the error shows.
					RefreshCourse();
					ObjectProperties.ShowError("Name is required and must not be used by another course", this);
					return;
				}

				info.InvokeDataChanging(this, "Rename Course");
				course.Name = text;
				((ComboBoxItem)coursesBox.SelectedItem).Content = text;
				EndCourseChange("Rename Course");
				return;
			}

			double value;
			// An empty box fails the parse too. The number is read in the current culture.
			if (!double.TryParse(text, out value))
			{
				RefreshCourse();
				ObjectProperties.ShowError((sender == climbBox ? "Climb" : "Extra length") + " must be a number", this);
				return;
			}

			// An unchanged value makes no data change.
			if (sender == climbBox && value != course.Climb)
			{
				info.InvokeDataChanging(this, "Change Climb");
				course.Climb = value;
				EndCourseChange("Change Climb");
			}
			else if (sender == extraLengthBox && value != course.ExtraLength)
			{
				info.InvokeDataChanging(this, "Change Extra Length");
				course.ExtraLength = value;
				EndCourseChange("Change Extra Length");
			}
		}

		// The description sheets show the name, the length and the climb of the course
		private void EndCourseChange(string label)
		{
			info.InvokeDataChanged(this, label);
			// The empty list means the update concerns the course, not particular objects.
			info.InvokeObjectsUpdated(this, UpdateType.Description, new List<OBaseObject>(), false);
		}

		private void tapesToFinishBox_Click(object sender, RoutedEventArgs e)
		{
			Course course = info.SelectedCourse;
			if (course == null)
				return;

			info.InvokeDataChanging(this, "Change Tapes To Finish");
			// IsChecked is a bool?, so null counts as false.
			course.TapesToFinish = tapesToFinishBox.IsChecked == true;
			info.InvokeDataChanged(this, "Change Tapes To Finish");

			// the leg to the finish is drawn taped or not, and the sheets say so
			info.InvokeObjectsUpdated(this, UpdateType.Redraw, new List<OBaseObject>(course.OrderedObjects), false);
		}

		private void viewButton_Click(object sender, RoutedEventArgs e)
		{
			if (info == null)
				return;

			// Any other sender means Preview.
			if (sender == outlineButton)
				info.CourseViewType = CourseViewType.Outline;
			else if (sender == allButton)
				info.CourseViewType = CourseViewType.All;
			else
				info.CourseViewType = CourseViewType.Preview;

			info.InvokeCourseViewModeChanged(this);
		}

		#endregion

		#region Course objects

		// The selection of one list replaces that of the other
		private void courseList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (updatingSelection || info == null)
				return;

			// Unselecting the other list raises its SelectionChanged, which is ignored here.
			updatingSelection = true;
			if (sender == orderedList)
				fixedList.UnselectAll();
			else
				orderedList.UnselectAll();
			updatingSelection = false;

			// info then gets the selection of the sender list alone.
			ObjectsPanel.SelectObjects((ListBox)sender, info, this);
		}

		// An object dragged from the objects panel: its parent is the data, not a course
		private bool IsDataObject(CustomDragData data)
		{
			ListBoxItem item = data.ItemSource as ListBoxItem;
			// The objects in the course lists have another Parent, so they are not taken as new
			// drops.
			return item != null && item.Tag is OBaseObject && ((OBaseObject)item.Tag).Parent == info.Data;
		}

		private void orderedList_AllowDropCheck(CustomDragData data, out bool allowDrop)
		{
			// the ordered objects are reordered by dragging
			allowDrop = data.ListBoxSource == orderedList || IsDataObject(data);
		}

		private void fixedList_AllowDropCheck(CustomDragData data, out bool allowDrop)
		{
			allowDrop = IsDataObject(data);
		}

		private void courseList_CustomDrop(object sender, CustomDragData data)
		{
			Course course = info.SelectedCourse;
			if (course == null)
				return;

			// a drop that arrives without a place goes to the end
			if (data.InsertIndex == -1)
				data.InsertIndex = course.OrderedObjects.Count;

			if (data.ListBoxSource == orderedList)
			{
				// the list gives the place before the object is taken out, the course wants it after
				int newIndex = data.InsertIndex;
				// Moving index 1 with InsertIndex 4, which is before item 4, leaves it at index 3
				// once it is taken out.
				if (newIndex > data.OriginalIndex)
					newIndex--;
				// A drop right before or right after the object itself makes no change.
				if (newIndex == data.OriginalIndex)
					return;

				info.InvokeDataChanging(this, "Move Course Object");
				course.MoveOrderedObject(data.OriginalIndex, newIndex);
				info.InvokeDataChanged(this, "Move Course Object");

				// the legs, the numbers and the sheets follow the order; a leg that is no longer there goes with the rebuild
				info.InvokeObjectsCreated(this);
				return;
			}

			// an object of the objects panel: the course gets a reference to it, ordered where it was dropped
			OBaseObject target = (OBaseObject)((ListBoxItem)data.ItemSource).Tag;
			// A drop on the fixed list has no ordered place, so an ordered object goes to the end.
			int orderedIndex = course.OrderedObjects.Count;
			if (sender == orderedList)
				orderedIndex = data.InsertIndex;

			info.InvokeDataChanging(this, "Add Course Object");
			OObjectRef objectRef = course.GetObjectRef(target);
			ICourseObject courseObject = (ICourseObject)target.GetObject(typeof(ICourseObject));
			// Objects without ICourseObject, and those not ordered by default, become fixed
			// objects.
			if (courseObject != null && courseObject.DefaultObjectType == CourseObjectType.Ordered)
				course.InsertOrderedObject(orderedIndex, objectRef);
			else
				course.AddFixedObject(objectRef);
			info.InvokeDataChanged(this, "Add Course Object");
			info.InvokeObjectsCreated(this);
		}

		// Delete takes the selected objects out of the course
		private void courseList_KeyDown(object sender, KeyEventArgs e)
		{
			ListBox list = (ListBox)sender;
			Course course = info.SelectedCourse;
			if (e.Key != Key.Delete || course == null || list.SelectedItems.Count == 0)
				return;

			// The objects are collected before the course changes.
			List<OBaseObject> removed = new List<OBaseObject>();
			for (int i = 0; i < list.SelectedItems.Count; i++)
			{
				removed.Add((OBaseObject)((ListBoxItem)list.SelectedItems[i]).Tag);
			}

			info.InvokeDataChanging(this, "Remove Course Objects");
			for (int i = 0; i < removed.Count; i++)
			{
				course.RemoveObject(removed[i]);
			}
			// Cleared before the events, so the handlers see no removed object selected.
			info.SelectedObjects.Clear();
			info.InvokeDataChanged(this, "Remove Course Objects");
			info.InvokeObjectsDeleted(this);
			info.InvokeObjectsDeselected(this);
			// The Delete key goes no further.
			e.Handled = true;
		}

		private void newObjectButton_Click(object sender, RoutedEventArgs e)
		{
			if (info == null || info.SelectedCourse == null)
				return;

			NewCourseObject window = new NewCourseObject();
			window.SetInfo(info);
			window.SetCourse(info.SelectedCourse);
			window.Owner = Window.GetWindow(this);
			// Modal; the dialog creates the objects itself.
			window.ShowDialog();
		}

		#endregion
	}
}
