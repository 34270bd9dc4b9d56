using System;
using System.Configuration;

namespace OPlanner
{
    // About this version of the program: its date and the addresses of its help, update check and download.
    // The addresses are read from the appSettings of the program's configuration file (App.config, copied
    // as OPlanner.exe.config); a setting that is missing gives the program's own host.
    public static class OPlannerAbout
    {
        // The date of this version, compared with the date the update check reads
        public static readonly DateTime LastUpdated = new DateTime(2026, 12, 10);

        /// <summary>
        /// Each access calls GetSetting again; nothing is stored in this class.
        /// </summary>
        public static string OnlineHelpUrl
        {
            get { return GetSetting("OnlineHelpUrl", "http://coursehelp.example/"); }
        }

        public static string UpdateCheckUrl
        {
            get { return GetSetting("UpdateCheckUrl", "http://update-server.example/UpdateInfo.xml"); }
        }

        public static string DownloadUrl
        {
            get { return GetSetting("DownloadUrl", "http://update-server.example/download"); }
        }

        /// <summary>
        /// Keys are looked up exactly as passed.
        /// </summary>
        private static string GetSetting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            // A missing key gives null and a blank value gives an empty string; both fall back to
            // the built-in address, so a blank setting cannot clear it.
            if (value == null || value == "")
                return defaultValue;
            return value;
        }
    }
}
