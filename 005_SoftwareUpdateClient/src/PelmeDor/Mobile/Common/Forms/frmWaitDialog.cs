using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelmeDor.Mobile.Common.Forms
{
    /// <summary>
    /// A small window counting down the seconds of a wait. Its methods may be called from any
    /// thread: the window lives on the thread of the program's first open form, which owns it.
    /// </summary>
    public class frmWaitDialog : Form
    {
        private static frmWaitDialog singleton;
        private static readonly object singletonLock = new object();

        private readonly Label lblCaption = new Label();
        private readonly Label lblSecondsLeft = new Label();
        private readonly ProgressBar pbCountdown = new ProgressBar();

        public static frmWaitDialog Singleton
        {
            get
            {
                lock (singletonLock)
                {
                    if (singleton == null)
                    {
                        Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                        Func<frmWaitDialog> create = () => { frmWaitDialog dialog = new frmWaitDialog(); dialog.Owner = owner; dialog.CreateHandle(); return dialog; };
                        singleton = owner != null && owner.InvokeRequired ? (frmWaitDialog)owner.Invoke(create) : create();
                    }
                    return singleton;
                }
            }
        }

        private frmWaitDialog()
        {
            Text = "Please Wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(220, 100);

            lblCaption.SetBounds(10, 8, 200, 36);
            lblCaption.Font = new Font("Arial", 10F, FontStyle.Bold);
            lblCaption.TextAlign = ContentAlignment.MiddleCenter;
            pbCountdown.SetBounds(10, 48, 200, 18);
            lblSecondsLeft.SetBounds(10, 72, 200, 20);
            lblSecondsLeft.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(lblCaption);
            Controls.Add(pbCountdown);
            Controls.Add(lblSecondsLeft);
        }

        public void ShowWaitDialog(string caption, int seconds)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, int>(ShowWaitDialog), caption, seconds);
                return;
            }
            lblCaption.Text = caption;
            pbCountdown.Minimum = 0;
            pbCountdown.Maximum = Math.Max(seconds, 1);
            Show();
            BringToFront();
            UpdateProgress(seconds);
        }

        public void UpdateProgress(int secondsLeft)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<int>(UpdateProgress), secondsLeft);
                return;
            }
            pbCountdown.Value = Math.Max(pbCountdown.Minimum, Math.Min(pbCountdown.Maximum, secondsLeft));
            lblSecondsLeft.Text = string.Format("{0} seconds left", secondsLeft);
            Refresh();
        }

        public void HideWaitDialog()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(HideWaitDialog));
                return;
            }
            Hide();
        }
    }
}
