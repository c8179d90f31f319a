/*
 * Carries start-up values as settable properties: temporary, network and cloud paths, a session
 * name, two switch strings and two boolean flags; it holds no logic.
 */
using Newtonsoft.Json;
using System;

namespace BrisaTec.ProfileUnity.Client.Splash
{
    public class StartupInfo
    {
        public string TempDir { get; set; }
        public string NetPath { get; set; }
        public string CloudPath { get; set; }
        public string SessionName { get; set; }
        public string UidSwitch { get; set; }

        public Boolean PortabilityFlag { get; set; }

        public Boolean FlexAppFlag { get; set;}

        public String PreCacheSwitch { get; set;}

    }
}
