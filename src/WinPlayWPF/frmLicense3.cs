/*
 * A WinForms login dialog that MainWindow.MayPlay shows when no subscription is held. The entered
 * e-mail becomes the login ID, and App.SyncSubscriptions(true) fetches subscriptions. The dialog
 * closes with OK only when at least one is found. GetAppType3URL builds the control panel query
 * from the client ID, the login ID and the PC identifier.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinPlayWPF
{
    /// <summary>
    /// The viewer's login: the e-mail under which the control panel holds the viewer's licences.
    /// </summary>
    public class frmLicense3 : Form
    {
        private readonly TextBox txtEmail = new TextBox();

        public frmLicense3()
        {
            Text = App.APPNAME;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 105);
            Label label = new Label { Text = "Your e-mail:", Location = new Point(10, 12), AutoSize = true };
            txtEmail.SetBounds(10, 35, 320, 20);
            Button ok = new Button { Text = "OK", Location = new Point(174, 70) };
            // Cancel closes through its DialogResult. OK has none, so it closes the dialog only
            // when OK_Click sets DialogResult.
            Button cancel = new Button { Text = "Cancel", Location = new Point(255, 70), DialogResult = DialogResult.Cancel };
            ok.Click += OK_Click;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, txtEmail, ok, cancel });
        }

        private void OK_Click(object sender, EventArgs e)
        {
            string email = txtEmail.Text.Trim();
            if (email.Length == 0)
            {
                // This is a WinForms form, not a WPF Window, so it cannot be the owner and null is
                // passed.
                CUtility.ShowOKMessageBox("Please enter your e-mail.", null);
                return;
            }
            // The login is stored in the form EMailToUnderscoredSafe gives, before subscriptions
            // are synced.
            App.SetLogin(CVideoViewData.EMailToUnderscoredSafe(email));
            App.SyncSubscriptions(true);
            // A null or empty list keeps the dialog open for another try.
            if (null != App.allSubscrtiptions && App.allSubscrtiptions.Count != 0)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            CUtility.ShowOKMessageBox("No subscription was found for this e-mail.", null);
        }

        /// <summary>
        /// The control panel's subscription address for this viewer. At a login it also carries
        /// the PC's specs, so the control panel records the PC.
        /// </summary>
        internal static string GetAppType3URL(string loginID, bool login)
        {
            // Each value is percent-escaped so characters such as & or @ cannot break the query:
            // "a@b" becomes "a%40b".
            string url = string.Format("{0}?clientid={1}&loginid={2}&pc={3}", App.TOKENVERIFICATIONSERVICE,
                Uri.EscapeDataString(App.CLIENT_ID), Uri.EscapeDataString(loginID), Uri.EscapeDataString(App.PCIdentifier));
            if (login)
            {
                // Specs are sent only when login is true.
                url += "&specs=" + Uri.EscapeDataString(App.DEV_SPECS);
            }
            return url;
        }
    }
}
