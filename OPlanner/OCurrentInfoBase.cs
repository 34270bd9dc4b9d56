/*
 * Holds the editing state: loaded data, selected course and objects, view type, tool, create and
 * drawing modes, copied objects and zoom. Clone copies this state onto a cloned copy of the data,
 * then remaps the selection so it points at objects inside the copy rather than at the originals.
 */
using System.Collections.Generic;
using OPlanner;

namespace OPlanner
{
	public class OCurrentInfoBase
	{
		protected OPlannerData data;
		public DescriptionManager DescriptionManager;

		//do not need to be reactive to changes
		public Course SelectedCourse;
		public CourseViewType CourseViewType;
		
		public ToolType SelectedTool;
		public CreateMode CreateMode;
        public DrawingMode DrawingMode;

		//empty list if no selection
		public List<OBaseObject> SelectedObjects;
		public List<CopyPasteObject> CopiedObjects;

		double zoomLevel;

		public OPlannerData Data
		{
			get
			{
				return data;
			}
		}

		public OCurrentInfoBase()
		{
			// The lists must exist before Clear runs, since Clear empties them.
			SelectedObjects = new List<OBaseObject>();
			CopiedObjects = new List<CopyPasteObject>();
			Clear();
		}

		//replace with another clone since the objects are probably not the same
		void LoadClonedData(OPlannerData newData)
		{
			data = newData;
			if (data == null)
			{
				//empty info
				Clear();
				return;
			}

			//store old values
			List<OBaseObject> oldSelected = new List<OBaseObject>(SelectedObjects);
			Course oldCourse = SelectedCourse;

			SelectedCourse = null;
			SelectedObjects.Clear();

			if (oldCourse != null)
			{
				// Courses are matched by name; if several share a name, the last one found wins.
				for (int i = 0; i < data.Courses.Count; i++)
				{
					if (data.Courses[i].Name == oldCourse.Name)
					{
						SelectedCourse = data.Courses[i];
					}
				}
			}

			// Each old selected object is matched by ObjectCode, inside the same-named course if
			// it belongs to one, otherwise across all data; objects with no match are dropped from
			// the selection.
			for (int i = 0; i < oldSelected.Count; i++)
			{
				Course course = (Course)(oldSelected[i].Parent.GetObject(typeof(Course)));
				
				if (course != null)
				{
					Course newCourse = data.GetCourseByName(course.Name);
					
					if (newCourse != null)
					{
						OBaseObject obj = newCourse.GetObjectByCode(oldSelected[i].ObjectCode);
						
						if (obj != null)
							SelectedObjects.Add(obj);
					}
				}
				else
				{
					OBaseObject obj = data.GetObjectByCode(oldSelected[i].ObjectCode);
					
					if (obj != null)
						SelectedObjects.Add(obj);
				}
			}
		}

		protected void Clear()
		{
			data = null;

			SelectedCourse = null;
			this.CourseViewType = CourseViewType.Outline;

			SelectedTool = ToolType.Select;
			this.CreateMode = CreateMode.None;
			this.DrawingMode = DrawingMode.None;

			SelectedObjects.Clear();
			CopiedObjects.Clear();

			zoomLevel = 1;
		}

		public OCurrentInfoBase Clone()
		{
			OCurrentInfoBase newInfo = new OCurrentInfoBase();

			// CreateMode, DrawingMode and CopiedObjects are not copied, so the clone keeps the
			// defaults its constructor set.
			newInfo.CourseViewType = this.CourseViewType;
			
			newInfo.SelectedTool = SelectedTool;
			newInfo.SelectedObjects = new List<OBaseObject>(SelectedObjects);
			newInfo.SelectedCourse = SelectedCourse;

			newInfo.ZoomLevel = ZoomLevel;

			newInfo.LoadClonedData(data == null ? null : data.Clone());

			return newInfo;
		}
		
		public double ZoomLevel
		{
			get
			{
				return zoomLevel;
			}
			set
			{
				zoomLevel = value;
			}
		}
	}
}
