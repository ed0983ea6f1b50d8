/*
 * On a first start, this dialog takes a server address, downloads text from it over plain HTTP,
 * and keeps it in data only if CCustomerData.fromBase can decode it. The caller reads data after
 * ShowDialog returns true. The static setFileAssociations writes the current user's registry
 * entries that open files of an extension with this program.
 */
using System;
using System.Net;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace WinPlayWPF
{
    /// <summary>
    /// Asks on a first start for the supplier's server and downloads the customer data from it.
    /// Runs before App exists, so it uses neither Application.Current nor App's resources.
    /// </summary>
    public partial class Server : Window, IDisposable
    {
        /// <summary>
        /// A null proxy makes downloads connect directly, bypassing the system proxy. One client
        /// serves every OK attempt and is released by Dispose.
        /// </summary>
        private readonly WebClient client = new WebClient { Proxy = null };
        public string data;

        public Server()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string address = txtAddress.Text.Trim();
            if (address.Length == 0)
            {
                CUtility.ShowOKMessageBox("Please enter the address of your supplier's server.", this);
                return;
            }
            string text;
            try
            {
                client.Headers["user-agent"] = App.USER_AGENT;
                text = client.DownloadString("http://" + address).Trim();
            }
            catch (Exception ex)
            {
                CUtility.ShowOKMessageBox("The setup could not be downloaded: " + ex.Message, this);
                return;
            }
            // Decoded only to check it; data keeps the raw base64 text.
            if (null == CCustomerData.fromBase(text))
            {
                CUtility.ShowOKMessageBox("This server did not send the player's setup.", this);
                return;
            }
            data = text;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Lets the current user open files of this extension with this program.
        /// </summary>
        public static void setFileAssociations(string ext, string progId, int iconIndex)
        {
            string exe = Assembly.GetExecutingAssembly().Location;
            // Under HKCU\Software\Classes no administrator rights are needed. CreateSubKey opens
            // keys that already exist, so running this again overwrites the values.
            using (RegistryKey classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
            {
                using (RegistryKey key = classes.CreateSubKey("." + ext))
                {
                    key.SetValue("", progId);
                }
                using (RegistryKey key = classes.CreateSubKey(progId + @"\shell\open\command"))
                {
                    // The exe path is quoted so paths with spaces work; the shell replaces %1 with
                    // the file being opened.
                    key.SetValue("", string.Format("\"{0}\" \"%1\"", exe));
                }
                using (RegistryKey key = classes.CreateSubKey(progId + @"\DefaultIcon"))
                {
                    // The number after the comma picks which icon in the exe is used.
                    key.SetValue("", exe + "," + iconIndex);
                }
            }
        }
    }
}
