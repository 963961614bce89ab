/*
 * Hides or shows the top-level window of class HHTaskBar through coredll's FindWindow and
 * ShowWindow, and starts programs without going through the shell. Each taskbar call looks the
 * window up again by its class name, so nothing is cached between calls.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace UpdateClient.Utilities
{
    public static class WinAPI
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("coredll.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void HideTaskBar()
        {
            ShowWindow(FindWindow("HHTaskBar", null), SW_HIDE);
        }

        public static void ShowTaskBar()
        {
            ShowWindow(FindWindow("HHTaskBar", null), SW_SHOW);
        }

        public static class ProcessMgr
        {
            /// <summary>
            /// Starts the program with the given arguments and returns its process.
            /// </summary>
            public static Process CreateAndStartProcess(string fileName, string arguments)
            {
                // With UseShellExecute off, fileName must name an executable that is started
                // directly, not a document or URL for the shell to open.
                return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            }
        }
    }
}
