using System;

namespace PelmeDor.Mobile.Common.Device
{
    public static class DeviceInfo
    {
        /// <summary>
        /// True when running on the Windows CE platform.
        /// </summary>
        public static bool IsWindowsMobile
        {
            get { return Environment.OSVersion.Platform == PlatformID.WinCE; }
        }
    }
}
