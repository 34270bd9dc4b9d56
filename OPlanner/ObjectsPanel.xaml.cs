using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace OPlanner
{
	// The objects of the file, in the order of their codes; they are dragged from here into the courses
	public partial class ObjectsPanel : UserControl
	{
		private OCurrentInfo info;
		/// <summary>
		/// This flag is set while the list is filled or selected in code. The SelectionChanged
		/// events that result are then not written back into the selection, which would re-raise
		/// it.
		/// </summary>
		private bool updatingSelection;

		public ObjectsPanel()
		{
			InitializeComponent();
		}

		public void SetInfo(OCurrentInfo newInfo)
		{
			info = newInfo;
			info.DataLoaded += DataLoadedHandler;
			info.ObjectsCreated += ObjectsChangedHandler;
			info.ObjectsDeleted += ObjectsChangedHandler;
			info.ObjectsUpdated += ObjectsUpdatedHandler;
			info.ObjectsSelected += ObjectsSelectedHandler;
			info.ObjectsDeselected += ObjectsSelectedHandler;
		}

		#region Event handlers

		private void DataLoadedHandler()
		{
			RefreshList();
		}

		private void ObjectsChangedHandler(object sender)
		{
			RefreshList();
		}

		private void ObjectsUpdatedHandler(object sender, UpdateType updateType, List<OBaseObject> objects, bool updatePropertiesPanel)
		{
			// the list shows the codes, in their order
			if (updateType == UpdateType.Code)
				RefreshList();
		}

		private void ObjectsSelectedHandler(object sender)
		{
			// The event came from this list, which already shows the selection.
			if (sender == this)
				return;

			updatingSelection = true;
			SelectMatching(objectsList, info.SelectedObjects);
			updatingSelection = false;
		}

		#endregion

		private void RefreshList()
		{
			List<OBaseObject> objects = new List<OBaseObject>();
			if (info.Data != null)
			{
				objects.AddRange(info.Data.OObjects);
				// The list is sorted by code, so a code change has to refresh it.
				objects.Sort(new Comparison<OBaseObject>(OPlannerHelper.CompareOBaseObjects));
			}

			updatingSelection = true;
			FillList(objectsList, objects, info.SelectedObjects);
			updatingSelection = false;
		}

		private void objectsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (updatingSelection || info == null)
				return;

			SelectObjects(objectsList, info, this);
		}

		#region Object lists

		// Fills a list with the objects, shown by their representation, and selects those of the selection
		public static void FillList(ListBox list, List<OBaseObject> objects, List<OBaseObject> selectedObjects)
		{
			// Clearing the list drops its selection, and it is restored from selectedObjects
			// afterwards.
			list.Items.Clear();
			for (int i = 0; i < objects.Count; i++)
			{
				ListBoxItem item = new ListBoxItem();
				item.Content = objects[i].GetRepresentation();
				item.Tag = objects[i];
				list.Items.Add(item);
			}

			SelectMatching(list, selectedObjects);
		}

		// Selects the items whose object is selected (a reference matches its target)
		public static void SelectMatching(ListBox list, List<OBaseObject> selectedObjects)
		{
			for (int i = 0; i < list.Items.Count; i++)
			{
				ListBoxItem item = (ListBoxItem)list.Items[i];
				item.IsSelected = OCanvas.MatchesAny((OBaseObject)item.Tag, selectedObjects);
			}
		}

		// The objects selected in the list become the selection, and the canvas and the panels are told
		public static void SelectObjects(ListBox list, OCurrentInfo info, object sender)
		{
			// The shared selection list is refilled in place, not replaced, so other holders of it
			// see the change.
			info.SelectedObjects.Clear();
			for (int i = 0; i < list.SelectedItems.Count; i++)
			{
				info.SelectedObjects.Add((OBaseObject)((ListBoxItem)list.SelectedItems[i]).Tag);
			}

			// An empty list selection is reported as a deselection.
			if (info.SelectedObjects.Count > 0)
				info.InvokeObjectsSelected(sender);
			else
				info.InvokeObjectsDeselected(sender);
		}

		#endregion
	}
}
