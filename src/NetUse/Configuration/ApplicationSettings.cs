/*
 * Application options and the saved connection list. Setting AutoStart writes or removes the
 * Windows Run entry at once, while deserialization restores the _autoStart field directly without
 * touching the registry.
 */
using System;
using System.Collections.Generic;

namespace NetUse.Configuration
{
    [Serializable]
    public class ApplicationSettings
    {
        public bool CheckForUpdates { get; set; } = true;

        public bool AutoStart { 
            get => _autoStart;
            set
            {
                NetUseController.SetAutoStartTrayApp(value);
                _autoStart=value;
            }
        }
        public List<BaseConnectionInfo> Connetions = new List<BaseConnectionInfo>();
        public bool _autoStart = true;
    }
}
