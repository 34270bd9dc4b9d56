using System;
using System.IO;
using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for MapInfoWindow.xaml: shows the map file, and for an OCAD map its version and scale
    /// </summary>
    public partial class MapInfoWindow : Window
    {
        private OCurrentInfo info;

        public MapInfoWindow()
        {
            InitializeComponent();
        }

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;

            string mapFile = info.Data.MapFileAbsolute;
            // A null or empty map file shows "No map" and hides the OCAD panel, so MapInfo is
            // never read without a map.
            if (mapFile == null || mapFile == "")
            {
                mapFileBox.Text = "No map";
                ocadPanel.Visibility = Visibility.Collapsed;
                return;
            }

            mapFileBox.Text = mapFile;

            // the canvas fills the map info when it loads an OCAD map
            if (Path.GetExtension(mapFile).ToLower() == ".ocd")
            {
                ocadVersionBox.Text = info.Data.MapInfo.GetOcadVersionString;
                // Shown as a ratio, so a Scale of 10000 gives "1:10000".
                mapScaleBox.Text = "1:" + Convert.ToString(info.Data.MapInfo.Scale);
            }
            else
            {
                ocadPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
