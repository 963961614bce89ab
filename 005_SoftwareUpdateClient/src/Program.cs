/*
 * Starts the update client by choosing a device, initialising it with auto power-off disabled and
 * running the driver form. Errors during startup or the form are shown in a message box and
 * logged, the taskbar is shown, and Application.Exit runs in every case. A domain handler logs any
 * unhandled exceptions.
 */
using System;
using System.Windows.Forms;
using Oxbow.Tools;
using UpdateClient.Utilities;
using PelmeDor.Mobile.Common.Device;
using PelmeDor.Mobile.Devices.Casio.Common;

namespace SoftwareUpdateClient
{
    static class Program
    {
        public static IDevice Device;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            try
            {
                try
                {
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                    TextLogger.Prefix = "SoftwareUpdateClient";

                    DeviceFactory.DeviceType deviceType;
                    
                    try
                    {
                        deviceType = DeviceHelper.GetDeviceType();

                        Device = DeviceFactory.GetDevice(deviceType);
                    }
                    catch
                    {
                        // If detecting the device type or creating the device throws, the type is
                        // taken from the platform name instead.
                        deviceType = DeviceFactory.GetDeviceTypeFromPlatformName(OpenNETCF.WindowsCE.DeviceManagement.PlatformName);

                        Device = DeviceFactory.GetDevice(deviceType);
                    }

                    // A null device means nothing was initialised, so only the warning is shown
                    // and the cleanup below does not run.
                    if (Device == null)
                    {
                        MessageBox.Show("Unsupported Device. The program will now exit.", "Software Update Client",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        Device.Initialise();

                        Device.AutoPowerOffEnabled = false;

                        try
                        {
                            Application.Run(new frmUpdateClientDriver());
                        }
                        finally
                        {
                            // The finally block disconnects and de-initialises the device even
                            // when the form throws.
                            Device.Disconnect();
                            Device.DeInitialise();
                        }
                        WinAPI.ShowTaskBar();
                    }
                }
                catch (Exception exp)
                {
                    WinAPI.ShowTaskBar();
                    string text = String.Format("Exception={0}\n\n{1}", exp.Message, exp.StackTrace);
                    MessageBox.Show(text, "Unexpected Error");
                    TextLogger.Log(exp);
                }
            }
            finally
            {
                Application.Exit();
            }
        }
        

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exp = (Exception)(e.ExceptionObject);

            // The message and stack trace are logged as two separate entries.
            TextLogger.Log("ERROR - UnhandledException. {0}", exp.Message);
            TextLogger.Log(exp.StackTrace);
        }
    }
}
