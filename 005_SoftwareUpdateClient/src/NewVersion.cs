using System;
using System.Diagnostics;
using System.IO;

using UpdateClient;
using UpdateClient.Utilities;

namespace SoftwareUpdateClient
{
    public class NewVersion
    {
        /// <summary>
        /// Downloads the zip at UpdateURL, unzips it and runs the Update.exe it contains, waiting
        /// for it to finish. The passed iniFilePath is always replaced by the Update.txt next to
        /// the Update.exe that is found.
        /// </summary>
        public static void Install(string DeviceID, string UpdateServiceURL, string UpdateURL, 
            string iniFilePath, frmUpdateClientDriver frm, string SoftwareGroupToInstall,
            String SoftwareVersionToInstall)
        {
            try
            {
                // Clear out the download folder before downloading another file
                string folder = INIFileAccess.GetOrThrowIfNotExists("DownloadFolder");

                // Emptying the folder first means the Update.zip unzipped below is only ever the
                // file just downloaded.
                FolderUtilities.ClearContents(folder);

                // Now finish the installation
                string downloadFile;
                string unzipFolder;

                downloadFile = Path.Combine(folder, "Update.zip");

                frm.IProgess.SetStatus("Downloading Update.zip");
                frm.IProgess.OverallProgress(CompletionStages.DownloadingFtpComplete);
                frm.IProgess.SetTask("Downloading");
                frm.IProgess.TaskProgress(1, 100);

                DownloadFileMgr.DownloadFromWeb(downloadFile, UpdateURL, frm.IProgess);

                //  And now its downloaded - complete the task
                frm.IProgess.TaskProgress(1, 100);
                frm.IProgess.SetTask("Unzipping Update.zip");
                frm.IProgess.OverallProgress(CompletionStages.UnzippingUpdateComplete);

                //  Now unzip it
                unzipFolder = INIFileAccess.GetOrThrowIfNotExists("UnzippedUpdateFolder");
                gZipMgr.UnZip(downloadFile, unzipFolder, frm.IProgess);

                //  Now run it - is it at the root?
                downloadFile = Path.Combine(unzipFolder, "Update.exe");

                //  If file exists at the unziped root, use that iniFile
                if (File.Exists(downloadFile))
                {
                    // does root has ini 
                    iniFilePath = Path.Combine(unzipFolder, "Update.txt");
                }
                else
                {
                    // An Update.exe at the unzip root wins. Otherwise it must sit in an "Update"
                    // subfolder, else the install fails.
                    downloadFile = Path.Combine(Path.Combine(unzipFolder, "Update"), "Update.exe");
                    
                    if (File.Exists(downloadFile))
                    {
                        // does the update folder have ini in it?
                        iniFilePath = Path.Combine(Path.Combine(unzipFolder, "Update"), "Update.txt");
                    }
                    else
                        throw new Exception(string.Format("Update.exe not found in unzipped files at {0}", unzipFolder));
                }

                frm.IProgess.OverallProgress(CompletionStages.RunningInstallerStarted);

                Process p = WinAPI.ProcessMgr.CreateAndStartProcess(downloadFile, iniFilePath);

                //  Tell the Progress bar we're running an installer
                frm.IProgess.SetStatus("Running Update.exe");

                //  And now complete the task element of the progress
                frm.IProgess.TaskProgress(1, 100);
                frm.IProgess.SetTask("");

                //  Now need to wait until the downloaded (& run) app is complete
                if (p != null)
                {
                    // Blocks until the installer exits. When no process comes back, the status
                    // goes to "Installed" without waiting.
                    p.WaitForExit();
                    p.Close();
                }

                frm.IProgess.OverallProgress(CompletionStages.RunningInstallerComplete);
                frm.IProgess.SetStatus("Installed");
                frm.IProgess.SetTask("");

                //  Now setup the software config so we don't do the same upgrade again
                SoftwareUpdateConfigTxt.SoftwareGroup = SoftwareGroupToInstall;
                SoftwareUpdateConfigTxt.Version = "";           //  Don't ever run the same thing - cause it'll fail the second time around

            }
            catch (Exception e)
            {
                // Wraps any failure with an "Install failed" prefix and keeps the original as the
                // inner exception. The config is set only on success.
                throw new Exception(string.Format("Install failed {0}", e.Message), e);
            }
        }
    }
}
