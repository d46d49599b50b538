using System;
using System.Resources;

namespace DriverInstaller.Utilities
{
    /// <summary>
    /// The program's texts from Resources/Language.resx. The driver address Url_Drvie is a
    /// setting: the DRIVER_URL environment variable gives it.
    /// </summary>
    public class LanguageResManager
    {
        private static readonly ResourceManager resources = new ResourceManager("DriverInstaller.Resources.Language", typeof(LanguageResManager).Assembly);

        public static string GetResourceValue(string key)
        {
            if (key == "Url_Drvie" && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DRIVER_URL")))
            {
                return Environment.GetEnvironmentVariable("DRIVER_URL");
            }
            return resources.GetString(key) ?? key;
        }
    }
}
