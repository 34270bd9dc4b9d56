using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // The arguments the program was started with, e.g. the course file to open
        public static string[] CommandLineArgs = new string[0];

        // Runs before the main window is created
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Stored in a static field so that windows created later can still read the start-up
            // arguments.
            CommandLineArgs = e.Args;
        }
    }
}
