/*
 * Acts as the shared hub of editor state: it loads planner data into the inherited selection and
 * view fields and exposes one event per kind of change. Other code raises an event through the
 * matching Invoke method, and each Invoke method checks for subscribers first, so raising an event
 * with none attached does nothing. DataLoaded is raised only after the data and state are in
 * place.
 */
using System;
using System.Collections.Generic;

namespace OPlanner
{
	public delegate void BasicEventHandler();
	public delegate void SenderEventHandler(Object sender);
	public delegate void SenderStringEventHandler(Object sender, string info);
	/// <summary>
	/// Carries the kind of update, the objects affected, and whether the properties panel is to be
	/// refreshed.
	/// </summary>
	public delegate void UpdateEventHandler(Object sender, UpdateType updateType, List<OBaseObject> objects, bool updatePropertiesPanel);

	public partial class OCurrentInfo : OCurrentInfoBase
	{
		//for normal clone version cannot update reactive things (not to easy to trace all objects adresses)
		public void LoadInfo(OCurrentInfoBase baseInfo)
		{
			SelectedCourse = baseInfo.SelectedCourse;
			// The list reference itself is shared with baseInfo, so later changes to either list
			// show in both; tool, modes, copied objects and zoom are not taken from baseInfo.
			SelectedObjects = baseInfo.SelectedObjects;
			CourseViewType = baseInfo.CourseViewType;
			data = baseInfo.Data;

			OnDataLoaded();
		}

		public void LoadData(OPlannerData newData)
		{
			// Clear must come before the assignment because it sets data to null; it also empties
			// the selection and copied objects, resets tool and modes, and sets zoom to 1.
			Clear();
			data = newData;

			OnDataLoaded();
		}

		public event BasicEventHandler DataLoaded;
		public event SenderStringEventHandler DataChanged;
		public event SenderStringEventHandler DataChanging;

		public event SenderEventHandler ToolSelected;

		public event SenderEventHandler CourseCreated;
		public event SenderEventHandler CourseDeleted;
		public event SenderEventHandler CourseSelected;
		public event SenderEventHandler ObjectsCreated;
		public event SenderEventHandler ObjectsDeleted;
		public event SenderEventHandler ObjectsSelected;
		public event SenderEventHandler ObjectsDeselected;
		public event UpdateEventHandler ObjectsUpdated;

		public event SenderEventHandler CourseViewModeChanged;
		public event SenderEventHandler MapUpdated;

		void OnDataLoaded()
		{
			if (DataLoaded != null)
				DataLoaded();
		}

		public void InvokeDataChanged(Object sender, string info)
		{
			if (DataChanged != null)
				DataChanged(sender, info);
		}

		public void InvokeDataChanging(Object sender, string info)
		{
			if (DataChanging != null)
				DataChanging(sender, info);
		}

		public void InvokeToolSelected(Object sender)
		{
			if (ToolSelected != null)
				ToolSelected(sender);
		}

		public void InvokeCourseCreated(Object sender)
		{
			if (CourseCreated != null)
				CourseCreated(sender);
		}

		public void InvokeCourseDeleted(Object sender)
		{
			if (CourseDeleted != null)
				CourseDeleted(sender);
		}

		public void InvokeCourseSelected(Object sender)
		{
			if (CourseSelected != null)
				CourseSelected(sender);
		}

		public void InvokeObjectsCreated(Object sender)
		{
			if (ObjectsCreated != null)
				ObjectsCreated(sender);
		}

		public void InvokeObjectsDeleted(Object sender)
		{
			if (ObjectsDeleted != null)
				ObjectsDeleted(sender);
		}

		public void InvokeObjectsSelected(Object sender)
		{
			if (ObjectsSelected != null)
				ObjectsSelected(sender);
		}

		public void InvokeObjectsDeselected(Object sender)
		{
			if (ObjectsDeselected != null)
				ObjectsDeselected(sender);
		}

		public void InvokeObjectsUpdated(Object sender, UpdateType updateType, List<OBaseObject> objects, bool updatePropertiesPanel)
		{
			if (ObjectsUpdated != null)
				ObjectsUpdated(sender, updateType, objects, updatePropertiesPanel);
		}

		public void InvokeCourseViewModeChanged(Object sender)
		{
			if (CourseViewModeChanged != null)
				CourseViewModeChanged(sender);
		}

		public void InvokeMapUpdated(Object sender)
		{
			if (MapUpdated != null)
				MapUpdated(sender);
		}
	}
}
