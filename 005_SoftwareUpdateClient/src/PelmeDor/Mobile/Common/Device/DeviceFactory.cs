namespace PelmeDor.Mobile.Common.Device
{
    public static class DeviceFactory
    {
        public enum DeviceType
        {
            Unsupported,
            Casio,
            Psion,
        }

        /// <summary>
        /// The device for the type, or null for an unsupported one.
        /// </summary>
        public static IDevice GetDevice(DeviceType deviceType)
        {
            return deviceType == DeviceType.Unsupported ? null : new HandheldDevice(deviceType);
        }

        /// <summary>
        /// Maps the platform name to a device type: one naming Psion or Casio (in any case) is that
        /// device, any other is unsupported.
        /// </summary>
        public static DeviceType GetDeviceTypeFromPlatformName(string platformName)
        {
            string name = (platformName ?? "").ToUpperInvariant();
            if (name.Contains("PSION"))
                return DeviceType.Psion;
            if (name.Contains("CASIO"))
                return DeviceType.Casio;
            return DeviceType.Unsupported;
        }
    }
}
