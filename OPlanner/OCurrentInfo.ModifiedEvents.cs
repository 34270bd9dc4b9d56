/*
 * Holds events on the shared info that tell listeners about changed objects, created or deleted
 * courses, and scale or rotation changes. Each Invoke method raises its event with the caller as
 * source, and does nothing if no handler is attached. CursorManager loads a custom rotate cursor
 * from the application's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Ink;
using OcadMapLibrary;

namespace OPlanner
{
	public partial class OCurrentInfo
	{		
		public event SenderEventHandler ObjectsModified;
		public event SenderEventHandler CoursesCreated;
		public event SenderEventHandler CoursesDeleted;
		public event SenderEventHandler ScaleModified;
		public event SenderEventHandler RotationModified;

		public void Copy(OCurrentInfo original)
		{
			// Only the selection is taken from the original; other members of this instance stay
			// as they were.
			SelectedObjects = original.SelectedObjects;
		}
		public void  InvokeObjectsModified(object source)
		{
			// An event with no subscribers is null, and raising it would throw a
			// NullReferenceException.
			if (ObjectsModified != null)
				ObjectsModified(source);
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
		/// <summary>
		/// Stays null until LoadCursors is called.
		/// </summary>
		public System.Windows.Input.Cursor RotateCursor;

		public CursorManager()
		{
		}
		public void LoadCursors()
		{
			// The pack URI points into the running application's resources, so the .cur file must
			// be built into the assembly as a resource.
			RotateCursor = new System.Windows.Input.Cursor
				(System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/Icons/RotateCursor.cur")).Stream);
		}
	}
}
