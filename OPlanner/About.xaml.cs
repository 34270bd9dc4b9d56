using System.Reflection;
using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for About.xaml: the program's name, version and date
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            // Shows the version of the running assembly, so the text always follows the build.
            versionLabel.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lastUpdatedLabel.Content = "Updated on " + OPlannerAbout.LastUpdated.ToString("dd-MMM-yyyy");
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
