/*
 * Checks an update service for a newer software version and, if the user agrees, installs it,
 * updating the form's progress display along the way. Settings come from INIFileAccess, which
 * loads its file on first use, so a missing required key throws and lands in the single catch.
 * Errors from the update query come back through an out parameter into the same variable as caught
 * exceptions, so the finally block logs and shows both the same way. Exceptions thrown in the try
 * block do not leave the method.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using UpdateClient;
using Oxbow.Tools;

namespace SoftwareUpdateClient
{
    /// <summary>
    /// SoftwareUpdateClient.UpdateClientDriver entry points
    /// </summary>
    public class UpdateClientDriver
    {
        public static void InstallUpdateIfRequired(string iniFilePath, frmUpdateClientDriver frm)
        {
            // Set either by the catch or by NewVersionRequired's out parameter; the finally block
            // reports it only when it is non-null.
            Exception exception = null;
            // Display starts on and logging starts off, so if reading DisplayExceptionMessages
            // throws, the error is shown but not logged; once that key is read, a missing
            // LoggingEnabled means logging is on.
            bool display = true;
            bool logging = false;
            try
            {
                // Only the exact text "1" turns the option on; any other value, such as "true" or
                // "0", turns it off.
                display = INIFileAccess.GetOrThrowIfNotExists("DisplayExceptionMessages").CompareTo("1") == 0;
                // Logging and display are set apart, so an error can be logged without a message.
                logging = INIFileAccess.GetValueOrDefault("LoggingEnabled", "1").CompareTo("1") == 0;
                // A missing key throws here, so neither the disabled path nor the update check
                // runs and the error is reported instead.
                bool disabled = INIFileAccess.GetOrThrowIfNotExists("DisableVersionUpgradeCheck").CompareTo("1") == 0;
                
                // Allow to be able to suppress the upgrade check
                if (disabled)
                {
                    frm.IProgess.OverallProgress(UpdateClient.Utilities.CompletionStages.Cancelled);
                    frm.IProgess.TaskProgress(100, 100);
                    frm.IProgess.SetStatus("No Upgrade");
                    frm.IProgess.SetTask("");
                    MessageBox.Show("Software Version Check & Possible Upgrade Is Disabled");
                }
                else
                {
                    // Get all the configuration settings
                    string deviceId = Program.Device.DeviceID;
                    string updateService = INIFileAccess.GetOrThrowIfNotExists("UpdateService");
                    SoftwareUpdateConfigTxt.SoftwareUpdateConfigTxtPath = INIFileAccess.GetOrThrowIfNotExists("SoftwareUpdateConfigTxtPath");

                    // Call into the update service to see if there is a new software version
                    bool isNewVersion = false;
                    string updateUrl = "";
                    string description = "";
                    string version = "";
                    // If this sets exception, the code below still acts on the returned flags, and
                    // the finally block then reports the error.
                    SoftwareUpdater.NewVersionRequired(deviceId, updateService, out isNewVersion, out updateUrl, out description, out version, out exception);

                    if (isNewVersion)
                    {
                        // message box
                        frm.SetStatus("New Version Found");
                        frm.SetTask("");
                        frm.IProgess.OverallProgress(UpdateClient.Utilities.CompletionStages.Prepared);
                        // Button2 makes No the default, so pressing Enter declines the install.
                        if (MessageBox.Show(String.Format("Do you want to install the new version {0} '{1}' now?", version, description), "New Version Found", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        {
                            // iniFilePath is passed on to the installer, while the settings read
                            // in this method come from INIFileAccess.SettingsFilePath.
                            NewVersion.Install(deviceId, updateService, updateUrl, iniFilePath, frm, description, version);
                        }
                        else
                        {
                            frm.IProgess.SetStatus("Not Installed");
                            frm.IProgess.SetTask("Not Installed");
                            frm.IProgess.TaskProgress(1, 100);
                            frm.IProgess.OverallProgress(UpdateClient.Utilities.CompletionStages.Cancelled);
                        }
                    }
                    else
                    {
                        frm.IProgess.OverallProgress(UpdateClient.Utilities.CompletionStages.Cancelled);
                        frm.SetStatus("No New Version Required");
                        // The default pauses 2000 ms before returning; a non-numeric value makes
                        // Int32.Parse throw, which is caught and reported like any other error.
                        Thread.Sleep(Int32.Parse(INIFileAccess.GetValueOrDefault("CompleteSleepMilliSeconds", "2000")));
                    }
                }
            }
            catch(Exception ex)
            {
                exception = ex;
            }
            finally
            {
                if (exception != null)
                {
                    if (logging)
                    {
                        TextLogger.Log("About to log UpdateClientDriver.InstallUpdateIfRequired exception");
                        TextLogger.Log(exception);
                        TextLogger.Log("Finished to logging UpdateClientDriver.InstallUpdateIfRequired exception");
                    }
                    if (display)
                    {
                        MessageBox.Show(String.Format("Exception ={0}", exception.Message), "Install Update");
                    }
                }
            }
        }
    }
}
