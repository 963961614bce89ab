/*
 * Exposes a native printer driver library to .NET as static calls that return integer status
 * codes. Callers go through Api, whose methods each forward their arguments to the P/Invoke
 * declaration of the same name in dllApi and return the native result unchanged. Any exception
 * thrown while making the native call, such as the DLL or an entry point failing to load, is
 * caught and returned as Def.FUNCTION_UNSUPPORT instead of propagating. Def holds the constants
 * callers compare results against, and the managed side keeps no state between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Obbetia
{
    /// <summary>
    /// Only a container: it has no members of its own, and all behaviour sits in its nested types.
    /// </summary>
    public class PrinterLibNet
    {
        /// <summary>
        /// Status codes to compare against Api results. The PRN_ values start at 0 for PRN_NORMAL
        /// and rise from there, while FUNCTION_UNSUPPORT is negative, so the value Api substitutes
        /// on an exception cannot be mistaken for any of them.
        /// </summary>
        public class Def
        {
            // 返回值定义	
            public const int FUNCTION_UNSUPPORT = -6;

            // 返回值定义
            public const int PRN_NORMAL	= 0;		// 正常
            public const int PRN_NOTOPEN = 1;	    // 设备未打开
            public const int PRN_DRIVER_NOTEXIST = 2;	// 驱动程序文件不存在
            public const int PRN_ALREADY_OPEN	= 3;	// 设备已经打开
            public const int PRN_NOTFOUND	= 4;	    // 没有相应的设备
            public const int PRN_NOTCHANGE = 5;	// 驱动程序不能调换
            public const int PRN_FILE_NOTEXIST = 6;	// 文件不存在
            public const int PRN_FILEFORMAT_ERROR = 7;	// 文件格式不正确
            public const int PRN_FILEOPEN_ERROR = 8;	// 文件打不开
            public const int PRN_PARAMETER_ERROR = 9;	// 输入参数不合法
            public const int PRN_HARDWARE_ERROR = 10;	// 打印机内部发生错误
            public const int PRN_PLATEN_OPEN = 11;	// 打印机的压纸辊处于打开状态
            public const int PRN_PAPER_END	= 12;	    // 纸张用完
            public const int PRN_VDETP_OCCURRED	= 13;	// 半撕刀动作
            public const int PRN_SUSPEND_OCCURRED = 14;	    // 暂停等待状态
            public const int PRN_HEADTEMP_ERROR	= 15;	// 打印头过热
            public const int PRN_AUTOLOADING = 16;	// 自动装纸状态
            public const int PRN_FEEDKEY_ERROR	= 17;	// 按进纸键失败而发生错误
            public const int PRN_DECODE_ERROR = 19;	// 解码失败而发生错误
        }

        /// <summary>
        /// Every method here follows one pattern: call the dllApi function with the same arguments,
        /// return its result, and turn any thrown exception into Def.FUNCTION_UNSUPPORT. Callers
        /// therefore check an int and need no try block around these calls.
        /// </summary>
        public class Api
        {
            // 连接打印机驱动
            public static int PRNOpen()
            {
                // The initial 0 is never returned, because the try assigns the native result and
                // the catch assigns FUNCTION_UNSUPPORT, so one of the two always overwrites it.
                int nResult = 0;

                // DllImport resolves PrinterLib.dll and the entry point on first use, so a missing
                // DLL or export surfaces here as DllNotFoundException or
                // EntryPointNotFoundException and is caught below.
                try
                {
                    nResult = dllApi.PRNOpen();
                }
                catch (Exception)
                {
                    // Because the catch takes every Exception type, failures other than a missing
                    // function, such as a marshalling error, also come back as this same code, and
                    // the exception detail is discarded.
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                // On success the caller receives whatever integer the native library returned,
                // with no mapping or checking on the managed side.
                return nResult;
            }

            // 断开打印机驱动
            public static int PRNClose()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNClose();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 初始化打印机
            public static int PRNInitializePrinter()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNInitializePrinter();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 打印当前桌面
            public static int PRNPrintScreen()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNPrintScreen();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 打印窗口
            public static int PRNPrintWindow(IntPtr hClientWindow)
            {
                int nResult = 0;

                try
                {
                    // The window handle is sent across as-is, with no managed-side check of its
                    // value.
                    nResult = dllApi.PRNPrintWindow(hClientWindow);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 直接打印字符串
            public static int PRNTextOut(int dwLength, string szTextData)
            {
                int nResult = 0;

                try
                {
                    // dwLength travels separately and is not derived from szTextData here, so the
                    // caller must keep the two consistent. Under CharSet.Ansi the string is
                    // marshalled as narrow ANSI text, where non-ASCII characters can take more
                    // bytes than string.Length counts.
                    nResult = dllApi.PRNTextOut(dwLength, szTextData);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 直接打印图像数据
            public static int PRNImageOut(int dwWidth, int dwHeight, int dwFeedLength, byte[] pbyImageData)
            {
                int nResult = 0;

                try
                {
                    // No length for pbyImageData is passed; only dwWidth, dwHeight and
                    // dwFeedLength travel with the raw array pointer, so the array's size has to
                    // match what those values describe.
                    nResult = dllApi.PRNImageOut(dwWidth, dwHeight, dwFeedLength, pbyImageData);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 直接打印条码
            public static int PRNBarcodeOut(int dwCode, int dwHeight, int dwCheckDigit, 
                int dwFont, int dwLeftMargin, int dwDirection, int dwLength, string szBarcodeData)
            {
                int nResult = 0;

                try
                {
                    // All eight values are forwarded in declaration order, and dwLength again
                    // accompanies szBarcodeData rather than being computed from it.
                    nResult = dllApi.PRNBarcodeOut(dwCode, dwHeight, dwCheckDigit, 
                        dwFont, dwLeftMargin, dwDirection, dwLength, szBarcodeData);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 打印图片文件
            public static int PRNBMPOut(string szFilename)
            {
                int nResult = 0;

                try
                {
                    // The filename is marshalled as an ANSI string, so path characters outside the
                    // system code page may not reach the driver intact.
                    nResult = dllApi.PRNBMPOut(szFilename);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 打印切刀动作
            public static int PRNCheckMarker()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNCheckMarker();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 确认打印机状态
            public static int PRNGetStatus()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNGetStatus();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 获得操作失败返回的详细错误编号 
            public static int PRNGetLastError()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNGetLastError();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 指定打印纸的宽度
            public static int PRNSetPaperWidth(int dwWidth)
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNSetPaperWidth(dwWidth);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 获取打印纸的宽度
            public static int PRNGetPaperWidth(ref int dwWidth)
            {
                int nResult = 0;

                try
                {
                    // If the DLL or entry point cannot be loaded, the native code never runs and
                    // dwWidth keeps the value the caller passed in. Check the return code before
                    // using the width.
                    nResult = dllApi.PRNGetPaperWidth(ref dwWidth);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 设定打印机属性
            public static int PRNSetPrinterProperty(int dwPaperType, int dwDepth, int dwSpeed, 
                int dwAutoloading, int dwAutolodingLength, int dwPreHeat, int dwPrintContinuation)
            {
                int nResult = 0;

                try
                {
                    // Seven unnamed ints cross the boundary by position, so swapping two arguments
                    // still compiles but hands the native side different settings.
                    nResult = dllApi.PRNSetPrinterProperty(dwPaperType, dwDepth, dwSpeed, dwAutoloading, 
                        dwAutolodingLength, dwPreHeat, dwPrintContinuation);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 获得打印机属性
            public static int PRNGetPrinterProperty(ref int pdwPaperType, ref int pdwDepth, ref int pdwSpeed 
                , ref int pdwAutoloading, ref int pdwAutolodingLength, ref int pdwPreHeat, ref int pdwPrintContinuation)
            {
                int nResult = 0;

                try
                {
                    // As with PRNGetPaperWidth, each ref variable keeps the caller's value when
                    // the native function never runs, so read them only after checking nResult.
                    nResult = dllApi.PRNGetPrinterProperty(ref pdwPaperType, ref pdwDepth, ref pdwSpeed, 
                        ref pdwAutoloading, ref pdwAutolodingLength, ref pdwPreHeat, ref pdwPrintContinuation);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // Decoder 初始化
            public static int PRNResetDecoder()
            {
                int nResult = 0;

                try
                {
                    nResult = dllApi.PRNResetDecoder();
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                return nResult;
            }

            // 解码
            public static int PRNDecodeBarcode(out string szBarcodeData)
            {
                // dwDataLen is passed in as 0 and the driver writes back the length it decoded.
                int nResult = 0;
                
                // Because this starts at 0, a call that throws before the driver writes a length
                // leaves the string built below empty.
                int dwDataLen=0;
                // The driver fills this fixed 256-element buffer, and the [Out] attribute on the
                // import copies the native contents back into it after the call.
                char[] szData = new char[256];
                
                try
                {
                    // dwDataLen goes by reference so the driver can report how many characters it
                    // placed in szData. For example, a reported 5 makes the result the first 5
                    // buffer characters.
                    nResult = dllApi.PRNDecodeBarcode(ref dwDataLen, szData);
                }
                catch (Exception)
                {
                    nResult = Def.FUNCTION_UNSUPPORT;
                }

                // Runs on failure too, since it sits after the catch; the string holds the
                // dwDataLen characters the driver reported.
                szBarcodeData = new string(szData, 0, dwDataLen);

                // Check nResult as well, because an empty szBarcodeData by itself cannot tell a
                // failed call apart from a zero-length decode.
                return nResult;
            }

        }

        /// <summary>
        /// Declared without an access modifier, so it is private to PrinterLibNet and reachable
        /// only through Api. Every declaration names its EntryPoint explicitly, so renaming a C#
        /// method here does not change which export it binds to.
        /// </summary>
        class dllApi
        {
            /// <summary>
            /// Without a path, PrinterLib.dll is found through the platform's normal library search
            /// when first called. It must export these names with parameter lists that match the
            /// signatures below.
            /// </summary>
            [DllImport("PrinterLib.dll", EntryPoint = "PRNOpen", CharSet = CharSet.Ansi)]
            public static extern int PRNOpen();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNClose", CharSet = CharSet.Ansi)]
            public static extern int PRNClose();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNInitializePrinter", CharSet = CharSet.Ansi)]
            public static extern int PRNInitializePrinter();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNPrintScreen", CharSet = CharSet.Ansi)]
            public static extern int PRNPrintScreen();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNPrintWindow", CharSet = CharSet.Ansi)]
            public static extern int PRNPrintWindow(IntPtr hClientWindow);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNTextOut", CharSet = CharSet.Ansi)]
            public static extern int PRNTextOut(int dwLength, string szTextData);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNImageOut", CharSet = CharSet.Ansi)]
            public static extern int PRNImageOut(int dwWidth, int dwHeight, int dwFeedLength, byte[] pbyImageData);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNBarcodeOut", CharSet = CharSet.Ansi)]
            public static extern int PRNBarcodeOut(int dwCode, int dwHeight, int dwCheckDigit, 
                             int dwFont, int dwLeftMargin, int dwDirection, int dwLength, string szBarcodeData);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNBMPOut", CharSet = CharSet.Ansi)]
            public static extern int PRNBMPOut(string szFilename);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNCheckMarker", CharSet = CharSet.Ansi)]
            public static extern int PRNCheckMarker();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNGetStatus", CharSet = CharSet.Ansi)]
            public static extern int PRNGetStatus();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNGetLastError", CharSet = CharSet.Ansi)]
            public static extern int PRNGetLastError();

            [DllImport("PrinterLib.dll", EntryPoint = "PRNSetPaperWidth", CharSet = CharSet.Ansi)]
            public static extern int PRNSetPaperWidth(int dwWidth);

            /// <summary>
            /// The ref int is passed as a pointer to the caller's variable, which is how the driver
            /// hands back the width.
            /// </summary>
            [DllImport("PrinterLib.dll", EntryPoint = "PRNGetPaperWidth", CharSet = CharSet.Ansi)]
            public static extern int PRNGetPaperWidth(ref int pdwWidth);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNSetPrinterProperty", CharSet = CharSet.Ansi)]
            public static extern int PRNSetPrinterProperty(int dwPaperType, int dwDepth, int dwSpeed, 
                                            int dwAutoloading, int dwAutolodingLength, int dwPreHeat, int dwPrintContinuation);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNGetPrinterProperty", CharSet = CharSet.Ansi)]
            public static extern int PRNGetPrinterProperty(ref int pdwPaperType, ref int pdwDepth, ref int pdwSpeed, 
                                                           ref int pdwAutoloading, ref int pdwAutolodingLength, ref int pdwPreHeat, ref int pdwPrintContinuation);

            [DllImport("PrinterLib.dll", EntryPoint = "PRNResetDecoder", CharSet = CharSet.Ansi)]
            public static extern int PRNResetDecoder();

            /// <summary>
            /// [Out] makes the marshaller copy the buffer back from native memory after the call,
            /// and CharSet.Ansi governs how those characters are converted on the way.
            /// </summary>
            [DllImport("PrinterLib.dll", EntryPoint = "PRNDecodeBarcode", CharSet = CharSet.Ansi)]
            public static extern int PRNDecodeBarcode(ref int dwDataLen, [Out] char[] szBarcodeData);
        }
    }
}
