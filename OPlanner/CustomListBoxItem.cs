using System.Windows.Controls;

namespace OPlanner {
    // A list box item that keeps the object it stands for
    public class CustomListBoxItem : ListBoxItem {
        private object objectData;

        /// <summary>
        /// The object is fixed when the item is created; there is no setter.
        /// </summary>
        public CustomListBoxItem(string content, object objectData) {
            this.Content = content;
            this.objectData = objectData;
        }

        // null for the blank map, the OPlannerData for all controls, or a Course
        public object ObjectData {
            get { return objectData; }
        }
    }
}
