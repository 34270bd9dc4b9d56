/*
 * Runs an update check when the window is constructed: it reads an XML descriptor from
 * OPlannerAbout.UpdateCheckUrl, compares its LastUpdated date with OPlannerAbout.LastUpdated, and
 * shows the result in updateLabel. The download panel starts hidden and becomes visible only when
 * the remote date is later. Its button opens OPlannerAbout.DownloadUrl through Process.Start and
 * reports failures through ErrorManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Diagnostics;


namespace OPlanner
{
    /// <summary>
    /// Interaction logic for UpdateInfo.xaml
    /// </summary>
    public partial class UpdateInfo : Window
    {
        public UpdateInfo()
        {
            InitializeComponent();
            GetUpdateInfo();
        }


        private void GetUpdateInfo()
        {
            downloadPanel.Visibility = Visibility.Hidden;
            XmlDocument doc = new XmlDocument();
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Ignoring the DTD and setting the resolver to null stops the reader from fetching
                // external DTDs or entities while it parses.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(OPlannerAbout.UpdateCheckUrl, settings))
                {
                    doc.Load(reader);
                }
            }
            catch (Exception)
            {
                updateLabel.Content = "Cannot connect to update-server.example";
                return;
            }

            // The expected shape is a root UpdateInfo element with a LastUpdated child. A missing
            // element or an unparseable date gives the same message.
            XmlNode root = doc.SelectSingleNode("UpdateInfo");
            if (root == null)
            {
                updateLabel.Content = "Cannot read update file";
                return;
            }

            XmlNode updateNode = root.SelectSingleNode("LastUpdated");
            if (updateNode == null)
            {
                updateLabel.Content = "Cannot read update file";
                return;
            }

            DateTime updateDate;
            if (!DateTime.TryParse(updateNode.InnerText, out updateDate))
            {
                updateLabel.Content = "Cannot read update file";
                return;
            }

            // An equal or earlier remote date counts as up to date.
            if (DateTime.Compare(updateDate, OPlannerAbout.LastUpdated) <= 0)
            {
                updateLabel.Content = "OPlanner is up to date";
                return;
            }

            updateLabel.Content = "A newer version is available - updated on " + updateDate.ToString("dd-MMM-yyyy HH:mm:ss");
            downloadPanel.Visibility = Visibility.Visible;


        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void downloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting a process with a URL hands it to the shell's default handler; any
                // exception goes to ErrorManager and is shown over this window.
                Process.Start(OPlannerAbout.DownloadUrl);

            }
            catch (Exception)
            {
                ErrorManager em = new ErrorManager();
                em.AddError("Cannot connect to update-server.example");
                em.ShowErrors(this);
            }
        }



    }
}
