/*
 * Starts the player: it works out which producer profile to run under, refreshes a license file,
 * fingerprints the machine and makes sure only one instance runs. A second launch hands its file
 * path to the running window. Main loads a producer profile saved in Settings, or asks for one,
 * and copies it into the static fields that the rest of the application reads. It then checks that
 * the subscription service can be reached and that the cached subscriptions are usable before it
 * starts the local MediaController and the main window. The helpers at the end keep small text
 * files (lnk.lock, login.txt) in the producer's LocalApplicationData folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using Microsoft.VisualBasic.Devices;
using WinPlayWPF.Properties;

namespace WinPlayWPF
{
    public partial class App : Application
    {
        internal const string DEFAULT_QUATATEC_CONTROL_PANEL = "control-panel.example";
        public const int WM_COPYDATA = 74;

        /// <summary>
        /// Main sets this to 3 before anything else, which turns on the subscription and
        /// token-service checks further down.
        /// </summary>
        internal static int APPTYPE = 0;
        internal static string APPNAME = "XYZ Company Player";
        internal static string CLIENT_ID = "YOUR_CLIENT_ID";
        internal static string APPDATA_FOLDER_PRODUCERCOMPANY = "XYZ_Company_Player_mp7";
        internal static string PRODUCERCOMPANY = "Your company name will be here";
        internal static int CONTENTPERMISSIONS = 2;
        /// <summary>
        /// Starts as the default host name. Main replaces it with the profile's service, a saved or
        /// downloaded link, and finally the absolute URI the server redirects to, with no trailing
        /// slash. It is left empty when that host can't be reached.
        /// </summary>
        internal static string TOKENVERIFICATIONSERVICE = DEFAULT_QUATATEC_CONTROL_PANEL;
        internal static string USER_AGENT = "QUATATEC_WINPLAY/7.0 (Windows)";
        internal static string ZTOKEN = "https://service-a.example/ztokennew.html";
        internal static string LINKSFILE = "links.html";
        /// <summary>
        /// Each row is a caption and a URL. Main overwrites the URLs from the profile and the
        /// captions from the localized resources.
        /// </summary>
        internal static string[,] arrMenuItems = new string[,] {
            { "Our Website", "http://google.com" },
            { "About Us", "http://facebook.com" }
        };
        internal static bool HIDE_HELP = false;
        internal static string VIDEXTENSION = "mp7";
        internal static bool ALLOW_AD = true;
        internal static bool ALLOW_STREAM = true;
        internal static bool IS_MIGRATED = false;
        internal static string[] arrCultures = new string[] { "en", "fr", "pt", "tr", "it" };
        /// <summary>
        /// Holds the subscriptions accepted at startup. SyncSubscriptions sets it to null before
        /// parsing a reply, so it stays null if that reply can't be used.
        /// </summary>
        internal static List<CSubscriptionResponse> allSubscrtiptions;
        internal static string DEV_SPECS = "";
        internal static MediaController SERVER = null;
        internal static bool isLicensed = true;
        internal static string PCIdentifier = "Quatatec-Default";
        /// <summary>
        /// Full path of player.lic in the producer folder. Main sets it before the background
        /// refresh runs, because RefreshLicenseFile reads it.
        /// </summary>
        internal static string LICENPATH = "";
        internal static Random rand = new Random();
        internal static bool IgnoreFailureOfTerminateProcess = false;

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string sClassName, string sAppName);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        public App()
        {
        }

        [STAThread]
        public static void Main(string[] args)
        {
            SplashScreen splash = new SplashScreen("splash.png");
            splash.Show(true);
            APPTYPE = 3;

            // Used as a placeholder when there is no argument or no extension; the Substring below
            // drops the dot. For example, "movie.mp7" gives "mp7" and no argument gives "___",
            // which no profile extension should match.
            string ext = ".___";
            if (args.Length > 0 && Path.HasExtension(args[0])) ext = Path.GetExtension(args[0]);
            ext = ext.Substring(1);

            List<string[]> otherProducers = new List<string[]>();
            // Tries the saved profiles xdem to xdemd in order and stops at the first one whose
            // extension matches the file. Profiles checked before that match but for another
            // extension are collected into otherProducers.
            CCustomerData customer =
                ReadCustomerData(Settings.Default.xdem, () => Settings.Default.xdem = string.Empty, ext, otherProducers)
                ?? ReadCustomerData(Settings.Default.xdema, () => Settings.Default.xdema = string.Empty, ext, otherProducers)
                ?? ReadCustomerData(Settings.Default.xdemb, () => Settings.Default.xdemb = string.Empty, ext, otherProducers)
                ?? ReadCustomerData(Settings.Default.xdemc, () => Settings.Default.xdemc = string.Empty, ext, otherProducers)
                ?? ReadCustomerData(Settings.Default.xdemd, () => Settings.Default.xdemd = string.Empty, ext, otherProducers);

            if (customer == null) {
                // With nothing saved, the Server dialog gets a new profile, stores it in xdem and
                // registers its file associations. With profiles saved only for other extensions,
                // the Producers dialog picks one for this run without saving it.
                if (otherProducers.Count == 0) {
                    using (Server server = new Server()) {
                        if (server.ShowDialog() != true) return;
                        customer = CCustomerData.fromBase(server.data);
                        if (customer == null) {
                            MessageBox.Show("Please contact supplier. Fatal error.");
                            return;
                        }
                        Settings.Default.xdem = server.data;
                    }
                    Settings.Default.Save();
                    Server.setFileAssociations(customer.Ext, customer.ProducerFolder, 1);
                    splash.Show(true);
                }
                else {
                    Producers producers = new Producers(otherProducers);
                    if (producers.ShowDialog() != true) return;
                    customer = CCustomerData.fromBase(producers.data);
                    splash.Show(true);
                }
            }

            APPNAME = customer.AppName;
            CLIENT_ID = customer.ClientID;
            APPDATA_FOLDER_PRODUCERCOMPANY = customer.ProducerFolder;
            PRODUCERCOMPANY = customer.ProducerCompany;
            CONTENTPERMISSIONS = customer.ContentPermissions;
            TOKENVERIFICATIONSERVICE = customer.TokenService;
            arrMenuItems[0, 1] = customer.WebHome;
            arrMenuItems[1, 1] = customer.WebAbout;
            HIDE_HELP = customer.HideHelp;
            VIDEXTENSION = customer.Ext;
            ALLOW_AD = customer.AllowAd;
            ALLOW_STREAM = customer.AllowStreaming;
            IS_MIGRATED = customer.IsMigrated;
            LINKSFILE = customer.Reserved;

            if (!IsVersionGreaterThanWin7()) {
                splash.Close(TimeSpan.Zero);
                CUtility.ShowOKMessageBox("Windows7 and later only can be used to run this program.", null);
                return;
            }

            DateTime today = DateTime.Today;
            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APPDATA_FOLDER_PRODUCERCOMPANY);
            Directory.CreateDirectory(appFolder);
            LICENPATH = Path.Combine(appFolder, "player.lic");
            // Refreshes the license when the file is missing or its next-check date has passed. It
            // runs on the thread pool so that startup does not wait on the network.
            if (!File.Exists(LICENPATH) || Settings.Default.nextLicen < today) {
                bool deleteOnFailure = !File.Exists(LICENPATH);
                ThreadPool.QueueUserWorkItem(state => RefreshLicenseFile(deleteOnFailure, today));
            }

            Directory.CreateDirectory(appFolder);
            StringBuilder hardwareIds = new StringBuilder();
            StringBuilder specs = new StringBuilder();
            CollectHardwareInfo(hardwareIds, specs);

            ulong totalMemory = new ComputerInfo().TotalPhysicalMemory;
            specs.AppendFormat("RAM: {0:N2} GB", totalMemory / 1000000000d);
            DEV_SPECS = specs.ToString();

            // Makes sure the hash input is never empty or very short when the hardware queries
            // return little or nothing.
            if (hardwareIds.Length < 5) hardwareIds.Append("QUATATEC-DEFAULT");
            PCIdentifier = BuildPCIdentifier(hardwareIds.ToString());

            // From here on, args[0] always exists: it is the single file path, or a placeholder
            // when there were zero or several arguments.
            if (args.Length != 1) args = new string[] { "Quatatec" };

            try {
                string argExt = Path.GetExtension(args[0]);
                // Files whose extension is the video extension plus "q" (".mp7q" for "mp7") are
                // refused here with an explanation. Failures while reading the extension are
                // ignored.
                if (!string.IsNullOrEmpty(argExt) && argExt.EndsWith(VIDEXTENSION + "q", StringComparison.OrdinalIgnoreCase)) {
                    splash.Close(TimeSpan.Zero);
                    CUtility.ShowOKMessageBox("This quiz file can be run only only inside the android app. So copy it to your phone, as you must be doing for the videos and pdf. The android app will detect this file, then you can take an MCQ self test.", null);
                    return;
                }
            }
            catch {
            }

            // Only WaitHandleCannotBeOpenedException proves that no other instance holds the
            // mutex. Any other failure is treated as meaning an instance is already running.
            bool alreadyRunning = true;
            try {
                Mutex.OpenExisting("muVidPlay");
            }
            catch (WaitHandleCannotBeOpenedException) {
                alreadyRunning = false;
            }
            catch (Exception) {
                alreadyRunning = true;
            }

            if (alreadyRunning) {
                // Looks for the running instance's window by its title and sends it the path as an
                // ANSI string through WM_COPYDATA, tagged with dwData 2. SendMessage blocks until
                // the message is handled, so both buffers can be freed in the finally block. This
                // process then exits, whether or not the window was found.
                IntPtr hWnd = FindWindow(null, APPNAME + "_Player64_MP7");
                if (hWnd != IntPtr.Zero) {
                    IntPtr buffer = IntPtr.Zero;
                    IntPtr text = IntPtr.Zero;
                    try {
                        COPYDATASTRUCT copyData = new COPYDATASTRUCT();
                        copyData.dwData = new IntPtr(2);
                        copyData.cbData = args[0].Length + 1;
                        copyData.lpData = text = Marshal.StringToHGlobalAnsi(args[0]);
                        buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(copyData));
                        Marshal.StructureToPtr(copyData, buffer, true);
                        SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, buffer);
                    }
                    catch (Exception) {
                        splash.Close(TimeSpan.Zero);
                        CUtility.ShowOKMessageBox("Please use File > Open to open a new file.", null);
                        return;
                    }
                    finally {
                        if (buffer != IntPtr.Zero) Marshal.FreeCoTaskMem(buffer);
                        if (text != IntPtr.Zero) Marshal.FreeHGlobal(text);
                    }
                }
                return;
            }

            // Serves these four dependencies from byte arrays in the resources. The simple name is
            // cut off before the first comma of the display name. Returning null leaves other
            // names to the normal loader.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => {
                string name = e.Name.Substring(0, e.Name.IndexOf(","));
                if (name == "Vlc.DotNet.Core") return System.Reflection.Assembly.Load(res.Vlc_DotNet_Core);
                if (name == "Vlc.DotNet.Core.Interops") return System.Reflection.Assembly.Load(res.Vlc_DotNet_Core_Interops);
                if (name == "Vlc.DotNet.Forms") return System.Reflection.Assembly.Load(res.Vlc_DotNet_Forms);
                if (name == "LiteDB") return System.Reflection.Assembly.Load(res.LiteDB);
                return null;
            };

            // Up to three tries, each on a random port from 49001 to 60000 (the Next result plus
            // one). If all three constructors throw, SERVER stays null and only the failure
            // message is shown at the end.
            for (int attempt = 0; attempt < 3; attempt++) {
                try {
                    int port = rand.Next(49000, 60000);
                    SERVER = new MediaController(null, port + 1);
                    break;
                }
                catch {
                }
            }

            App app = new App();
            app.InitializeComponent();

            if (3 == APPTYPE) {
                // Non-migrated installs prefer the link saved in lnk.lock, then one found by
                // collectLinks. A non-empty result replaces the service host.
                if (!IS_MIGRATED) {
                    string link = GetLnkLock();
                    if (string.IsNullOrEmpty(link)) link = collectLinks();
                    if (!string.IsNullOrEmpty(link)) TOKENVERIFICATIONSERVICE = link;
                }

                List<CSubscriptionResponse> subscriptions = CSubscriptionResponse.GetAllSubscriptions();
                // An InstallDate later than today means the clock has moved backwards, so the
                // cached subscriptions are thrown away. The date is then stored as yesterday.
                if (Settings.Default.InstallDate > today) subscriptions.Clear();
                Settings.Default.InstallDate = today.AddDays(-1);
                Settings.Default.Save();

                if (string.IsNullOrEmpty(TOKENVERIFICATIONSERVICE)) TOKENVERIFICATIONSERVICE = DEFAULT_QUATATEC_CONTROL_PANEL;

                string requestedHost = TOKENVERIFICATIONSERVICE;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}", TOKENVERIFICATIONSERVICE));
                request.UserAgent = USER_AGENT;
                // Cleared before the request so that any failure leaves it empty. The catch also
                // deletes lnk.lock so the next start searches for a link again.
                TOKENVERIFICATIONSERVICE = string.Empty;
                request.Proxy = null;
                request.AllowAutoRedirect = true;
                string connectError = string.Empty;
                try {
                    using (WebResponse response = request.GetResponse()) {
                        TOKENVERIFICATIONSERVICE = response.ResponseUri.AbsoluteUri.TrimEnd('/', '\\');
                    }
                }
                catch (Exception ex) {
                    TOKENVERIFICATIONSERVICE = string.Empty;
                    ClearLnkLock();
                    // The requested host name is removed from the error text before it is shown to
                    // the user.
                    connectError = string.Concat(ex.Message, ". ", ex.InnerException).Replace(requestedHost, "");
                }

                // Cached subscriptions are used only when at least one exists, none has a
                // NextLogon due by today or a SyncDate in the future, and a login ID is saved.
                // With a reachable service they are also synced. Without usable subscriptions, a
                // reachable service is required to continue.
                bool subscriptionsUsable = subscriptions.Count != 0
                    && !subscriptions.Any(x => x.NextLogon <= today || x.SyncDate > today)
                    && !string.IsNullOrEmpty(GetLoginID());

                if (subscriptionsUsable) {
                    allSubscrtiptions = subscriptions;
                    if (!string.IsNullOrEmpty(TOKENVERIFICATIONSERVICE)) SyncSubscriptions(false);
                }
                else if (string.IsNullOrEmpty(TOKENVERIFICATIONSERVICE)) {
                    splash.Close(TimeSpan.Zero);
                    CUtility.ShowOKMessageBox(WinPlayWPF.MainWindow.GetLangResourceString("app3_internet_required", "Internet is required for a few milliseconds. Please retry after it is available.") + "\r\n\r\n" + connectError, null);
                    return;
                }
            }

            // This runs after InitializeComponent because the localized captions come from the
            // application resources it loads.
            arrMenuItems[0, 0] = (string)Current.Resources["lang_our_website"];
            arrMenuItems[1, 0] = (string)Current.Resources["lang_about_us"];

            if (SERVER != null) {
                // The mutex is created already owned, so later launches find it and forward their
                // file instead. It is released after the main window closes and the server has
                // been disposed.
                Mutex instanceMutex = new Mutex(true, "muVidPlay");
                using (SERVER) {
                    SERVER.Run();
                    app.Run(new WinPlayWPF.MainWindow(args[0]));
                }
                instanceMutex.ReleaseMutex();
                return;
            }

            CUtility.ShowOKMessageBox(string.Format("{0}\r\n{1}", Current.Resources["lang_vid_fail1"], Current.Resources["lang_vid_fail2"]), null);
        }

        /// <summary>
        /// Decodes one saved profile. Empty input returns null. A blob that can't be decoded is
        /// cleared and saved, so it is skipped on later starts. A profile for another extension is
        /// recorded as a pair of the blob and its producer company, and null is returned.
        /// </summary>
        private static CCustomerData ReadCustomerData(string stored, Action clearStored, string ext, List<string[]> otherProducers)
        {
            if (string.IsNullOrEmpty(stored)) return null;

            CCustomerData data = CCustomerData.fromBase(stored);
            if (data == null) {
                clearStored();
                Settings.Default.Save();
                return null;
            }
            if (!data.Ext.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) {
                otherProducers.Add(new string[] { stored, data.ProducerCompany });
                return null;
            }
            return data;
        }

        /// <summary>
        /// Gets the final redirected URL of the token page, then downloads the license from it. The
        /// file is written when none existed or when the download is larger than the current file.
        /// Either way, the next check is set 60 days after today. If the download fails and no file
        /// existed before, the path is deleted again.
        /// </summary>
        private static void RefreshLicenseFile(bool deleteOnFailure, DateTime today)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ZTOKEN);
            request.Proxy = null;
            request.AllowAutoRedirect = true;
            request.UserAgent = USER_AGENT;

            string target;
            try {
                using (WebResponse response = request.GetResponse()) {
                    target = response.ResponseUri.AbsoluteUri.TrimEnd('/', '\\');
                }
            }
            catch (Exception ex) {
                _ = ex.Message;
                return;
            }

            WebClient client = new WebClient { Proxy = null };
            client.Headers.Add("user-agent", USER_AGENT);
            try {
                byte[] data = client.DownloadData(target);
                if (deleteOnFailure || new FileInfo(LICENPATH).Length < data.Length) {
                    File.WriteAllBytes(LICENPATH, data);
                }
                Settings.Default.nextLicen = today.AddDays(60);
                Settings.Default.Save();
            }
            catch {
                if (deleteOnFailure) File.Delete(LICENPATH);
            }
        }

        /// <summary>
        /// Builds two strings from WMI: ids gets serial numbers and model names from disks,
        /// baseboards and the BIOS; specs gets readable text for the hardware description. The
        /// order of the appends is part of the fingerprint, so reordering them changes every
        /// machine's identifier.
        /// </summary>
        private static void CollectHardwareInfo(StringBuilder ids, StringBuilder specs)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor WHERE ProcessorType = 3")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    AppendValue(obj, "Family", null, specs, "CPU {0}; ");
                    AppendValue(obj, "MaxClockSpeed", null, specs, "{0} MHz; ");
                    AppendValue(obj, "NumberOfCores", null, specs, "Cores {0}; ");
                    AppendValue(obj, "Description", null, specs, "{0}; ");
                }
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    AppendValue(obj, "Manufacturer", null, specs, "PC {0}; ");
                    AppendValue(obj, "Model", null, specs, "Model {0}; ");
                    AppendValue(obj, "SystemType", null, specs, "System {0}; ");
                }
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE MediaType LIKE 'Fixed%'")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    AppendValue(obj, "SerialNumber", ids, null, null);
                    AppendValue(obj, "Manufacturer", ids, specs, "Disk {0}; ");
                    AppendValue(obj, "Model", ids, specs, "Disk Model {0}; ");
                }
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    AppendValue(obj, "SerialNumber", ids, null, null);
                    AppendValue(obj, "Product", ids, specs, "Motherboard {0}; ");
                }
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    AppendValue(obj, "SerialNumber", ids, null, null);
                }
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    AppendValue(obj, "SerialNumber", ids, null, null);
                    AppendValue(obj, "Product", ids, specs, "BIOS {0}; ");
                }
            }
        }

        /// <summary>
        /// Null properties are skipped. A null builder means the value goes only to the other one,
        /// and the value is put into specFormat through AppendFormat.
        /// </summary>
        private static void AppendValue(ManagementBaseObject obj, string property, StringBuilder ids, StringBuilder specs, string specFormat)
        {
            object value = obj.GetPropertyValue(property);
            if (value == null) return;
            if (ids != null) ids.Append(value);
            if (specs != null) specs.AppendFormat(specFormat, value);
        }

        /// <summary>
        /// Hashes the ids with MD5 into 32 hex digits and sums them in groups of four. Only the
        /// first four sums are used, each taken modulo 9, giving four decimal digits. For example,
        /// a first group "A3F0" sums to 10+3+15+0=28, and 28 % 9 gives 1.
        /// </summary>
        private static string BuildPCIdentifier(string hardwareIds)
        {
            StringBuilder hex = new StringBuilder();
            using (MD5 md5 = MD5.Create()) {
                byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(hardwareIds));
                foreach (byte b in hash) hex.Append(b.ToString("X2"));
            }

            string digits = hex.ToString();
            int[] sums = new int[8];
            int count = Math.Min(digits.Length, 32);
            int group = -1;
            for (int i = 0; i < count; i++) {
                if (i % 4 == 0) group++;
                sums[group] += Convert.ToInt32(digits[i].ToString(), 16);
            }

            StringBuilder identifier = new StringBuilder();
            for (int i = 0; i < 4; i++) identifier.Append(sums[i] % 9);
            return identifier.ToString();
        }

        /// <summary>
        /// Posts the view records to the subscription URL for the saved login. A failed request or
        /// an empty reply returns early and leaves allSubscrtiptions unchanged. Otherwise the
        /// cached list is cleared, and it is replaced and written to the licenses only when the
        /// records import and the response holds at least one subscription.
        /// </summary>
        internal static void SyncSubscriptions(bool login)
        {
            string json = CVideoViewData.GetJSONForNewRecords();
            using (WebClient client = new WebClient { Proxy = null, Encoding = Encoding.UTF8 }) {
                client.Headers.Add("Content-Type", "application/json");
                client.Headers.Add("user-agent", USER_AGENT);
                string url = frmLicense3.GetAppType3URL(GetLoginID(), login);

                string reply = null;
                try {
                    reply = client.UploadString(new Uri(url), json);
                }
                catch (Exception) {
                    reply = null;
                }

                if (string.IsNullOrEmpty(reply)) return;

                allSubscrtiptions = null;
                CVideoViewDataResponse parsed = null;
                try {
                    parsed = new JavaScriptSerializer().Deserialize<CVideoViewDataResponse>(reply);
                }
                catch {
                    parsed = null;
                }

                if (parsed != null && CVideoViewData.ImportAllRecords(parsed.VideoViewData) && parsed.Response.Count != 0) {
                    allSubscrtiptions = parsed.Response;
                    CSubscriptionResponse.UpdateLicenses(allSubscrtiptions);
                }
            }
        }

        /// <summary>
        /// True for NT versions 6.1 and later, and for any major version above 6.
        /// </summary>
        public static bool IsVersionGreaterThanWin7()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT
                && Environment.OSVersion.Version.Major >= 6
                && !(Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor < 1);
        }

        /// <summary>
        /// Tries each source in turn; the tick count makes every request URL unique. A source
        /// counts only when it has exactly one non-empty line that does not start with "#" and that
        /// line starts with "$". The rest of the line is checked with a HEAD request, then saved to
        /// lnk.lock and returned. Returns null when no source passes.
        /// </summary>
        private static string collectLinks()
        {
            string link = string.Empty;
            string linksFile = LINKSFILE;
            long ticks = DateTime.Now.Ticks;
            string[] sources = new string[] {
                string.Format("https://service-a.example/{0}?x={1}", linksFile, ticks),
                string.Format("https://service-b.example/{0}?x={1}", linksFile, ticks),
                string.Format("https://service-c.example/{0}?x={1}", linksFile, ticks)
            };

            foreach (string source in sources) {
                string content = string.Empty;
                using (WebClient client = new WebClient { Proxy = null }) {
                    try {
                        client.Headers.Add("user-agent", USER_AGENT);
                        content = client.DownloadString(source);
                    }
                    catch (Exception) {
                    }
                }

                if (string.IsNullOrEmpty(content)) continue;

                using (StringReader reader = new StringReader(content)) {
                    int lines = 0;
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        if (!string.IsNullOrEmpty(line) && !line.StartsWith("#")) {
                            lines++;
                            if (lines == 1) link = line;
                        }
                    }

                    if (lines != 1 || !link.StartsWith("$")) continue;

                    link = link.Substring(1);
                    HttpWebRequest request;
                    try {
                        request = (HttpWebRequest)WebRequest.Create("http://" + link);
                    }
                    catch (Exception) {
                        continue;
                    }
                    request.Method = "HEAD";
                    request.Proxy = null;
                    request.AllowAutoRedirect = true;
                    request.UserAgent = USER_AGENT;

                    HttpWebResponse response = null;
                    try {
                        response = (HttpWebResponse)request.GetResponse();
                    }
                    catch (Exception) {
                        continue;
                    }
                    finally {
                        if (response != null) response.Close();
                    }

                    SetLnkLock(link);
                    return link;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves to the same producer folder that Main creates, so
        /// APPDATA_FOLDER_PRODUCERCOMPANY must be set before this is called.
        /// </summary>
        private static string AppDataFile(string fileName)
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APPDATA_FOLDER_PRODUCERCOMPANY), fileName);
        }

        /// <summary>
        /// Returns an empty string when no link has been saved.
        /// </summary>
        internal static string GetLnkLock()
        {
            string path = AppDataFile("lnk.lock");
            if (!File.Exists(path)) return string.Empty;
            return File.ReadAllText(path);
        }

        internal static void SetLnkLock(string lnklock)
        {
            File.WriteAllText(AppDataFile("lnk.lock"), lnklock);
        }

        /// <summary>
        /// Errors are ignored, because this runs on a path where the connection has already failed.
        /// </summary>
        internal static void ClearLnkLock()
        {
            try {
                File.Delete(AppDataFile("lnk.lock"));
            }
            catch {
            }
        }

        /// <summary>
        /// Returns an empty string when no login has been saved, which also makes cached
        /// subscriptions unusable at startup.
        /// </summary>
        internal static string GetLoginID()
        {
            string path = AppDataFile("login.txt");
            if (!File.Exists(path)) return string.Empty;
            return File.ReadAllText(path);
        }

        internal static void SetLogin(string login)
        {
            File.WriteAllText(AppDataFile("login.txt"), login);
        }
    }
}
