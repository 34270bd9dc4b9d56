using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Ink;
using OMapLib;

namespace OPlanner
{
	public class OCurrentInfo
	{		
		public ObservableCollection<OBaseObject> SelectedObjects = new ObservableCollection<OBaseObject>();

		public event ObjectsCreatedHandler ObjectsCreated;
		public event ObjectsDeletedHandler ObjectsDeleted;
		public event ObjectsModifiedHandler ObjectsModified;
		public event ObjectsSelectHandler ObjectsSelected;
		public event CoursesCreatedHandler CoursesCreated;
		public event CoursesDeletedHandler CoursesDeleted;
		public event ScaleModifiedHandler ScaleModified;
		public event RotationModifiedHandler RotationModified;

		public void Copy(OCurrentInfo original)
		{
			SelectedObjects = original.SelectedObjects;
		}
		public void  InvokeObjectsModified(object source)
		{
			if (ObjectsModified != null)
				ObjectsModified(source);
		}
		public void  InvokeObjectsCreated(object source)
		{
			if (ObjectsCreated != null)
				ObjectsCreated(source);
		}
		public void  InvokeObjectsDeleted(object source)
		{
			if (ObjectsDeleted != null)
				ObjectsDeleted(source);
		}
		public void  InvokeObjectsSelected(object source)
		{
			if (ObjectsSelected != null)
				ObjectsSelected(source);
		}
		public void  InvokeCoursesCreated(object source)
		{
			if (CoursesCreated != null)
				CoursesCreated(source);
		}
		public void  InvokeCoursesDeleted(object source)
		{
			if (CoursesDeleted != null)
				CoursesDeleted(source);
		}		
		public void InvokeScaleModified(object source)
		{
			if (ScaleModified != null)
				ScaleModified(source);
		}
		public void InvokeRotationModified(object source)
		{
			if (RotationModified != null)
				RotationModified(source);
		}
	};

	public class CursorManager
	{
		public System.Windows.Input.Cursor RotateCursor;

		public CursorManager()
		{
		}
		public void LoadCursors()
		{
			RotateCursor = new System.Windows.Input.Cursor
				(System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/Icons/RotateCursor.cur")).Stream);
		}
	}
}
