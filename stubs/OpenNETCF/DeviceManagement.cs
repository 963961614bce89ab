// Stand-in for OpenNETCF's DeviceManagement (not served here): only PlatformName, which the
// Software Update Client calls. It asks Windows CE's coredll for the platform type string.
using System.Runtime.InteropServices;
using System.Text;

namespace OpenNETCF.WindowsCE
{
    public static class DeviceManagement
    {
        private const uint SPI_GETPLATFORMTYPE = 0x0101;

        [DllImport("coredll.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

        /// <summary>
        /// The platform type, e.g. "PocketPC"; empty when the call fails.
        /// </summary>
        public static string PlatformName
        {
            get
            {
                StringBuilder name = new StringBuilder(200);
                SystemParametersInfo(SPI_GETPLATFORMTYPE, 200, name, 0);
                return name.ToString();
            }
        }
    }
}
