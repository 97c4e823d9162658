/*
 * Provides static read-only accessors for phone facts exposed by the platform's
 * DeviceExtendedProperties and UserExtendedProperties stores: maker, model name, unique ID,
 * firmware and hardware versions, memory figures and the anonymous user ID. Each accessor asks its
 * store for one key. When the key is absent it falls back to an empty string, null, 0 or Version
 * 0.0, so callers need not handle a missing entry.
 */
using System;
using Microsoft.Phone.Info;

namespace Wellevio
{
    /// <summary>
    /// 提供对本手机信息的访问接口
    /// </summary>
    public class DeviceInfo
    {

        /// <summary>
        /// The anonymous ID is taken as a 32-character slice that starts after the first 2
        /// characters of the stored ANID value.
        /// </summary>
        private static readonly int ANIDLength = 32;
        private static readonly int ANIDOffset = 2;

        public static string GetManufacturer()
        {
            string ret = string.Empty;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("DeviceManufacturer",
                out temp))
            {
                ret = temp.ToString();
            }
            return ret;
        }

        public static string GetDeviceName()
        {
            string ret = string.Empty;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("DeviceName",
                out temp))
            {
                ret = temp.ToString();
            }
            return ret;
        }

        public static byte[] GetDeviceUniqueID()
        {
            byte[] ret = null;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId",
                out temp))
            {
                // The stored value is cast directly to a byte array, so an entry of any other type
                // would throw InvalidCastException.
                ret = (byte[])temp;
            }

            return ret;
        }

        public static Version GetDeviceFirmwareVersion()
        {
            string szVersion = string.Empty;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("DeviceFirmwareVersion",
                out temp))
            {
                szVersion = temp.ToString();
            }

            // An absent key gives Version 0.0. A present value is parsed by the Version
            // constructor, which throws for text it cannot parse, such as a single number with no
            // minor part.
            Version ret = szVersion == string.Empty ? new Version() : new Version(szVersion);

            return ret;
        }

        public static Version GetDeviceHardwareVersion()
        {
             string szVersion = string.Empty;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("DeviceHardwareVersion",
                out temp))
            {
                szVersion = temp.ToString();
            }

            // Uses the same fallback and parsing as the firmware version.
            Version ret = szVersion == string.Empty ? new Version() : new Version(szVersion);

            return ret;
        }

        public static long GetDeviceTotalMemory()
        {
            long ret = 0;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("DeviceTotalMemory",
                out temp))
            {
                // Convert.ToInt64 accepts whatever boxed numeric type the store returns. An absent
                // key leaves the result at 0.
                ret = Convert.ToInt64(temp);
            }

            return ret;
        }

        public static long GetApplicationCurrentMemoryUsage()
        {
            long ret = 0;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("ApplicationCurrentMemoryUsage",
                out temp))
            {
                ret = Convert.ToInt64(temp);
            }

            return ret;
        }

        public static long GetApplicationPeakMemoryUsage()
        {
            long ret = 0;
            object temp;
            if (DeviceExtendedProperties.TryGetValue("ApplicationPeakMemoryUsage",
                out temp))
            {
                ret = Convert.ToInt64(temp);
            }

            return ret;
        }

        public static string GetWindowsLiveAnonymousID()
        {
            string userId = string.Empty;
            object value;
            // The value must exist, be non-null and have at least 34 characters; otherwise an
            // empty string is returned. For a 40-character value, the result is characters 2
            // through 33.
            if (UserExtendedProperties.TryGetValue("ANID", out value)
                && null != value &&
                value.ToString().Length >= (ANIDLength + ANIDOffset)
                )
            {
                userId = value.ToString().Substring(ANIDOffset, ANIDLength);
            }

            return userId;
        }
    }
}
