using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PelmeDor.Mobile.Common.Device
{
    /// <summary>
    /// The program's device class for every supported handheld: its id and power settings come
    /// from Windows CE's coredll, its data connection from the connection manager (cellcore).
    /// </summary>
    public class HandheldDevice : IDevice
    {
        private const uint IOCTL_HAL_GET_DEVICEID = 0x01010054;
        private const uint SPI_SETBATTERYIDLETIMEOUT = 251;
        private const uint SPI_GETBATTERYIDLETIMEOUT = 252;
        private const uint CONNMGR_PARAM_GUIDDESTNET = 0x1;
        private const uint CONNMGR_PRIORITY_USERINTERACTIVE = 0x08000;
        private const uint CONNECT_TIMEOUT_MILLISECONDS = 30000;
        // IID_DestNetInternet: the connection manager's "The Internet" destination.
        private static readonly Guid DestNetInternet = new Guid("436ef144-b4fb-4863-a041-8f905a62c572");

        [StructLayout(LayoutKind.Sequential)]
        private struct CONNMGR_CONNECTIONINFO
        {
            public uint cbSize;
            public uint dwParams;
            public uint dwFlags;
            public uint dwPriority;
            public int bExclusive;
            public int bDisabled;
            public Guid guidDestNet;
            public IntPtr hWnd;
            public uint uMsg;
            public IntPtr lParam;
            public uint ulMaxCost;
            public uint ulMinRcvBw;
            public uint ulMaxConnLatency;
        }

        [DllImport("coredll.dll")]
        private static extern bool KernelIoControl(uint dwIoControlCode, IntPtr lpInBuf, uint nInBufSize, byte[] lpOutBuf, uint nOutBufSize, ref uint lpBytesReturned);

        [DllImport("coredll.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);

        [DllImport("cellcore.dll")]
        private static extern int ConnMgrEstablishConnectionSync(ref CONNMGR_CONNECTIONINFO pConnInfo, out IntPtr phConnection, uint dwTimeout, out uint pdwStatus);

        [DllImport("cellcore.dll")]
        private static extern int ConnMgrReleaseConnection(IntPtr hConnection, int lCache);

        private readonly DeviceFactory.DeviceType deviceType;
        private IntPtr connection = IntPtr.Zero;
        private int idleTimeoutSeconds;

        public HandheldDevice(DeviceFactory.DeviceType deviceType)
        {
            this.deviceType = deviceType;
        }

        public DeviceFactory.DeviceType DeviceType
        {
            get { return deviceType; }
        }

        public string DeviceID
        {
            get
            {
                byte[] id = new byte[256];
                uint length = 0;
                if (!KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, id, (uint)id.Length, ref length))
                    throw new Exception("Cannot read the device id");
                return Encoding.ASCII.GetString(id, 0, (int)length);
            }
        }

        public bool AutoPowerOffEnabled
        {
            get
            {
                int timeout = 0;
                SystemParametersInfo(SPI_GETBATTERYIDLETIMEOUT, 0, ref timeout, 0);
                return timeout != 0;
            }
            set
            {
                int unused = 0;
                SystemParametersInfo(SPI_SETBATTERYIDLETIMEOUT, value ? (uint)idleTimeoutSeconds : 0, ref unused, 0);
            }
        }

        /// <summary>
        /// Remembers the idle time-out so that DeInitialise can restore it.
        /// </summary>
        public void Initialise()
        {
            SystemParametersInfo(SPI_GETBATTERYIDLETIMEOUT, 0, ref idleTimeoutSeconds, 0);
        }

        public void DeInitialise()
        {
            AutoPowerOffEnabled = idleTimeoutSeconds != 0;
        }

        public bool Connect()
        {
            CONNMGR_CONNECTIONINFO info = new CONNMGR_CONNECTIONINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.dwParams = CONNMGR_PARAM_GUIDDESTNET;
            info.dwPriority = CONNMGR_PRIORITY_USERINTERACTIVE;
            info.guidDestNet = DestNetInternet;
            uint status;
            IntPtr handle;
            if (ConnMgrEstablishConnectionSync(ref info, out handle, CONNECT_TIMEOUT_MILLISECONDS, out status) != 0)
                return false;
            connection = handle;
            return true;
        }

        public void Disconnect()
        {
            if (connection != IntPtr.Zero)
                ConnMgrReleaseConnection(connection, 0);
            connection = IntPtr.Zero;
        }

        public void MakeFullScreen(Form form, bool fullScreen)
        {
            form.FormBorderStyle = FormBorderStyle.None;
            form.WindowState = fullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
        }
    }
}
