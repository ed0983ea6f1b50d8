/*
 * The player window builds its menu from App.arrMenuItems and takes paths from a second start
 * through WM_COPYDATA. It opens each file through App.SERVER and plays the local URI that comes
 * back. When APPTYPE is 3, a file plays only after MayPlay checks the package's subscription,
 * asking for a login through frmLicense3 if none is held. While a video plays, a timer credits
 * viewing seconds to CVideoViewData; a new file or the end of the video stops it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace WinPlayWPF
{
    /// <summary>
    /// Plays what App.SERVER serves. A second start finds this window by its title and sends it a
    /// file path in WM_COPYDATA.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both the tick interval and the seconds credited per tick use this value, so the credited
        /// time matches the time that passed.
        /// </summary>
        private const int SecondsPerTick = 5;
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(SecondsPerTick) };

        public MainWindow(string file)
        {
            InitializeComponent();
            // A second start looks for this exact title, so changing it stops files being handed
            // to the running window.
            Title = App.APPNAME + "_Player64_MP7";
            for (int i = 0; i < App.arrMenuItems.GetLength(0); i++)
            {
                // Column 0 holds the menu text and column 1 the address. The address is copied per
                // pass, so each handler opens its own link.
                string address = App.arrMenuItems[i, 1];
                MenuItem item = new MenuItem { Header = App.arrMenuItems[i, 0] };
                item.Click += (sender, e) => Process.Start(address);
                mnuMain.Items.Add(item);
            }
            // The second argument is false for periodic ticks; OpenFile makes the true call when a
            // video starts.
            timer.Tick += (sender, e) => CVideoViewData.AddVideoViewSeconds(SecondsPerTick, false);
            // The start file opens once the window has loaded; a null or missing path opens
            // nothing.
            Loaded += (sender, e) => OpenFile(file);
        }

        /// <summary>
        /// The application's string resource of that key, else the fallback.
        /// </summary>
        public static string GetLangResourceString(string key, string fallback)
        {
            return Application.Current?.TryFindResource(key) as string ?? fallback;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the window handle, which exists first here and not in the
            // constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (App.WM_COPYDATA == msg)
            {
                App.COPYDATASTRUCT copyData = (App.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(App.COPYDATASTRUCT));
                // Only messages with dwData 2 carry a path, read as an ANSI string. Other
                // WM_COPYDATA messages are left unhandled.
                if (2 == copyData.dwData.ToInt64())
                {
                    string path = Marshal.PtrToStringAnsi(copyData.lpData);
                    // Opened after SendMessage returns, so the second start is not held up.
                    Dispatcher.BeginInvoke(new Action(() => OpenFile(path)));
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// A path that is not an existing file opens nothing.
        /// </summary>
        private void OpenFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            Uri uri;
            try
            {
                // Open throws on a file without a header. The timer and player are stopped only
                // after it succeeds, so a bad file leaves the current video playing.
                uri = App.SERVER.Open(path);
            }
            catch (Exception ex)
            {
                CUtility.ShowOKMessageBox("This file cannot be played. " + ex.Message, this);
                return;
            }
            // Stops crediting the old video before it closes. If MayPlay then refuses, nothing is
            // left playing.
            timer.Stop();
            player.Close();
            if (3 == App.APPTYPE && !MayPlay())
            {
                return;
            }
            player.Source = uri;
            player.Play();
            // Each new video starts with a call of 0 seconds and true, then ticks add 5 with
            // false.
            CVideoViewData.AddVideoViewSeconds(0, true);
            timer.Start();
        }

        /// <summary>
        /// The licence terms of the video's package. Without a subscription the viewer is asked
        /// to log in once.
        /// </summary>
        private bool MayPlay()
        {
            string package = App.SERVER.VideoData.PackageID;
            CSubscriptionResponse subscription = FindSubscription(package);
            if (null == subscription)
            {
                using (frmLicense3 form = new frmLicense3())
                {
                    form.ShowDialog();
                }
                subscription = FindSubscription(package);
            }
            if (null == subscription)
            {
                CUtility.ShowOKMessageBox("No subscription was found for this video.", this);
                return false;
            }
            // Refused if the package expired before today. The VM query runs only when PreventVM
            // is set, since && stops at a false left side.
            bool refused = subscription.PackageExpiryDate < DateTime.Today
                || (subscription.PreventVM && CUtility.IsVirtualMachine());
            // Play counts are read only if not yet refused and plays are limited. With
            // PerVideoPlayQuota 3 and boost 2, a playCount of 4 plays and 5 is refused;
            // packagePlays at or above PackagePlayQuota also refuses.
            if (!refused && !subscription.UnlimitedPlays)
            {
                int playCount, packagePlays, boost;
                CVideoViewData.GetPackagePlaysAndPlayCountForThisVideo(out playCount, out packagePlays, out boost, App.SERVER.VideoData.VideoGuid, package);
                refused = packagePlays >= subscription.PackagePlayQuota || playCount >= subscription.PerVideoPlayQuota + boost;
            }
            if (refused)
            {
                CUtility.ShowOKMessageBox(string.IsNullOrEmpty(subscription.Message) ? "Your subscription does not allow this video to be played." : subscription.Message, this);
            }
            return !refused;
        }

        private static CSubscriptionResponse FindSubscription(string package)
        {
            // Null when the list is null or no entry's Package equals the ID exactly.
            return App.allSubscrtiptions?.FirstOrDefault(x => x.Package == package);
        }

        private void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Crediting stops at the end, but the player is not closed.
            timer.Stop();
        }
    }
}
