/*
 * Pairs a course with two export flags, text and symbol, which both start false; a null course
 * stands for the all-controls entry.
 */
namespace OPlanner {
    public class ExportDescriptionsItem {
        private Course course;
        private bool exportText;
        private bool exportSymbol;


        public ExportDescriptionsItem() {
            exportText = false;
            exportSymbol = false;
        }

        public ExportDescriptionsItem(Course course)
            : this() {

            this.course = course;
        }

        public Course Course {
            get { return course; }
            set { course = value; }
        }

        /// <summary>
        /// Course is null after the parameterless constructor or when set to null, and then the
        /// fixed label takes the place of a course name.
        /// </summary>
        public string CourseName {
            get {
                if (Course == null) {
                    return "All Controls";
                }
                else {
                    return Course.Name;
                }
            }
        }

        public bool ExportText {
            get { return exportText; }
            set {
                exportText = value;
            }
        }

        public bool ExportSymbol {
            get { return exportSymbol; }
            set {
                exportSymbol = value;
            }
        }
    }
}
