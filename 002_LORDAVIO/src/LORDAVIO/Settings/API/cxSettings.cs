/*
 * Exposes build and runtime settings by forwarding each property and method to
 * CoreX.CxApi.Settings, and holds no state of its own.
 */
using UnityEngine;

namespace LORDAVIO.Settings.API
{
    //
    //  Simple api to get system runtime information.
    //

    public class cxSettings
    {
        public static TargetAppstore    targetAppstore
        {
            get
            {
                return CoreX.CxApi.Settings.BuildProfile.targetAppstore;
            }
        }

        public static string            appVersion
        {
            get
            {
                return      CoreX.CxApi.Settings.GetAppVersion();
            }
        }

        public static string            appID
        {
            get
            {
                return      CoreX.CxApi.Settings.GetAppID();
            }
        }

        public static DeviceClass       deviceType
        {
            get
            {
                // The value from GetDeviceType is cast straight to DeviceClass with no range
                // check.
                return      (DeviceClass)CoreX.CxApi.Settings.GetDeviceType();
            }
        }

        /// <summary>
        /// Unlike the static properties above, this method and both GetVariable overloads are
        /// instance members, so callers need a cxSettings object even though it has no fields.
        /// </summary>
        public bool                     HasBuildFlag(string flagName)
        {
            return      CoreX.CxApi.Settings.HasBuildFlag(flagName);
        }

        public string                   GetVariable(string name)
        {
            return      CoreX.CxApi.Settings.GetVariable(name);
        }

        public string                   GetVariable(string name, string defaultValue)
        {
            return      CoreX.CxApi.Settings.GetVariable(name, defaultValue);
        }
    }
}
