/*
 * Writes the ALM host, domain and project into the application's default settings and persists
 * them at once with Save.
 */
using System.Windows;
using Telsatra.AgiliProve.ALM.API.Properties;

namespace Telsatra.AgiliProve.ALM.API.Helper
{
    public class SettingsHelper
    {
        public static void SetAlmInfo(string almUrl, string domain, string project)
        {
            Settings.Default.Host = almUrl;
            Settings.Default.Domain = domain;
            Settings.Default.Project = project;

            Settings.Default.Save();
        }
    }
}
