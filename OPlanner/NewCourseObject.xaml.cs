/*
 * Dialog for adding an object to a course: the caller must pass in the shared info with SetInfo
 * and the course with SetCourse before the user presses Add. Pressing Add builds the chosen
 * object, adds it to the course and makes it the only selected object. Both buttons close the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OPlanner
{
	public partial class NewCourseObject : Window
	{
		private Course course;
		private OCurrentInfo info;

		public NewCourseObject()
		{
			InitializeComponent();
		}
		public void SetInfo(OCurrentInfo newInfo)
		{
			info = newInfo;
		}
		public void SetCourse(Course newCourse)
		{
			course = newCourse;
		}
		public Course GetCourse()
		{
			return course;
		}

		private void addButton_Click(object sender, RoutedEventArgs e)
		{
			// Index 0 and no selection (-1) count as no choice, so the dialog stays open.
			if (newObjectBox.SelectedIndex <= 0)
				return;

			if (course == null)
				return;

			TextValueComboBoxItem item = (TextValueComboBoxItem)newObjectBox.SelectedItem;

			// Only the "TextDescription" value adds anything; any other value just closes the
			// window.
			if (item.Value == "TextDescription")
			{
				// The same label is passed to the changing and changed calls, so listeners can
				// pair the two.
				info.InvokeDataChanging(this, "New Text Description");
				OTextDescription newTextDescription = new OTextDescription(course);
				// The code is the type's prefix followed by the course's next number for that
				// type; if the next number is 3, the prefix gets "3" appended.
				newTextDescription.ObjectCode = newTextDescription.ObjectCodePrefix +
					Convert.ToString(course.GetNextCodeNum(typeof(OTextDescription)));
				course.AddOrderedObject(newTextDescription);
				info.InvokeDataChanged(this, "New Text Description");
				// The old selection is cleared, so only the new object is selected when the
				// created and selected events fire.
				info.SelectedObjects.Clear();
				info.SelectedObjects.Add(newTextDescription);
				info.InvokeObjectsCreated(this);
				info.InvokeObjectsSelected(this);
			}
			Close();
		}
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	};

}
