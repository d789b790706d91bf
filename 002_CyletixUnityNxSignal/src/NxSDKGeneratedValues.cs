/*
 * Builds the dictionary of SDK-supplied fields, keyed by JsonKeys constants, that describe the
 * app, device, OS, SDK and config version for the current platform. Values come from the client
 * config, NxAnalytics statics, and Unity's Application and SystemInfo. Entries are added with Add,
 * so each key constant used here must be distinct or ArgumentException is thrown.
 */
using Cyletix.JSON;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Cyletix.UnityNxSignal
{
    class NxSDKGeneratedValues
    {
        public static Dictionary<string, object> generateStaticValues(NxClientAnalyticsConfig clientAnalyticsConfig,string platform_id)
        {
            Dictionary<string, object> reserved = new Dictionary<string, object>();
            
            reserved.Add(JsonKeys.ANALYTICS_PARTNER_ID, clientAnalyticsConfig.getConfigValue(JsonKeys.ANALYTICS_PARTNER_ID));
            reserved.Add(JsonKeys.COMMON_PARAMETER_APP_TYPE, "unity");
            reserved.Add(JsonKeys.COMMON_PARAMETER_APP_LOCALE, Application.systemLanguage.ToString());
            reserved.Add(JsonKeys.SPECIAL_PARAMETER_ENV, NxAnalytics.Instance.ENVIRONMENT);

            // iOS and Android give phone unless NxUtils.isTablet reports a diagonal over 6.5
            // inches, which keeps tablet; every other platform gives Desktop.
            string deviceType = "tablet";
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (NxUtils.isTablet() == false)
                {
                    deviceType = "phone";
                }
            }
            else
            {
                deviceType = "Desktop";
            }



            reserved.Add(JsonKeys.COMMON_PARAMETER_APP_VERSION, NxAnalytics.APP_VERSION);

            // Without a supplied id, a fresh GUID is made, so it differs on every call; the id
            // type is reported as aaid either way.
            if (platform_id == null)
            {
                platform_id = System.Guid.NewGuid().ToString();
            }

            reserved.Add(JsonKeys.COMMON_PARAMETER_PLATFORM_DEVICE_ID, platform_id);
            reserved.Add(JsonKeys.COMMON_PARAMETER_PLATFORM_DEVICE_ID_TYPE, "aaid");

            reserved.Add(JsonKeys.COMMON_PARAMETER_DEVICE_TYPE, deviceType);
            // Device make is filled from SystemInfo.deviceType, Unity's device category such as
            // Handheld or Desktop.
            reserved.Add(JsonKeys.COMMON_PARAMETER_DEVICE_MAKE, SystemInfo.deviceType.ToString()); reserved.Add(JsonKeys.COMMON_PARAMETER_DEVICE_MODEL, SystemInfo.deviceModel.ToString());
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android )
            {
                reserved.Add(JsonKeys.COMMON_PARAMETER_DEVICE_NAME, SystemInfo.deviceName.ToString());
            }
            else
            {
                reserved.Add(JsonKeys.COMMON_PARAMETER_DEVICE_NAME, "PC");
            }
            

            // The mapping gives iOS and Android by name, Editor only for the Windows and macOS
            // editors, and Facebook_Arcade for every other platform, including standalone desktop
            // builds.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                reserved.Add(JsonKeys.COMMON_PARAMETER_OS_PLATFORM, "iOS");
            }
            else
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    reserved.Add(JsonKeys.COMMON_PARAMETER_OS_PLATFORM, "Android");
                }
                else
                {
                    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                    {
                        reserved.Add(JsonKeys.COMMON_PARAMETER_OS_PLATFORM, "Editor");
                    }
                    else
                    {
                        reserved.Add(JsonKeys.COMMON_PARAMETER_OS_PLATFORM, "Facebook_Arcade");
                    }
                }
            }

            reserved.Add(JsonKeys.COMMON_PARAMETER_OS_NAME, SystemInfo.operatingSystem.ToString());
            reserved.Add(JsonKeys.COMMON_PARAMETER_SDK_VERSION, NxAnalytics.SDK_VERSION);
            // Reads back the config_version value that the client config stored under this key.
            reserved.Add(JsonKeys.COMMON_PARAMETER_SDK_VERSION_CONFIG, clientAnalyticsConfig.getConfigValue(JsonKeys.COMMON_PARAMETER_SDK_VERSION_CONFIG));
            return reserved;
        }
    }
}
