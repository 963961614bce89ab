namespace SoftwareUpdateClient {
    using PelmeDor.Mobile.Common.Forms;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using UpdateClient.Utilities;

    /// <summary>
    /// Summary description for frmUpdateClientDriver.
    /// </summary>
    public class frmUpdateClientDriver : System.Windows.Forms.Form, UpdateClient.Utilities.IProgress {
        /// <summary>
        /// Set by Quit on the UI thread and read by the worker's connect loop between attempts.
        /// </summary>
        private bool ShuttingDown = false;

        /// <summary>
        /// Read once in the constructor from the ini setting and decides whether Quit is offered.
        /// </summary>
        private CancelButtonModes CancelButtonMode;

        /// <summary>
        /// Cleared on the first activation so the update thread starts only once.
        /// </summary>
        private bool FirstTimeActivated = true;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pbBackground;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblTheVersion;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ProgressBar pbTaskProgress;
        private System.Windows.Forms.Label lblTask;
        private System.Windows.Forms.ProgressBar pbOverallProgress;
        private System.Windows.Forms.Label lblOverallProgress;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox txtDeviceID;
        private System.Windows.Forms.Button btnQuit;
        private System.Windows.Forms.Label lblUpdateChecker;

        private enum CancelButtonModes {
            HIDE = 0,
            FIXEDPASSWORD = 1,
            VARIABLEPASSWORD = 2,
            OPEN = 3,
        }

        // Completion Stages / Statuses
        const string COMPLETION_STAGE_Loading = "Loading";
        const string COMPLETION_STAGE_Checking = "Checking";
        const string COMPLETION_STAGE_NewVersionFound = "New Version Found";
        const string COMPLETION_STAGE_DownloadStarted = "Download Started";
        const string COMPLETION_STAGE_VersionDownloaded = "Version Downloaded";
        const string COMPLETION_STAGE_VersionUnzipped = "Version Unzipped";
        const string COMPLETION_STAGE_AlmostDone = "Almost Done";
        const string COMPLETION_STAGE_Complete = "Complete";

        // How long to wait if the Psion failes to connect. Needed as Psion has problems connect imediately after the slide is removed
        const int PSION_CONNECT_WAIT_TIME = 30;

        public frmUpdateClientDriver() {


            InitializeComponent();
            // The taskbar is hidden only on OS 5.1 and 5.2. The Closing handler restores it under
            // the same test, so the two conditions must stay identical.
            if ((Environment.OSVersion.Version.Major == 5) && ((Environment.OSVersion.Version.Minor == 1) || (Environment.OSVersion.Version.Minor == 2))) {
                UpdateClient.Utilities.WinAPI.HideTaskBar();
            }

            string CancelButtonValue = INIFileAccess.GetValueOrDefault("CancelButton_HIDE_FIXEDPASSWORD_VARIABLEPASSWORD_OPEN", "HIDE");

            try {
                // Parsing ignores case and also accepts a numeric string. Any value that cannot be
                // parsed falls back to HIDE.
                CancelButtonMode = (CancelButtonModes )Enum.Parse(typeof(CancelButtonModes), CancelButtonValue, true);
            } catch {
                CancelButtonMode = CancelButtonModes.HIDE;
            }

            Program.Device.MakeFullScreen(this, true);

            if (Program.Device.DeviceType != PelmeDor.Mobile.Common.Device.DeviceFactory.DeviceType.Psion) {
                lblUpdateChecker.Visible = true;
            } else {
                lblUpdateChecker.Visible = false;
            }
            
            // Put the version number on the form
            Version VersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            lblTheVersion.Text = string.Format("{0}.{1}.{2}.{3}", VersionNumber.Major, VersionNumber.Minor, VersionNumber.Build, VersionNumber.Revision);

            txtDeviceID.Text = "";
            txtDeviceID.Text = Program.Device.DeviceID;


            // Only HIDE removes the button; every other mode leaves it visible.
            if (CancelButtonMode == CancelButtonModes.HIDE) {
                btnQuit.Visible = false;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUpdateClientDriver));
            this.pbBackground = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblTheVersion = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.pbTaskProgress = new System.Windows.Forms.ProgressBar();
            this.lblTask = new System.Windows.Forms.Label();
            this.pbOverallProgress = new System.Windows.Forms.ProgressBar();
            this.lblOverallProgress = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.txtDeviceID = new System.Windows.Forms.TextBox();
            this.btnQuit = new System.Windows.Forms.Button();
            this.lblUpdateChecker = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pbBackground
            // 
            this.pbBackground.BackColor = System.Drawing.Color.White;
            this.pbBackground.Location = new System.Drawing.Point(0, 0);
            this.pbBackground.Name = "pbBackground";
            this.pbBackground.Size = new System.Drawing.Size(237, 292);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.BackColor = System.Drawing.Color.White;
            this.lblStatus.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold);
            this.lblStatus.Location = new System.Drawing.Point(15, 33);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(209, 64);
            this.lblStatus.Text = "Initialising...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblStatus.ParentChanged += new System.EventHandler(this.lblStatus_ParentChanged);
            // 
            // lblTheVersion
            // 
            this.lblTheVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTheVersion.Location = new System.Drawing.Point(34, 294);
            this.lblTheVersion.Name = "lblTheVersion";
            this.lblTheVersion.Size = new System.Drawing.Size(89, 20);
            this.lblTheVersion.Text = "VerMajor.Minor";
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblVersion.Location = new System.Drawing.Point(3, 294);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(34, 20);
            this.lblVersion.Text = "Ver:";
            // 
            // pbTaskProgress
            // 
            this.pbTaskProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pbTaskProgress.Location = new System.Drawing.Point(15, 100);
            this.pbTaskProgress.Name = "pbTaskProgress";
            this.pbTaskProgress.Size = new System.Drawing.Size(209, 20);
            // 
            // lblTask
            // 
            this.lblTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTask.BackColor = System.Drawing.Color.White;
            this.lblTask.Location = new System.Drawing.Point(15, 123);
            this.lblTask.Name = "lblTask";
            this.lblTask.Size = new System.Drawing.Size(207, 57);
            this.lblTask.Text = "Initialising";
            // 
            // pbOverallProgress
            // 
            this.pbOverallProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pbOverallProgress.Location = new System.Drawing.Point(15, 183);
            this.pbOverallProgress.Name = "pbOverallProgress";
            this.pbOverallProgress.Size = new System.Drawing.Size(207, 20);
            // 
            // lblOverallProgress
            // 
            this.lblOverallProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblOverallProgress.BackColor = System.Drawing.Color.White;
            this.lblOverallProgress.Location = new System.Drawing.Point(15, 206);
            this.lblOverallProgress.Name = "lblOverallProgress";
            this.lblOverallProgress.Size = new System.Drawing.Size(207, 20);
            this.lblOverallProgress.Text = "Overall Progress";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(131, 272);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(106, 42);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // txtDeviceID
            // 
            this.txtDeviceID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtDeviceID.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDeviceID.Location = new System.Drawing.Point(3, 229);
            this.txtDeviceID.Multiline = true;
            this.txtDeviceID.Name = "txtDeviceID";
            this.txtDeviceID.Size = new System.Drawing.Size(232, 37);
            this.txtDeviceID.TabIndex = 11;
            // 
            // btnQuit
            // 
            this.btnQuit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnQuit.Location = new System.Drawing.Point(15, 272);
            this.btnQuit.Name = "btnQuit";
            this.btnQuit.Size = new System.Drawing.Size(108, 19);
            this.btnQuit.TabIndex = 22;
            this.btnQuit.Text = "Quit";
            this.btnQuit.Click += new System.EventHandler(this.btnQuit_Click);
            // 
            // lblUpdateChecker
            // 
            this.lblUpdateChecker.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUpdateChecker.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold);
            this.lblUpdateChecker.Location = new System.Drawing.Point(15, 8);
            this.lblUpdateChecker.Name = "lblUpdateChecker";
            this.lblUpdateChecker.Size = new System.Drawing.Size(209, 30);
            this.lblUpdateChecker.Text = "Update Checker";
            this.lblUpdateChecker.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblUpdateChecker.Visible = false;
            // 
            // frmUpdateClientDriver
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.lblUpdateChecker);
            this.Controls.Add(this.btnQuit);
            this.Controls.Add(this.txtDeviceID);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pbOverallProgress);
            this.Controls.Add(this.lblTask);
            this.Controls.Add(this.pbTaskProgress);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblTheVersion);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblOverallProgress);
            this.Controls.Add(this.pbBackground);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUpdateClientDriver";
            this.Text = "Update Checker";
            this.LostFocus += new System.EventHandler(this.frmUpdateClientDriver_LostFocus);
            this.Activated += new System.EventHandler(this.frmUpdateClientDriver_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmUpdateClientDriver_Closing);
            this.ResumeLayout(false);
        }

        private void frmUpdateClientDriver_Activated(object sender, System.EventArgs e) {

            Visible = true;

            // Lets the form paint before the worker thread starts.
            System.Windows.Forms.Application.DoEvents();

            // Activated fires every time the form regains focus, so this flag makes sure only one
            // update thread is ever started.
            if (FirstTimeActivated) {

                FirstTimeActivated = false;

                SetTask("");

                // To get this form to be visible in the task manager - need to start another thread
                DoConnectAndUpdateInSeparateThread();

                
            }
        }

        private void frmUpdateClientDriver_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Must match the test in the constructor that hid the taskbar.
            if ((Environment.OSVersion.Version.Major == 5) && ((Environment.OSVersion.Version.Minor == 1) || (Environment.OSVersion.Version.Minor == 2))) {
                UpdateClient.Utilities.WinAPI.ShowTaskBar();
            }
        }


        /// <summary>
        /// Runs on the UI thread. The worker waits here through the Invoke until the form has
        /// closed. The pause freezes the UI so the final status stays readable.
        /// </summary>
        public void CompleteProcessesing() {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                this.Invoke(new CompleteProcessesing_delegate(CompleteProcessesing));
                return;
            }

            OverallProgress(CompletionStages.Complete);
            // Convert.ToInt32 throws if the ini value is not a whole number.
            int CompleteSleepMilliSeconds = Convert.ToInt32(INIFileAccess.GetValueOrDefault("CompleteSleepMilliSeconds", "2000"));
            System.Threading.Thread.Sleep(CompleteSleepMilliSeconds);
            // Leaves full-screen mode before closing so the next application starts with the
            // normal screen.
            Program.Device.MakeFullScreen(this, false);
            this.Close();
        }

        public void DoConnectAndUpdateInSeparateThread() {
            try {
                updateThread = new System.Threading.Thread(new ThreadStart(DoConnectAndUpdate));
                // The thread is a foreground thread, so the process stays alive until it ends,
                // even after the form closes. Quit aborts it for that reason.
                updateThread.IsBackground = false;
                // Below-normal priority keeps the UI thread responsive while the worker runs.
                updateThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                updateThread.Start();

            } catch {
                // Even if the theads fail the updater should continue to load the main app
            }

        }


        private System.Threading.Thread updateThread;

        public void DoConnectAndUpdate() {

            bool isConnected = false;
            int i = 0;

            // The ini path comes from the assembly's code base. For example, \Program
            // Files\App\Updater.exe gives \Program Files\App\Updater.ini.
            string CodeBase = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
            string baseDir = System.IO.Path.GetDirectoryName(CodeBase);
            string fileName = System.IO.Path.GetFileNameWithoutExtension(CodeBase);
            string iniFile = System.IO.Path.Combine(baseDir, fileName + ".ini");


            System.Windows.Forms.Application.DoEvents();

            this.SetStatus("Checking For An Update Please Wait ...");

            // Without the ini file no connection is attempted. CompleteProcessesing still runs
            // below and closes the form on the UI thread.
            if (!File.Exists(iniFile)) {
                MessageBox_Show("Can't find file \"" + fileName + "\".ini - will not search for updates without this configuration file.", "Missing Config");
            } else {
                // At most three attempts. The loop stops early on a successful connect or once
                // Quit has set ShuttingDown.
                while (i < 3 && !isConnected && (!ShuttingDown)) {

                    i++;

                    this.SetStatus(string.Format("Connecting attempt {0}", i));
                    isConnected = Program.Device.Connect();
                    if (!isConnected) {
                        // Psion devices wait PSION_CONNECT_WAIT_TIME seconds between attempts.
                        // Other devices disconnect and wait half a second. The Psion wait also
                        // runs after the third failed attempt.
                        if (Program.Device.DeviceType == PelmeDor.Mobile.Common.Device.DeviceFactory.DeviceType.Psion) {
                            // Special Case !!!

                            // The Psion fails to connect immediately after the protective plastic slide is removed - it has an inaccurate "not enough memory error"
                            // In the full app this error is handled within the code of the Psion fairly easily, but this stub updater app doesn't have that functionality
                            // So ... I decided it's much easier to wait here in between attempts

                            this.SetStatus(string.Format("Connect attempt {0} failed. Retrying in a few seconds", i));

                            // We are going to wait PSION_CONNECT_WAIT_TIME seconds and notify the user via a wait dialog box
                            PelmeDor.Mobile.Common.Forms.frmWaitDialog.Singleton.ShowWaitDialog("Counting Down Before Retrying", PSION_CONNECT_WAIT_TIME);
                            // Show the full count before the first one-second tick.
                            PelmeDor.Mobile.Common.Forms.frmWaitDialog.Singleton.UpdateProgress(PSION_CONNECT_WAIT_TIME);
                            DateTime WhenFinishTryingAgain = DateTime.Now.AddSeconds(PSION_CONNECT_WAIT_TIME);
                            DateTime rollingClock = DateTime.Now;
                            // The countdown follows the wall clock rather than counting sleeps, so
                            // slow ticks do not stretch it. The remaining time is truncated: 29.6
                            // seconds shows as 29. On the last tick it can go below zero, which
                            // the check below skips.
                            while (rollingClock < WhenFinishTryingAgain) {
                                System.Threading.Thread.Sleep(1000);
                                rollingClock = DateTime.Now;
                                int secsleft = (int)WhenFinishTryingAgain.Subtract(rollingClock).TotalSeconds;

                                if (secsleft >= 0) {
                                    PelmeDor.Mobile.Common.Forms.frmWaitDialog.Singleton.UpdateProgress(secsleft);
                                }
                            }

                            PelmeDor.Mobile.Common.Forms.frmWaitDialog.Singleton.HideWaitDialog();

                        } else {
                            // Leave it for a few seconds then try again
                            this.SetStatus(string.Format("Connect attempt {0} failed. Retrying in a few seconds", i));

                            // A failed connection is dropped before the next attempt on non-Psion
                            // devices.
                            Program.Device.Disconnect();
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                }

                if (isConnected) {
                    // This form is passed as the progress sink. Its callbacks arrive on this
                    // worker thread, which is why every UI method below marshals to the UI thread.
                    UpdateClientDriver.InstallUpdateIfRequired(iniFile, this);
                } else {
                    // With no connection the overall bar jumps straight to Complete.
                    this.OverallProgress(CompletionStages.Complete);
                    this.SetStatus("No Update As No Connection Available");
                    System.Threading.Thread.Sleep(int.Parse(INIFileAccess.GetValueOrDefault("CompleteSleepMilliSeconds", "2000")));
                }
            }


            // Always reached: after an update check, after all connect attempts fail, and when the
            // ini file is missing. This lets the startup screen close and the main application
            // start in every case.
            CompleteProcessesing();

        }


        /// <summary>
        /// Invoke blocks the calling worker until the label has been updated.
        /// </summary>
        public void SetStatus(string Status) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                this.Invoke(new SetStatus_delegate(this.SetStatus), new object[] { Status });
                return;
            }

            lblStatus.Text = Status;
            System.Windows.Forms.Application.DoEvents();
        }


        public void SetTask(string Task) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                this.Invoke(new SetTask_delegate(this.SetTask), new object[] { Task });
                return;
            }

            lblTask.Text = Task;

            this.Refresh();
        }

        /// <summary>
        /// BeginInvoke does not wait, so updates from the worker can queue up and be painted later.
        /// For example, 50 of 200 gives 25%.
        /// </summary>
        public void TaskProgress(double Completed, double OfTotal) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                this.BeginInvoke(new Progress_delegate(this.TaskProgress), new object[] { Completed, OfTotal });

                // Calling it with Invoke will cause there to be a hang if the Main App has it's thread blocked - but is the main app is blocked why do we care ?
                return;
            }

            int Perc = (int)((Completed / OfTotal) * 100.0f);

            // The minimum is 1, so a computed 0% or less is shown as 1 and anything above 100 as
            // 100.
            pbTaskProgress.Minimum = 1;
            pbTaskProgress.Maximum = 100;
            pbTaskProgress.Value = Perc <= 0 ? 1 : (Perc > 100 ? 100 : Perc);
            this.Refresh();
        }

        public void OverallProgress(double Completed, double OfTotal) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                this.BeginInvoke(new Progress_delegate(this.OverallProgress), new object[] { Completed, OfTotal });

                // Calling it with Invoke will cause there to be a hang if the Main App has it's thread blocked - but is the main app is blocked why do we care ?
                return;
            }

            int Perc = (int)((Completed / OfTotal) * 100.0f);

            pbOverallProgress.Minimum = 1;
            pbOverallProgress.Maximum = 100;
            pbOverallProgress.Value = Perc <= 0 ? 1 : (Perc > 100 ? 100 : Perc);
            this.Refresh();
        }

        /// <summary>
        /// The stage's numeric value is used directly as the bar percentage, clamped to 1–100.
        /// Stages only show as distinct steps if their values lie in that range.
        /// </summary>
        public void OverallProgress(UpdateClient.Utilities.CompletionStages CompletionStage) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                this.BeginInvoke(new OverallProgress_delegate(this.OverallProgress), new object[] { CompletionStage });

                // Calling it with Invoke will cause there to be a hang if the Main App has it's thread blocked - but is the main app is blocked why do we care ?
                return;
            }

            pbOverallProgress.Minimum = 1;
            pbOverallProgress.Maximum = 100;
            int CompletionStageInt = Convert.ToInt32(CompletionStage);
            pbOverallProgress.Value = CompletionStageInt <= 0 ? 1 : (CompletionStageInt > 100 ? 100 : CompletionStageInt);
            lblOverallProgress.Text = CompletionStageString(CompletionStage);
            this.Refresh();
        }

        /// <summary>
        /// A stage without a case here gives an empty label.
        /// </summary>
        private string CompletionStageString(CompletionStages CompletionStage) {
            string retValue = "";

            switch (CompletionStage) {
                case CompletionStages.Loading:
                    retValue = COMPLETION_STAGE_Loading;
                    break;
                case CompletionStages.Checking:
                    retValue = COMPLETION_STAGE_Checking;
                    break;
                case CompletionStages.NewVersionFound:
                    retValue = COMPLETION_STAGE_NewVersionFound;
                    break;
                case CompletionStages.DownloadStarted:
                    retValue = COMPLETION_STAGE_DownloadStarted;
                    break;
                case CompletionStages.VersionDownloaded:
                    retValue = COMPLETION_STAGE_VersionDownloaded;
                    break;
                case CompletionStages.VersionUnzipped:
                    retValue = COMPLETION_STAGE_VersionUnzipped;
                    break;
                case CompletionStages.AlmostDone:
                    retValue = COMPLETION_STAGE_AlmostDone;
                    break;
                case CompletionStages.Complete:
                    retValue = COMPLETION_STAGE_Complete;
                    break;
            }

            return retValue;
        }


        #region MulticastDelegates

        private delegate System.Windows.Forms.DialogResult MsgBox_Show_delegate(string text);

        private delegate System.Windows.Forms.DialogResult MsgBoxCaption_Show_delegate(string text, string caption);

        private delegate System.Windows.Forms.DialogResult MsgBoxFull_Show_delegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        private delegate void SetStatus_delegate(string Status);

        private delegate void SetTask_delegate(string Task);

        private delegate void Progress_delegate(double Completed, double OfTotal);
        private delegate void OverallProgress_delegate(CompletionStages CompletionStage);

        private delegate void CompleteProcessesing_delegate();

        #endregion


        /// <summary>
        /// Hands callers this form as its IProgress.
        /// </summary>
        public UpdateClient.Utilities.IProgress IProgess {
            get { return this; }
        }

        //DialogResult MessageBox.Show(Message)
        public DialogResult MessageBox_Show(string Message) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                return (DialogResult)this.Invoke(new MsgBox_Show_delegate(this.MessageBox_Show), new object[] { Message });
            }

            return MessageBox.Show(Message);
        }

        //DialogResult MessageBox.Show(Message, Caption)
        public DialogResult MessageBox_Show(string Message, string Caption) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                return (DialogResult)this.Invoke(new MsgBoxCaption_Show_delegate(this.MessageBox_Show), new object[] { Message, Caption });
            }

            return MessageBox.Show(Message, Caption);
        }

        public DialogResult MessageBox_Show(string Message, string Caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) {
            // Capture which thread called us - did it via the main app thread ?
            if (this.InvokeRequired) {
                // Not the same thread Invoke an event on the thread that is allowed to act on the control
                return (DialogResult)this.Invoke(new MsgBoxFull_Show_delegate(this.MessageBox_Show), new object[] { Message,Caption,buttons,icon,defaultButton });
            }


            return MessageBox.Show(Message, Caption, buttons, icon, defaultButton);
        }

        private void lblStatus_ParentChanged(object sender, System.EventArgs e) {

        }



        private void frmUpdateClientDriver_LostFocus(object sender, System.EventArgs e) {
        }

        private void btnQuit_Click(object sender, EventArgs e) {
            if (MessageBox.Show("Are you sure you want to quit the updater?", "Are You Sure ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {

                
                // The HIDE case is only reachable in theory, because that mode hides the button.
                switch (CancelButtonMode) {
                    case CancelButtonModes.HIDE:
                        // Do nothing
                        break;
                    case CancelButtonModes.FIXEDPASSWORD:
                        Quit();
                        break;
                    case CancelButtonModes.VARIABLEPASSWORD:
                        Quit();
                        break;
                    case CancelButtonModes.OPEN:
                        Quit();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the flag the worker's connect loop checks and gives it one second to notice. It
        /// then aborts the worker, which may be inside a connect attempt, the Psion countdown or
        /// the install. Exceptions are swallowed, for example when the thread was never created.
        /// </summary>
        private void Quit() {
            
            // On Windows Mobile the title label shows the stopping message; on other platforms the
            // status label does.
            if (PelmeDor.Mobile.Common.Device.DeviceInfo.IsWindowsMobile) {
                lblUpdateChecker.Text = "Stopping";
            } else {
                lblStatus.Text = "Stopping";
            }
            // Repaint now, because the Sleep below blocks this UI thread for a second.
            this.Refresh();
            ShuttingDown = true;

            try {
                System.Threading.Thread.Sleep(1000);
                updateThread.Abort();

            } catch {
            }

            this.Close();
        }
    }
}
