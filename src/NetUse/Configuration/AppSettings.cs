/*
 * Root object of the saved settings, holding a version string and the application settings.
 */
using System;

namespace NetUse.Configuration
{
    [Serializable]
    public class AppSettings
    {
        public string Version { get; set; }

        public ApplicationSettings Application = new ApplicationSettings();
    }
}
