using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;

namespace Galmevik
{
    static class config
    {
        //the settings file that ships beside the plugin assembly (Security.dll.config)
        private static readonly KeyValueConfigurationCollection settings =
            ConfigurationManager.OpenExeConfiguration(typeof(config).Assembly.Location).AppSettings.Settings;

        //the folder of the plugin assembly; webuilib_plugin.dll is expected there
        public static String getBinPath()
        {
            return Path.GetDirectoryName(typeof(config).Assembly.Location);
        }

        //the registry root that holds the COM registration of webuilib_plugin
        public static RegistryKey getWebuiliBaseKey()
        {
            return Registry.ClassesRoot;
        }

        public static String getHostName()
        {
            return settings["HostName"].Value;
        }

        public static int getPort()
        {
            return int.Parse(settings["Port"].Value);
        }

        public static String getApiBaseUri()
        {
            return settings["ApiBaseUri"].Value;
        }

        //the address of a page of the web UI
        public static Uri getUri(String page)
        {
            return new UriBuilder("https", getHostName(), getPort(), page).Uri;
        }
    }
}
