using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace IxroVex.RFID
{
    /// <summary>
    /// This class allows the .NET application to control the RFID driver.
    /// </summary>
    public class RFIDDriver
    {
        private const uint TEK_CTL_CODE_FILE_DEVICE_RFID = 0x00008200;
        private const int INVALID_HANDLE_VALUE = -1;

        /*
         * Define the access type
         */
        private const uint GENERIC_READ     =0x80000000;//2147483648
        private const uint GENERIC_WRITE    =0x40000000;//1073741824
        private const uint GENERIC_EXECUTE  =0x20000000;//536870912
        private const uint GENERIC_ALL      =0x10000000;//268435456

        /*
         * Define file sharing mode
         */
        private const uint FILE_SHARE_READ      =0x00000001;
        private const uint FILE_SHARE_WRITE     =0x00000002;
        private const uint FILE_SHARE_DELETE    =0x00000004;

        /*
         * Define file creation options
         */
        private const uint CREATE_NEW           =0x00000001;
        private const uint CREATE_ALWAYS        =0x00000002;
        private const uint OPEN_EXISTING        =0x00000003;
        private const uint OPEN_ALWAYS          =0x00000004;
        private const uint TRUNCATE_EXISTING    =0x00000005;

        /*
         * Define the buffering methode type
         */
        private const uint METHOD_BUFFERED=0;
        private const uint METHOD_IN_DIRECT=1;
        private const uint METHOD_OUT_DIRECT=2;
        private const uint METHOD_NEITHER=3;

        /*
         * Define the access permission type for IOCTLs
         */
        private const uint FILE_ANY_ACCESS=0;
        private const uint FILE_SPECIAL_ACCESS=0;
        private const uint FILE_READ_ACCESS=1;
        private const uint FILE_WRITE_ACCESS=2;


        //Platform detection
        private const uint SPI_GETPLATFORMTYPE = 0x0101;
        private const uint SPI_GETOEMINFO = 0x0102;

        private bool _IsEnabled=false;

        protected string RFIDDeviceKey = "";

        [DllImport("coredll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern IntPtr CreateFile(
        System.String lpFileName,       // file name
        System.UInt32 dwDesiredAccess,  // access mode
        System.UInt32 dwShareMode,      // share mode
        System.IntPtr lpSecurityAttributes, // SD
        System.UInt32 dwCreationDisposition,// how to create
        System.UInt32 dwFlagsAndAttributes, // file attributes
        System.IntPtr hTemplateFile         // handle to template file
        );

        [DllImport("coredll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool DeviceIoControl(
            System.IntPtr hDevice,          // device handle
            System.Int32 dwIoControlCode,   // IO control code
            [In] System.Int32[] inBuffer,   // in buffer
            System.Int32 nInBufferSize,     // size of in buffer
            [Out] System.Int32[] outBuffer, // out buffer
            System.Int32 nOutBufferSize,    // size of out buffer
            ref System.Int32 pBytesReturned,// bytes returned
            System.IntPtr lpOverlapped      // overlapped
        );

        /// <summary>
        /// The three codes differ only in the function number (2561, 2562, 2563), giving
        /// 0x82002807, 0x8200280B and 0x8200280F. They are computed for each instance by the static
        /// helper.
        /// </summary>
        private int IOCTL_ENABLE_RFID_CONNECTION = CTL_CODE(TEK_CTL_CODE_FILE_DEVICE_RFID, 2561, METHOD_NEITHER, FILE_ANY_ACCESS);
        private int IOCTL_DISABLE_RFID_CONNECTION = CTL_CODE(TEK_CTL_CODE_FILE_DEVICE_RFID, 2562, METHOD_NEITHER, FILE_ANY_ACCESS);
        private int IOCTL_GET_COM_PORT_NUMBER=CTL_CODE(TEK_CTL_CODE_FILE_DEVICE_RFID, 2563, METHOD_NEITHER, FILE_ANY_ACCESS);

        [DllImport("coredll.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// The device search type enum - with no reference
        /// </summary>
        private enum DeviceSearchType : int
        {
            /// <summary>
            /// Search for devices by legacy name.
            /// </summary>
            DeviceSearchByLegacyName = 0,

            /// <summary>
            /// Search for devices by device name.
            /// </summary>
            DeviceSearchByDeviceName = 1,

            /// <summary>
            /// Search for devices by bus name
            /// </summary>
            DeviceSearchByBusName = 2,

            /// <summary>
            /// Search for device by GUID
            /// </summary>
            DeviceSearchByGuid = 3,

            /// <summary>
            /// Search for device by Parent.
            /// </summary>
            DeviceSearchByParent = 4
        }

        /// <summary>
        /// The device management structure with no reference
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEVMGR_DEVICE_INFORMATION
        {
            /// <summary>
            /// Size of this structure.
            /// </summary>
            public uint dwSize;

            /// <summary>
            /// Device handle.
            /// </summary>
            public IntPtr hDevice;

            /// <summary>
            /// Parent device handle.
            /// </summary>
            public IntPtr hParentDevice;

            /// <summary>
            /// Legacy name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string szLegacyName;

            /// <summary>
            /// Device key.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDeviceKey;

            /// <summary>
            /// Device name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDeviceName;

            /// <summary>
            /// Bus name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szBusName;
        }

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr FindFirstDevice(DeviceSearchType searchType,IntPtr searchParam,ref DEVMGR_DEVICE_INFORMATION pdi);

        [DllImport("coredll.dll")]
        static extern bool FindClose(IntPtr hFindFile);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern int GetLastError();

        [DllImport("coredll.dll")]
        static extern bool SystemParametersInfo(uint uiAction, uint uiParam,StringBuilder pvParam,uint fWinIni);

        /// <summary>
        /// Instantiate the RFID driver with the object
        /// </summary>
        public RFIDDriver()
        {
            // All registry reads use HKLM\SOFTWARE\IxroVex\ followed by this key.
            RFIDDeviceKey = "RFIDDevice";
        }

        /// <summary>
        /// Instantiate the RFID driver with a specific number (used in case of multiple connections)
        /// </summary>
        /// <param name="driverNumber">the specified number</param>
        public RFIDDriver(int driverNumber)
        {
            // Only 2 and 3 are accepted; the default constructor covers the first reader. Example:
            // 3 selects HKLM\SOFTWARE\IxroVex\RFIDDevice3.
            if ((driverNumber >= 2) && (driverNumber <= 3))
            {
                RFIDDeviceKey = "RFIDDevice" + driverNumber;
            }
            else
                throw new ArgumentException("Valid values are 2 or 3");
        }


        /// <summary>
        /// If the port is open or not
        /// </summary>
        private bool IsOpen
        {
            get
            {
                // Both zero (never opened, or closed) and INVALID_HANDLE_VALUE count as not open.
                return (false == hMSD.Equals(IntPtr.Zero)) && (false == hMSD.Equals((IntPtr)INVALID_HANDLE_VALUE));
            }
        }

        /// <summary>
        /// If the port is successfully enabled or not
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
        }
		
        /// <summary>
        /// If the connection is installed or not
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                bool tempbool = false;
                try
                {
                    // CheckStatus throws on any failed step. This includes a missing registry key
                    // (OpenSubKey returns null, so GetValue throws), a missing or non-integer
                    // ConnectionType, or a missing DLL. All of these read as "not installed".
                    CheckStatus();
					
                    tempbool = true;
                }
                catch (Exception)
                {
                    tempbool = false;
                }
                return tempbool;
            }
        }
		
        /// <summary>
        /// The com port used by the connection
        /// </summary>
        public int ComPort
        {
            get
            {
                // Checks run in the order installed, enabled, open. Each failure throws its own
                // code rather than returning a default port.
                if (IsInstalled)
                {
                    if (IsEnabled)
                    {

                        if (IsOpen)
                        {
                            // No input is sent. The single output slot receives the port number on
                            // success or an error code on failure.
                            int inSizeBuffer = 0;
                            int[] inBuffer = { };

                            int outSizeBuffer = 1;
                            int[] outBuffer = new int[outSizeBuffer];

                            int bytesReturned = 0;

                            // On failure the output slot is read as the error code, not the
                            // last-error value. A zero left there is reported as a version
                            // mismatch, and any other value is passed on as the driver's own code.
                            if (false == DeviceIoControl(hMSD, IOCTL_GET_COM_PORT_NUMBER, inBuffer, inSizeBuffer, outBuffer, outSizeBuffer, ref bytesReturned, IntPtr.Zero))
                            {
                                //Error CODE may not be updated in all DLLs !!!
                                if (outBuffer[0] == 0)
                                {
                                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_VERSION_INCOMPATIBILITY);
                                }
                                else throw new RFIDDriverException(outBuffer[0]);
                            }
                            return outBuffer[0];
                        }
                        else
                            throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_GETTING_CONNECTION_NUMBER);
                    }
                    else
                        throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_ENABLED);
                }
                else
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);
            }
        }
		
        /// <summary>
        /// The name of the RFID module
        /// </summary>
        public string Reference
        {
            get
            {
                // IsInstalled opens the same key first, so a missing key surfaces as "not
                // installed" instead of a null reference here.
                if (IsInstalled)
                {
                    string key="SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
                    string subkey = "Name";
                    string tempstr = "";
                    using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                    {
                        tempstr=(string)tempkey.GetValue(subkey);
                    }
                    if (tempstr==null)
                        throw new Exception("Impossible to get the Product Reference");

                    return tempstr;
                }
                else
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);

            }
        }
		
        /// <summary>
        /// The frequency range of the RFID module
        /// </summary>
        public string Frequency
        {
            get
            {
                if (IsInstalled)
                {

                    string key="SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
                    string subkey = "FrequencyType";
                    string tempstr = "";
                    using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                    {
                        tempstr = (string)tempkey.GetValue(subkey);
                    }
                    if (tempstr == null)
                        throw new Exception("Impossible to get the frequency");

                    return tempstr;
                }
                else
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);
            }
        }
        /// <summary>
        /// The supplier name of the RFID solution
        /// </summary>
        public string Supplier
        {
            get
            {
                if (IsInstalled)
                {
                    string key="SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
                    string subkey = "Supplier";
                    string tempstr = "";
                    using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                    {
                        tempstr = (string)tempkey.GetValue(subkey);
                    }
                    if (tempstr == null)
                        throw new Exception("Impossible to get the supplier name");

                    return tempstr;
                }
                else
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);
            }
        }
		
        /// <summary>
        /// The RFID module name
        /// </summary>
        public string Module
        {
            get
            {
                if (IsInstalled)
                {

                    string key="SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
                    string subkey = "Module";
                    string tempstr = "";
                    using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                    {
                        tempstr=(string)tempkey.GetValue(subkey );
                    }
                    if (tempstr==null)
                        throw new Exception("Impossible to get the RFID module name");

                    return tempstr;
                }
                else
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);
            }
        }
        /// <summary>
        /// The version of the current library
        /// </summary>
        public Version LibraryVersion
        {
            get
            {
                // Reports this assembly's version and needs no installed driver, unlike the other
                // info properties.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }
		
        /// <summary>
        /// The DLL version of the driver
        /// </summary>
        public Version DriverVersion
        {
            get
            {
                if (IsInstalled)
                {

                    string key="SOFTWARE\\IxroVex\\" + RFIDDeviceKey;

                    string subkey = "DllVersion";
                    string tempstr = "";
                    using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                    {
                        tempstr = (string)tempkey.GetValue(subkey);

                        // A missing DllVersion throws RFIDDriverException, unlike the other info
                        // properties, which throw a plain Exception.
                        if (tempstr == null)
                            throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_GETTING_INFORMATION);
                    }
                    // Version needs at least major and minor parts. "1.2.3" parses, while "1" or a
                    // non-numeric string throws.
                    return new Version(tempstr);
                }
                else
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);
            }
        }

        private static int CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            // Worked example for the enable code: 0x8200 << 16 is 0x82000000, 2561 << 2 is 0x2804,
            // and METHOD_NEITHER adds 3, giving 0x82002807. Bit 31 is set, so the result is a
            // negative int; shift operators never raise overflow, so this also holds in checked
            // builds.
            return (((int)(DeviceType ) << 16) | ((int)(Access ) << 14) | ((int)(Function ) << 2) | (int)(Method ));
        }

        private void Open(int connectionNumber)// throws RFIDDriverException
        {
            // Share mode 0 requests no sharing. Example: connection number 3 opens "RFD3:".
            hMSD = CreateFile(String.Format("RFD{0}:",connectionNumber), GENERIC_EXECUTE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // Only INVALID_HANDLE_VALUE is treated as a failure here, while IsOpen also treats
            // zero as closed.
            if (hMSD.Equals((IntPtr)INVALID_HANDLE_VALUE))
            {
                throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_OPENING_DRIVER);
            }
        }

        private void Close()// throws RFIDDriverException
        {
            // If CloseHandle fails, the exception leaves hMSD unchanged. Otherwise the handle is
            // always reset to zero, even when it was never open.
            if (IsOpen)
                if (!CloseHandle(hMSD))
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_CLOSING_DRIVER);
            hMSD = IntPtr.Zero;
        }

        private int GetConnectionNumber()// throws RFIDDriverException
        {
            string key="SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
            using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                // A missing value defaults to 0, which is rejected, so 0 is never used as a
                // connection number.
                int temp = (int)tempkey.GetValue("ConnectionType", 0);
                if (temp == 0)
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_GETTING_CONNECTION_NUMBER);
                return temp;
            }
        }

        private IntPtr ResearchDevice(string searchParamString)
        {
            DeviceSearchType searchType = DeviceSearchType.DeviceSearchByDeviceName;
            DEVMGR_DEVICE_INFORMATION pdi = new DEVMGR_DEVICE_INFORMATION();
            pdi.dwSize = (uint)Marshal.SizeOf(pdi);
            IntPtr searchParam = Marshal.StringToBSTR(searchParamString);
            GetLastError();
            IntPtr device = FindFirstDevice(searchType, searchParam, ref pdi);
            Marshal.FreeBSTR(searchParam);
            if ((int)device == INVALID_HANDLE_VALUE)
            {
                int lastError = GetLastError();
                // Error 18 is the Win32 "no more files" result, which FindFirstDevice gives when
                // nothing matches. It is treated as "not installed" rather than as a search
                // failure, so Zero is returned.
                if (lastError == 18)
                {
                    return IntPtr.Zero;
                }
                throw new Exception("Search failure! Error " + lastError + ".\r\n" +
                    "Use this template 'COM*' to search serial device.");
            }
            else
            {
                FindClose(device);
                return pdi.hDevice;
            }
        }

        /// <summary>
        /// Enable the currentconnection
        /// </summary>
        public void Enable()// throws RFIDDriverException
        {
            // State changes only after the IOCTL succeeds. If it fails, the handle stays open and
            // _IsEnabled stays false, so a retry skips Open and reuses the same handle.
            if (_IsEnabled)
                throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_ALREADY_ENABLED);
            int connectionNumber = GetConnectionNumber();
            // Open is skipped when a handle is already held, for example after a failed enable.
            if (!IsOpen)
                Open(connectionNumber);
            if (IsOpen)
            {
                int outSizeBuffer = 1;
                int[] outBuffer = new int[outSizeBuffer];

                int bytesReturned = 0;

                if (false == DeviceIoControl(hMSD, IOCTL_ENABLE_RFID_CONNECTION, null, 0, outBuffer, outSizeBuffer, ref bytesReturned, IntPtr.Zero))
                {
                    throw new RFIDDriverException(outBuffer[0]);
                }
            }
            else
                throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_OPEN);

            _IsEnabled = true;
        }
		
        /// <summary>
        /// Disable the current connection
        /// </summary>
        public void Disable()// throws RFIDDriverException
        {
            // Every path out of Disable closes the handle, including calls made while not enabled.
            if (!_IsEnabled)
            {
                Close();
                throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_ALREADY_DISABLED);
            }
            if (IsOpen)
            {
                int inSizeBuffer = 0;
                int[] inBuffer = { };

                int outSizeBuffer = 1;
                int[] outBuffer = new int[outSizeBuffer];

                int bytesReturned = 0;

                if (false == DeviceIoControl(hMSD, IOCTL_DISABLE_RFID_CONNECTION, inBuffer, inSizeBuffer, outBuffer, outSizeBuffer, ref bytesReturned, IntPtr.Zero))
                {
                    // The handle is closed here but _IsEnabled stays true. The next Disable then
                    // finds no open handle and throws RFID_ERR_DRIVER_NOT_OPEN, and Enable throws
                    // RFID_ERR_ALREADY_ENABLED.
                    Close();
                    throw new RFIDDriverException(outBuffer[0]);
                }

            }
            else
            {
                Close();
                throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_OPEN);
            }
            Close();

            // Cleared only after both the disable IOCTL and the close succeed.
            _IsEnabled = false;
        }

        private string CheckStatus()// throws Exception
        {
            string tempstr ="";
            string key = "SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
            using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                tempstr = (string)tempkey.GetValue("Name");

                if (tempstr == null)
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);

                // The value must be stored as a DWORD. A missing value or a string makes this cast
                // throw, which IsInstalled reports as false.
                int id = (int)tempkey.GetValue("ConnectionType");

                string fileName = (string)tempkey.GetValue("DllName");
                // Only the Windows folder is checked, so a DLL placed elsewhere counts as missing.
                if (!File.Exists("\\Windows\\" + fileName))
                {
                    throw new Exception("'" + fileName + "' not installed");
                }

                // The device-manager name has no trailing colon, unlike the name passed to
                // CreateFile. Example: ConnectionType 2 searches for "RFD2" and Open uses "RFD2:".
                if (ResearchDevice(String.Format("RFD{0}", id)) == IntPtr.Zero)
                    throw new RFIDDriverException(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED);

                return tempstr;
            }
        }

        /// <summary>
        /// Get some information about registry and driver.
        /// </summary>
        public List<string> GetInfos() // throw Exception
        {
            List<string> infos = new List<string>();
            string tempstr1 = "";
            string tempstr2 = "";
            int tempId = 0;
            string caption = "";
            string key = "SOFTWARE\\IxroVex\\" + RFIDDeviceKey;
            using (Microsoft.Win32.RegistryKey tempkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                caption = "Name";
                tempstr1 = (string)tempkey.GetValue(caption);
                // Missing values are listed as "(null)" rather than skipped, so the labels always
                // appear in the same order.
                infos.Add(caption + ": " + (tempstr1 != null ? tempstr1 : "(null)"));

                caption = "FrequencyType";
                tempstr1 = (string)tempkey.GetValue(caption);
                infos.Add(caption + ": " + (tempstr1 != null ? tempstr1 : "(null)"));

                caption = "Supplier";
                tempstr1 = (string)tempkey.GetValue(caption);
                infos.Add(caption + ": " + (tempstr1 != null ? tempstr1 : "(null)"));

                caption = "Module";
                tempstr1 = (string)tempkey.GetValue(caption);
                infos.Add(caption + ": " + (tempstr1 != null ? tempstr1 : "(null)"));

                caption = "DllName";
                tempstr2 = (string)tempkey.GetValue(caption);
                infos.Add(caption + ": " + (tempstr2 != null ? tempstr2 : "(null)"));

                caption = "ConnectionType";
                if (tempkey.GetValue(caption) != null)
                {
                    tempId = (int)tempkey.GetValue(caption);
                    // A stored 0 is also shown as "(null)", matching how GetConnectionNumber
                    // rejects it.
                    infos.Add(caption + ": " + (tempId != 0 ? tempId.ToString() : "(null)"));
                }
                else
                    infos.Add(caption + ": (null)");

                // The DLL presence line appears only when DllName is set.
                if (tempstr2 != null)
                {
                    infos.Add(File.Exists("\\Windows\\" + tempstr2) ? tempstr2 + ": Installed" : tempstr2 + ": Not installed");
                }

                // vport.dll is only reported for connection types 2 and 3.
                if (tempId == 2 || tempId == 3)
                {
                    infos.Add(File.Exists("\\Windows\\vport.dll") ? "vport.dll: Installed" : "vport.dll: Not installed");
                }
                return infos;
            }
        }

        private string Platform
        {
            get
            {
                StringBuilder str = new StringBuilder(200);
                // Both the buffer and the size passed are 200 characters. The call's result is not
                // checked, so a failed call leaves the builder empty.
                SystemParametersInfo(SPI_GETOEMINFO, 200, str, 0);
                string ptype = str.ToString();
                // The checks run in order and the first substring found wins. Anything else,
                // including an empty result, maps to "Unsupported".
                if (ptype.IndexOf("7527") != -1)
                {
                    ptype = "WAP";
                }
                else if (ptype.IndexOf("7505") != -1)
                {
                    ptype = "IKON";
                }
                else if (ptype.IndexOf("PX750") != -1)
                {
                    ptype = "NEO";
                }
                else if (ptype.IndexOf("7545") != -1)
                {
                    ptype = "OMNII";
                }
                else
                {
                    ptype = "Unsupported";
                }
                return ptype;
            }
        }

        // define the file handle to re-direct application
        private IntPtr hMSD = IntPtr.Zero;
        private string platform="";
    };

    /// <summary>
    /// Exception class
    /// </summary>
    public class RFIDDriverException : Exception
    {
        private readonly int _code;
        /// <summary>
        /// The error code returned
        /// </summary>
        public int Code
        {
            get
            {
                return _code;
            }
        }

        private readonly string _message;
        /// <summary>
        /// The error message sent
        /// </summary>
        public override string Message
        {
            get
            {
                // Returns the enum member's name (or the number) set by the constructors, not a
                // message passed to the base class.
                return _message;
            }
        }

        private readonly RFIDDriverMessages _rfidDriverMessage;
        /// <summary>
        /// The error message sent
        /// </summary>
        public RFIDDriverMessages RFIDDriverMessage
        {
            get
            {
                return _rfidDriverMessage;
            }
        }


        /// <summary>
        /// Called by the driver to send a code exception, use ie RFIDDriverException.code to get the code value
        /// </summary>
        /// <param name="Code">the code</param>
        public RFIDDriverException(int Code)
        {
            this._code = Code;
            // For a code with no matching enum member, Convert.ToString gives the number itself.
            // Example: 42 becomes "42".
            this._message = Convert.ToString((RFIDDriverMessages)Code);
            this._rfidDriverMessage = (RFIDDriverMessages)_code;
        }

        /// <summary>
        /// used by the driver to send a code exception, use ie RFIDDriverException.RFIDDriverMessage to get the enum value
        /// </summary>
        /// <param name="RFIDDriverMessage">the messages</param>
        public RFIDDriverException(RFIDDriverMessages RFIDDriverMessage)
        {
            this._code = (int)RFIDDriverMessage;
            this._message = Convert.ToString(RFIDDriverMessage);
            this._rfidDriverMessage = RFIDDriverMessage;
        }
    }

    /// <summary>
    /// List codes for the exceptions
    /// </summary>
    public enum RFIDDriverMessages
    {
        /// <summary>
        /// success
        /// </summary>
        RFID_SUCCESS = 0,

        /// <summary>
        /// impossible to open the driver, it is already used
        /// </summary>
        RFID_ERR_OPENING_DRIVER = 1,

        /// <summary>
        /// impossible to close the driver, has not been opened correctly
        /// </summary>
        RFID_ERR_CLOSING_DRIVER = 2,

        /// <summary>
        /// impossible to connect to driver
        /// </summary>
        RFID_ERR_DRIVER_NOT_OPEN = 3,

        /// <summary>
        /// impossible to get the connection number, the registry information is incorrect
        /// </summary>
        RFID_ERR_GETTING_CONNECTION_NUMBER = 4,

        /// <summary>
        /// impossible to enable the driver, the connection is already seen as up
        /// </summary>
        RFID_ERR_ALREADY_ENABLED = 5,

        /// <summary>
        /// impossible to disable the driver, the connection is already seen as down
        /// </summary>
        RFID_ERR_ALREADY_DISABLED = 6,

        /// <summary>
        /// the driver must be enabled to perform this action
        /// </summary>
        RFID_ERR_DRIVER_NOT_ENABLED = 7,

        /// <summary>
        /// impossible to get the information in the registry
        /// </summary>
        RFID_ERR_GETTING_INFORMATION = 8,

        /// <summary>
        /// the version of the driver is incompatible with this library
        /// </summary>
        RFID_ERR_VERSION_INCOMPATIBILITY = 9,

        /// <summary>
        /// an unknown error occur in the driver
        /// </summary>
        RFID_ERR_UNKNOWN = 10,

        /// <summary>
        /// The xMod is not configurated
        /// </summary>
        RFID_ERR_CONFIGURING_XMOD = 50,

        /// <summary>
        /// The xMod is not powered or there is a enable timeout
        /// </summary>
        RFID_ERR_POWERING_XMOD = 51,




        /// <summary>
        /// the supplier could not power the USB connection
        /// </summary>
        RFID_ERR_POWERING_USB = 100,

        /// <summary>
        /// the supplier could not find any serial devices, and the USB device declared may not be connected
        /// </summary>
        RFID_ERR_NO_USB_READER_FOUND = 101,

        /// <summary>
        /// the supplier could not find the real port driving the USB device
        /// </summary>
        RFID_ERR_DETECTING_REAL_PORT = 102,

        /// <summary>
        /// the vport driver could not be activated
        /// </summary>
        RFID_ERR_ACTIVATING_VIRTUAL_PORT = 103,

        /// <summary>
        /// the vport driver could not be deactivated
        /// </summary>
        RFID_ERR_DEACTIVATING_VIRTUAL_PORT = 104,






        /// <summary>
        /// the driver is not installed
        /// </summary>
        RFID_ERR_DRIVER_NOT_INSTALLED = 999
    }
}
