using System;
using System.Runtime.InteropServices;
using System.Text;
using PelmeDor.Mobile.Common.Device;

namespace PelmeDor.Mobile.Devices.Casio.Common
{
    public static class DeviceHelper
    {
        private const uint SPI_GETOEMINFO = 0x0102;

        [DllImport("coredll.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

        /// <summary>
        /// Recognises a Casio handheld from its OEM info; throws on any other device.
        /// </summary>
        public static DeviceFactory.DeviceType GetDeviceType()
        {
            StringBuilder oemInfo = new StringBuilder(200);
            SystemParametersInfo(SPI_GETOEMINFO, 200, oemInfo, 0);
            if (oemInfo.ToString().ToUpperInvariant().Contains("CASIO"))
                return DeviceFactory.DeviceType.Casio;
            throw new NotSupportedException("Not a Casio device: '" + oemInfo + "'");
        }
    }
}
