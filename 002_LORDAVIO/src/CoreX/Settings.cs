using System;
using UnityEngine;
using LORDAVIO.Settings.API;

namespace CoreX
{
    /// <summary>
    /// The build's settings, loaded from the resource CoreX/Settings.
    /// </summary>
    public class AppSettings : ScriptableObject
    {
        [Serializable]
        public class Variable
        {
            public string name;
            public string value;
        }

        public string appId;
        public string appVersion;
        public string buildProfile;
        public string[] buildFlags;
        public Variable[] variables;
    }

    /// <summary>
    /// A build profile, loaded from CoreX/Profiles/&lt;name&gt;; its name is the resource's.
    /// </summary>
    public class BuildProfile : ScriptableObject
    {
        public TargetAppstore targetAppstore;
        public bool onlineSettings;
        public string onlineSettingsURL;
        public int cacheWithVersion;
        public string assetBundleServerURL;
        public string anzuAppKey;
    }
}
