/*
 * Holds the export rows as an observable collection and answers which of them are chosen, where a
 * row counts as chosen when its symbol flag, its text flag or both are set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OPlanner {
    public class ExportDescriptionsCollection : ObservableCollection<ExportDescriptionsItem> {
        public bool HasSelectedItems {
            get {
                // Stops at the first chosen row, so an empty collection returns false.
                for(int i = 0, n = this.Count; i < n; i++) {
                    if (this[i].ExportSymbol || this[i].ExportText) {
                        return true;
                    }
                }
                return false;
            }
        }

        public int NumSelectedCourses {
            get {
                int count = 0;
                for (int i = 0, n = this.Count; i < n; i++) {
                    if (this[i].ExportSymbol || this[i].ExportText) {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns a new list on each read, in collection order, so adding to or removing from it
        /// does not change the collection.
        /// </summary>
        public List<ExportDescriptionsItem> SelectedItems {
            get {
                List<ExportDescriptionsItem> list = new List<ExportDescriptionsItem>();
                for (int i = 0, n = this.Count; i < n; i++) {
                    if (this[i].ExportSymbol || this[i].ExportText) {
                        list.Add(this[i]);
                    }
                }
                return list;
            }
        }
    }
}
