/*
 * Carries the state of one drag that starts in a DragListBox: the source list, the dragged item
 * and its index there, plus the insert position and drop action that the list under the pointer
 * fills in during the drag.
 */
namespace OPlanner
{
    public enum CustomDropAction
    {
        None,
        Move,
        Copy
    }

    public class CustomDragData
    {
        public DragListBox ListBoxSource;
        public object ItemSource;
        public int OriginalIndex;
        public int OldInsertIndex;
        public int InsertIndex;
        public CustomDropAction DropAction;

        public CustomDragData()
        {
            // -1 means no insert position has been worked out yet.
            OldInsertIndex = -1;
            InsertIndex = -1;
            DropAction = CustomDropAction.None;
        }

        public CustomDragData(DragListBox listBoxSource, object itemSource, int originalIndex)
        {
            this.ListBoxSource = listBoxSource;
            this.ItemSource = itemSource;
            this.OriginalIndex = originalIndex;
            this.OldInsertIndex = -1;
            this.InsertIndex = -1;
            this.DropAction = CustomDropAction.None;
        }
    }
}
